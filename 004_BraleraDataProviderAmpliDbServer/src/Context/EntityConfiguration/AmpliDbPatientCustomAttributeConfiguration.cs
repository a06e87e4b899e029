/*
 * Maps patient custom attributes to the PatientCustomAttributes table and gives Name the
 * MySqlHelpers collation plus a unique index, so each name can appear only once under that
 * collation's comparison rules.
 */
using Bralera.DataProvider.AmpliDb.Shared.Contracts;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbPatientCustomAttributeConfiguration : BaseConfiguration<AmpliDbPatientCustomAttribute>
{
    public override void Configure(EntityTypeBuilder<AmpliDbPatientCustomAttribute> modelBuilder)
    {
        void SetupNameAsUniqueCaseInsensitive()
        {
            modelBuilder.Property(customAttribute => customAttribute.Name)
                .UseCollation(MySqlHelpers.Utf8MultiByte4UnicodeCaseInsensitiveFormat);

            modelBuilder.HasIndex(customAttribute => customAttribute.Name)
                .IsUnique();
        }
        
        // The base setup runs before the table and Name settings, so those settings are applied
        // last.
        base.Configure(modelBuilder);

        modelBuilder.ToTable("PatientCustomAttributes");
        SetupNameAsUniqueCaseInsensitive();
    }
}
