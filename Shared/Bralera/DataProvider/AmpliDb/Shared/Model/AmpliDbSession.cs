using System;
using System.Collections.Generic;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbSession : AmpliDbObject, ISession
{
    /// <summary>
    /// The patient is required and the examiner optional: a session may exist without an examiner.
    /// </summary>
    public Guid PatientGuid { get; set; }

    public AmpliDbPatient Patient { get; set; }

    public Guid? ExaminerGuid { get; set; }

    public AmpliDbExaminer Examiner { get; set; }

    public ICollection<AmpliDbTest> Tests { get; set; } = new List<AmpliDbTest>();

    public ICollection<AmpliDbQuestionAnswer> QuestionsAnswers { get; set; } = new List<AmpliDbQuestionAnswer>();

    public byte[] Image { get; set; }

    public int ModuleId { get; set; }
}
