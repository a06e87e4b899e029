using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbExtendedPatientsViewConfiguration : BaseConfiguration<AmpliDbExtendedPatientView>
{
    public override void Configure(EntityTypeBuilder<AmpliDbExtendedPatientView> modelBuilder)
    {
        // Mapped to a view, so this type is read-only and migrations do not create a table for it.
        modelBuilder.ToView("ExtendedPatientsView");
    }
}
