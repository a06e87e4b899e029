/*
 * Maps examiners to the Examiners table, but keeps only a small part of the examiner model as
 * columns. Contact, address, identity and flag members are excluded. The Sessions and
 * InstrumentVerifications collections are excluded too. An optional one-to-one link to a user
 * account is added.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbExaminerConfiguration : BaseConfiguration<AmpliDbExaminer>
{
    public override void Configure(EntityTypeBuilder<AmpliDbExaminer> modelBuilder)
    {
        base.Configure(modelBuilder);

        // Each ignored member has no column and is never loaded or saved through this context, so
        // it keeps whatever value the object gets elsewhere. Removing an entry here makes the
        // model expect a new column, and the database schema would then need a migration to add
        // it. Ignoring InstrumentVerifications leaves that navigation out of the model, even
        // though instrument verifications still reference examiners through their own foreign key.
        modelBuilder.ToTable("Examiners")
            .Ignore(ampliDbExaminer => ampliDbExaminer.Address)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Address2)
            .Ignore(ampliDbExaminer => ampliDbExaminer.City)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Country)
            .Ignore(ampliDbExaminer => ampliDbExaminer.CountryId)
            .Ignore(ampliDbExaminer => ampliDbExaminer.County)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Department)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Email)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Fax)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Initials)
            .Ignore(ampliDbExaminer => ampliDbExaminer.IsEnabled)
            .Ignore(ampliDbExaminer => ampliDbExaminer.IsEvaluator)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Pid)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Remarks)
            .Ignore(ampliDbExaminer => ampliDbExaminer.State)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Telephone)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Title)
            .Ignore(ampliDbExaminer => ampliDbExaminer.UniqueId)
            .Ignore(ampliDbExaminer => ampliDbExaminer.WorkEmail)
            .Ignore(ampliDbExaminer => ampliDbExaminer.WorkMobile)
            .Ignore(ampliDbExaminer => ampliDbExaminer.WorkPhone)
            .Ignore(ampliDbExaminer => ampliDbExaminer.WorkPhoneDirect)
            .Ignore(ampliDbExaminer => ampliDbExaminer.XmlInfo)
            .Ignore(ampliDbExaminer => ampliDbExaminer.ZipCode)
            .Ignore(ampliDbExaminer => ampliDbExaminer.Sessions)
            .Ignore(ampliDbExaminer => ampliDbExaminer.InstrumentVerifications);

        // The foreign key sits on the examiner row as a nullable UserGuid, so an examiner can
        // exist with no user. A user can have at most one examiner.
        modelBuilder.HasOne(ampliDbExaminer => ampliDbExaminer.User)
            .WithOne(ampliDbUser => ampliDbUser.Examiner)
            .HasForeignKey<AmpliDbExaminer>(examiner => examiner.UserGuid)
            .IsRequired(false);
    }
}
