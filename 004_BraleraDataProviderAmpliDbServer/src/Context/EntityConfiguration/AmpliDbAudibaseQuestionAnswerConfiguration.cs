/*
 * Maps question-answer records to the QuestionsAnswers table and ties each record to one session.
 * Deleting a session also deletes its records.
 */
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Bralera.DataProvider.AmpliDbServer.Context.EntityConfiguration;

internal class AmpliDbAudibaseQuestionAnswerConfiguration : BaseConfiguration<AmpliDbQuestionAnswer>
{
    public override void Configure(EntityTypeBuilder<AmpliDbQuestionAnswer> modelBuilder)
    {
        base.Configure(modelBuilder);

        // The SessionGuid foreign key and cascade delete are declared after the base setup, so
        // they add to or override whatever the base configuration applied.
        modelBuilder.ToTable("QuestionsAnswers")
            .HasOne(ampliDbAudibaseQuestionAnswer => ampliDbAudibaseQuestionAnswer.Session)
            .WithMany(ampliDbSession => ampliDbSession.QuestionsAnswers)
            .HasForeignKey(ampliDbAudibaseQuestionAnswer => ampliDbAudibaseQuestionAnswer.SessionGuid)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
