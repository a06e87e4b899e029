/*
 * Maps users to the Users table and gives each user exactly one examiner through ExaminerGuid.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbUserConfiguration : BaseConfiguration<AmpliDbUser>
{
    public override void Configure(EntityTypeBuilder<AmpliDbUser> modelBuilder)
    {
        base.Configure(modelBuilder);
        
        modelBuilder.ToTable("Users")
            .Ignore(ampliDbUser => ampliDbUser.IsEnabled)
            .Ignore(ampliDbUser => ampliDbUser.UniqueId)
            .Ignore(ampliDbUser => ampliDbUser.Examiner);

        // The link is required and has no OnDelete call, so EF Core's default for required
        // relationships applies, which is cascade: deleting an examiner deletes its user.
        modelBuilder.HasOne(user => user.Examiner)
            .WithOne(examiner => examiner.User)
            .HasForeignKey<AmpliDbUser>(user => user.ExaminerGuid)
            .IsRequired();
    }
}
