/*
 * Maps the patient identifier type to the PatientIdentifierView database view, and base.Configure
 * is not called, so the shared base setup is not applied to this type.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbPatientIdentifiersViewConfiguration : BaseConfiguration<AmpliDbPatientIdentifierView>
{
    public override void Configure(EntityTypeBuilder<AmpliDbPatientIdentifierView> modelBuilder)
    {
        modelBuilder.ToView("PatientIdentifierView");
    }
}
