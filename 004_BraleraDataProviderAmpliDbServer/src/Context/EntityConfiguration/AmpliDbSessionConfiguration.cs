/*
 * Maps sessions to the Sessions table, leaves several properties out, and sets what happens to
 * sessions when their examiner or patient is deleted.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbSessionConfiguration : BaseConfiguration<AmpliDbSession>
{
    public override void Configure(EntityTypeBuilder<AmpliDbSession> modelBuilder)
    {
        base.Configure(modelBuilder);
        
        modelBuilder.ToTable("Sessions").Ignore(ampliDbSession => ampliDbSession.Image)
            .Ignore(ampliDbSession => ampliDbSession.ModuleId)
            .Ignore(ampliDbSession => ampliDbSession.Examiner)
            .Ignore(ampliDbSession => ampliDbSession.Tests);
        
        // ExaminerGuid may be null; deleting the examiner clears it and keeps that examiner's
        // sessions.
        modelBuilder
            .HasOne(ampliDbSession => ampliDbSession.Examiner)
            .WithMany(ampliDbExaminer => ampliDbExaminer.AmpliSessions)
            .HasForeignKey(ampliDbSession => ampliDbSession.ExaminerGuid)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.SetNull);
        
        // There is no IsRequired call, so EF Core convention decides from the type of PatientGuid
        // whether it must be set; deleting a patient deletes its sessions, and through the test
        // mapping, their tests.
        modelBuilder
            .HasOne(ampliDbSession => ampliDbSession.Patient)
            .WithMany(ampliDbPatient => ampliDbPatient.AmpliSessions)
            .HasForeignKey(ampliDbSession => ampliDbSession.PatientGuid)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
