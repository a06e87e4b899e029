using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

/// <summary>
/// A patient; the members marked NotMapped are kept in memory only, in the Patients table and in
/// the patient views alike.
/// </summary>
[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbPatient : AmpliDbObject
{
    /// <summary>
    /// MaxLength(255) sizes only these six columns. The strings without it below get no length set
    /// here.
    /// </summary>
    [MaxLength(255)]
    public string PatientIdentifier { get; set; }

    [MaxLength(255)]
    public string FirstName { get; set; }

    [MaxLength(255)]
    public string LastName { get; set; }

    [MaxLength(255)]
    public string City { get; set; }

    [MaxLength(255)]
    public string Phone { get; set; }

    [MaxLength(255)]
    public string Email { get; set; }

    public string Company { get; set; }

    public string Department { get; set; }

    public string EmploymentStatus { get; set; }

    public string JobTitle { get; set; }

    public string Location { get; set; }

    public DateTime? DateOfJoin { get; set; }

    public DateTime? DateOfLeft { get; set; }

    /// <summary>
    /// NotMapped values are never stored. A value sent in an insert or update comes back as the
    /// default on the next read.
    /// </summary>
    [NotMapped]
    public bool Active { get; set; }

    [NotMapped]
    public string BillingNumber { get; set; }

    [NotMapped]
    public int? CountryId { get; set; }

    [NotMapped]
    public string County { get; set; }

    [NotMapped]
    public string Fax { get; set; }

    [NotMapped]
    public string ImportSource { get; set; }

    [NotMapped]
    public string Initials { get; set; }

    [NotMapped]
    public string InsuranceNumber { get; set; }

    [NotMapped]
    public string Insurer { get; set; }

    [NotMapped]
    public bool IsImported { get; set; }

    [NotMapped]
    public bool IsInsured { get; set; }

    [NotMapped]
    public string MothersName { get; set; }

    [NotMapped]
    public string Municipal { get; set; }

    [NotMapped]
    public string Occupation { get; set; }

    [NotMapped]
    public string Physician { get; set; }

    [NotMapped]
    public string ReferredBy { get; set; }

    [NotMapped]
    public string Remarks { get; set; }

    [NotMapped]
    public string Salutation { get; set; }

    [NotMapped]
    public string SocialSecurityNumber { get; set; }

    [NotMapped]
    public string State { get; set; }

    [NotMapped]
    public string UniqueId { get; set; }

    [NotMapped]
    public string XmlInfo { get; set; }

    /// <summary>
    /// Not loaded from AmpliSessions. It holds whatever was set in memory, and null otherwise.
    /// </summary>
    [NotMapped]
    public AmpliDbSession SelectedSession { get; set; }

    /// <summary>
    /// Both collections start as empty lists, so a new patient never has null navigations.
    /// </summary>
    public ICollection<AmpliDbSession> AmpliSessions { get; set; } = new List<AmpliDbSession>();

    public ICollection<AmpliDbPatientCustomAttributeValue> CustomAttributeValues { get; set; } = new List<AmpliDbPatientCustomAttributeValue>();
}
