using System;
using System.Collections.Generic;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

/// <summary>
/// Version 1.0 matches GenericController's ModelVersion, so this model gets a generated controller.
/// </summary>
[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbExaminer : AmpliDbObject
{
    /// <summary>
    /// Optional here, while AmpliDbUser.ExaminerGuid is required: every user has an examiner, but
    /// not every examiner has a user.
    /// </summary>
    public Guid? UserGuid { get; set; }

    public AmpliDbUser User { get; set; }

    public ICollection<AmpliDbSession> AmpliSessions { get; set; } = new List<AmpliDbSession>();

    public ICollection<AmpliDbInstrumentVerification> InstrumentVerifications { get; set; } = new List<AmpliDbInstrumentVerification>();

    /// <summary>
    /// Unlike AmpliSessions, this collection is not initialised, so it is null until it is set.
    /// </summary>
    public ICollection<AmpliDbSession> Sessions { get; set; }

    public string Address { get; set; }

    public string Address2 { get; set; }

    public string City { get; set; }

    public string Country { get; set; }

    public int? CountryId { get; set; }

    public string County { get; set; }

    public string Department { get; set; }

    public string Email { get; set; }

    public string Fax { get; set; }

    public string Initials { get; set; }

    public bool IsEnabled { get; set; }

    public bool IsEvaluator { get; set; }

    public string Pid { get; set; }

    public string Remarks { get; set; }

    public string State { get; set; }

    public string Telephone { get; set; }

    public string Title { get; set; }

    public string UniqueId { get; set; }

    public string WorkEmail { get; set; }

    public string WorkMobile { get; set; }

    public string WorkPhone { get; set; }

    public string WorkPhoneDirect { get; set; }

    public string XmlInfo { get; set; }

    public string ZipCode { get; set; }
}
