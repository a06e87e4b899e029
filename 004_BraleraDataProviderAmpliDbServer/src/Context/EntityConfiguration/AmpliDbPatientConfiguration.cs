/*
 * Maps the patient entity to the Patients table for Entity Framework Core on MySQL. After the
 * shared base setup, many model properties are left out of the table. The patient identifier gets
 * a unique index, and the identifier and employment text columns get the MySqlHelpers collation.
 * Lookup indexes are added for the name, contact and city columns. The two local helpers only
 * group builder calls, and they run on the same builder after ToTable.
 */
using Bralera.DataProvider.AmpliDb.Shared.Contracts;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbPatientConfiguration : BaseConfiguration<AmpliDbPatient>
{
    /// <summary>
    /// Internal, so other types in this assembly can use it; Configure passes it to ToTable.
    /// </summary>
    internal const string TableName = "Patients";

    public override void Configure(EntityTypeBuilder<AmpliDbPatient> modelBuilder)
    {
        // The unique index compares values under the column collation, so whether two identifiers
        // that differ only in letter case collide depends on that collation.
        void SetupPatientIdentifierAsUniqueAndCaseInsensitive()
        {
            modelBuilder.Property(e => e.PatientIdentifier)
                .UseCollation(MySqlHelpers.Utf8MultiByte4UnicodeCaseInsensitiveFormat);
            
            modelBuilder.HasIndex(e => e.PatientIdentifier)
                .IsUnique();
        }

        void SetupPatientEmploymentInfoAsCaseInsensitive()
        {
            modelBuilder.Property(patient => patient.Company)
                .UseCollation(MySqlHelpers.Utf8MultiByte4UnicodeCaseInsensitiveFormat);
            
            modelBuilder.Property(patient => patient.Department)
                .UseCollation(MySqlHelpers.Utf8MultiByte4UnicodeCaseInsensitiveFormat);
            
            modelBuilder.Property(patient => patient.EmploymentStatus)
                .UseCollation(MySqlHelpers.Utf8MultiByte4UnicodeCaseInsensitiveFormat);
            
            modelBuilder.Property(patient => patient.JobTitle)
                .UseCollation(MySqlHelpers.Utf8MultiByte4UnicodeCaseInsensitiveFormat);

            modelBuilder.Property(patient => patient.Location)
                .UseCollation(MySqlHelpers.Utf8MultiByte4UnicodeCaseInsensitiveFormat);
        }
        
        // Runs first so the calls below apply on top of whatever the base sets for this entity,
        // because in the fluent API a later call for the same setting wins.
        base.Configure(modelBuilder);

        // Each ignored property stays on the class but gets no column, and EF Core neither reads
        // nor writes it.
        modelBuilder.ToTable(TableName)
            .Ignore(ampliDbPatient => ampliDbPatient.Active)
            .Ignore(ampliDbPatient => ampliDbPatient.BillingNumber)
            .Ignore(ampliDbPatient => ampliDbPatient.CountryId)
            .Ignore(ampliDbPatient => ampliDbPatient.County)
            .Ignore(ampliDbPatient => ampliDbPatient.Fax)
            .Ignore(ampliDbPatient => ampliDbPatient.ImportSource)
            .Ignore(ampliDbPatient => ampliDbPatient.Initials)
            .Ignore(ampliDbPatient => ampliDbPatient.InsuranceNumber)
            .Ignore(ampliDbPatient => ampliDbPatient.Insurer)
            .Ignore(ampliDbPatient => ampliDbPatient.IsImported)
            .Ignore(ampliDbPatient => ampliDbPatient.IsInsured)
            .Ignore(ampliDbPatient => ampliDbPatient.MothersName)
            .Ignore(ampliDbPatient => ampliDbPatient.Municipal)
            .Ignore(ampliDbPatient => ampliDbPatient.Occupation)
            .Ignore(ampliDbPatient => ampliDbPatient.Physician)
            .Ignore(ampliDbPatient => ampliDbPatient.ReferredBy)
            .Ignore(ampliDbPatient => ampliDbPatient.Remarks)
            .Ignore(ampliDbPatient => ampliDbPatient.Salutation)
            .Ignore(ampliDbPatient => ampliDbPatient.SocialSecurityNumber)
            .Ignore(ampliDbPatient => ampliDbPatient.State)
            .Ignore(ampliDbPatient => ampliDbPatient.UniqueId)
            .Ignore(ampliDbPatient => ampliDbPatient.XmlInfo)
            .Ignore(ampliDbPatient => ampliDbPatient.SelectedSession);

        SetupPatientIdentifierAsUniqueAndCaseInsensitive();
        SetupPatientEmploymentInfoAsCaseInsensitive();
        
        modelBuilder.HasIndex(ampliDbPatient => ampliDbPatient.City);
        modelBuilder.HasIndex(ampliDbPatient => ampliDbPatient.Phone);
        modelBuilder.HasIndex(ampliDbPatient => ampliDbPatient.FirstName);
        modelBuilder.HasIndex(ampliDbPatient => ampliDbPatient.LastName);
        modelBuilder.HasIndex(ampliDbPatient => ampliDbPatient.Email);
        // Composite index with FirstName as its leading column, so it serves lookups on FirstName
        // alone or on both names together.
        modelBuilder.HasIndex(ampliDbPatient => new
        {
            ampliDbPatient.FirstName,
            ampliDbPatient.LastName
        });
    }
}
