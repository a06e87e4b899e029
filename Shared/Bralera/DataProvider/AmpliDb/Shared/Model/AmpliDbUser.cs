using System;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbUser : AmpliDbObject
{
    /// <summary>
    /// Required, unlike AmpliDbExaminer.UserGuid: a user always references an examiner.
    /// </summary>
    public Guid ExaminerGuid { get; set; }

    public AmpliDbExaminer Examiner { get; set; }

    public bool IsEnabled { get; set; }

    public string UniqueId { get; set; }
}
