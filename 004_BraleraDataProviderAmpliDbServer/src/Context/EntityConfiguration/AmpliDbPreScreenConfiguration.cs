/*
 * Maps pre-screens to the PreScreens table and links each one to a required test through TestGuid.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbPreScreenConfiguration : BaseConfiguration<AmpliDbPreScreen>
{
    public override void Configure(EntityTypeBuilder<AmpliDbPreScreen> modelBuilder)
    {
        base.Configure(modelBuilder);
        
        modelBuilder.ToTable("PreScreens");
        
        // WithMany() gives the test side no navigation, and deleting a test cascades to every
        // pre-screen whose TestGuid points at it.
        modelBuilder
            .HasOne(preScreen => preScreen.Test)
            .WithMany()
            .HasForeignKey(ampliDbPreScreen => ampliDbPreScreen.TestGuid)
            .IsRequired()
            .OnDelete(DeleteBehavior.Cascade);
    }
}
