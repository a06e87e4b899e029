using System.ComponentModel.DataAnnotations.Schema;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbExtendedPatientsViewConfiguration : BaseConfiguration<AmpliDbExtendedPatientView>
{
    public override void Configure(EntityTypeBuilder<AmpliDbExtendedPatientView> modelBuilder)
    {
        // Mapped to a view, so this type is read-only and migrations do not create a table for it.
        modelBuilder.ToView("ExtendedPatientsView");

        // A root of its own: as a derived type of patients it would be joined into every patient
        // query. The patient's navigations and unstored members are not columns of the view.
        modelBuilder.HasBaseType((Type?)null)
            .Ignore(ampliDbExtendedPatientView => ampliDbExtendedPatientView.AmpliSessions)
            .Ignore(ampliDbExtendedPatientView => ampliDbExtendedPatientView.CustomAttributeValues);

        foreach (var property in typeof(AmpliDbPatient).GetProperties().Where(property => property.IsDefined(typeof(NotMappedAttribute), false)))
        {
            modelBuilder.Ignore(property.Name);
        }
    }
}
