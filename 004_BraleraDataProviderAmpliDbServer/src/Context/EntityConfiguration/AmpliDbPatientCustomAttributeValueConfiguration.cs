/*
 * Maps custom attribute values to the PatientCustomAttributesValues table and ties each value to
 * exactly one patient.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbPatientCustomAttributeValueConfiguration : BaseConfiguration<AmpliDbPatientCustomAttributeValue>
{
    public override void Configure(EntityTypeBuilder<AmpliDbPatientCustomAttributeValue> modelBuilder)
    {
        base.Configure(modelBuilder);

        // Required link with cascade: a value can't exist without a patient, and deleting a
        // patient deletes its values, with the foreign key found by EF Core convention.
        modelBuilder.ToTable("PatientCustomAttributesValues")
            .HasOne(ampliDbPatientCustomAttributeValue => ampliDbPatientCustomAttributeValue.Patient)
            .WithMany(ampliDbPatient => ampliDbPatient.CustomAttributeValues)
            .IsRequired()
            .OnDelete(DeleteBehavior.Cascade);
    }
}
