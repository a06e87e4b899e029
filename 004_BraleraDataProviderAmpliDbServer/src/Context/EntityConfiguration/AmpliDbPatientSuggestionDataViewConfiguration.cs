/*
 * Maps the patient suggestion data type to the PatientSuggestionDataView view without calling
 * base.Configure; migrations don't create a table for a view-mapped type.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbPatientSuggestionDataViewConfiguration : BaseConfiguration<AmpliDbPatientSuggestionDataView>
{
    public override void Configure(EntityTypeBuilder<AmpliDbPatientSuggestionDataView> modelBuilder)
    {
        modelBuilder.ToView("PatientSuggestionDataView");
    }
}
