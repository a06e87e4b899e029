/*
 * Maps tests to the Tests table and links them to a session, an indicators proxy and a pre-screen,
 * each with cascading deletes.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbTestConfiguration : BaseConfiguration<AmpliDbTest>
{
    public override void Configure(EntityTypeBuilder<AmpliDbTest> modelBuilder)
    {
        base.Configure(modelBuilder);
        
        modelBuilder.ToTable("Tests")
            .Ignore(ampliDbTest => ampliDbTest.EarSideId)
            .Ignore(ampliDbTest => ampliDbTest.PathologyInfo)
            .Ignore(ampliDbTest => ampliDbTest.PublicData)
            .Ignore(ampliDbTest => ampliDbTest.Settings)
            .Ignore(ampliDbTest => ampliDbTest.StatusId);
        
        // The session foreign key comes from EF Core convention, and deleting a session deletes
        // its tests.
        modelBuilder.HasOne(ampliDbTest => ampliDbTest.Session)
            .WithMany(ampliDbSession => ampliDbSession.Tests)
            .OnDelete(DeleteBehavior.Cascade);
        
        // The test holds the foreign key, so the proxy is the principal: the link is optional, but
        // deleting a proxy deletes the test that points to it.
        modelBuilder.HasOne(test => test.IndicatorsProxy)
            .WithOne(indicatorsProxy => indicatorsProxy.AmpliDbTest)
            .HasForeignKey<AmpliDbTest>(x => x.IndicatorsProxyGuid)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Cascade);
        
        // PreScreenGuid lives on the test, so deleting the pre-screen deletes the test.
        modelBuilder
            .HasOne(ampliDbTest => ampliDbTest.PreScreen)
            .WithOne(preScreen => preScreen.Test)
            .HasForeignKey<AmpliDbTest>(ampliDbTest => ampliDbTest.PreScreenGuid)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
