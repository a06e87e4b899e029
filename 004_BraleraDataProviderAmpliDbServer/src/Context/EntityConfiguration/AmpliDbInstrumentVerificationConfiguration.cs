/*
 * Maps instrument verifications to their table and gives each one an optional examiner through
 * ExaminerGuid. The examiner's name is kept out of the stored columns.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbInstrumentVerificationConfiguration : BaseConfiguration<AmpliDbInstrumentVerification>
{
    public override void Configure(EntityTypeBuilder<AmpliDbInstrumentVerification> modelBuilder)
    {
        base.Configure(modelBuilder);

        modelBuilder.ToTable("InstrumentVerifications")
            .HasOne(ampliDbInstrumentVerification => ampliDbInstrumentVerification.Examiner)
            .WithMany(ampliDbExaminer => ampliDbExaminer.InstrumentVerifications)
            .HasForeignKey(ampliDbInstrumentVerification => ampliDbInstrumentVerification.ExaminerGuid)
            .IsRequired(required: false);

        // ExaminerName has no column, so queries cannot filter or sort on it at the database
        // level.
        modelBuilder.Ignore(intrumentVerification => intrumentVerification.ExaminerName);
    }
}
