using System;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbPatientCustomAttributeValue : AmpliDbObject
{
    public Guid PatientGuid { get; set; }

    public AmpliDbPatient Patient { get; set; }

    /// <summary>
    /// Unlike PatientGuid, this key has no navigation property in this class.
    /// </summary>
    public Guid AttributeGuid { get; set; }

    public string Value { get; set; }
}
