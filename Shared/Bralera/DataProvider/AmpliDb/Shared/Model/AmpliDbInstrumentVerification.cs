using System;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbInstrumentVerification : AmpliDbObject
{
    public Guid? ExaminerGuid { get; set; }

    public AmpliDbExaminer Examiner { get; set; }

    /// <summary>
    /// Stored as its own string, apart from the optional Examiner link.
    /// </summary>
    public string ExaminerName { get; set; }
}
