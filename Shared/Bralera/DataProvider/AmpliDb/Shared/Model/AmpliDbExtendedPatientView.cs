using System;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

/// <summary>A patient with the figures of ExtendedPatientsView, read-only.</summary>
[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbExtendedPatientView : AmpliDbPatient
{
    public long? LengthOfServiceMonths { get; set; }

    public DateTime? LastUpdateOfPatientOrTests { get; set; }

    public DateTime? LastUpdateOfTests { get; set; }

    public string Hse { get; set; }

    public int? HseOrder { get; set; }

    public double? Phl { get; set; }

    public double? PtaRight { get; set; }

    public double? PtaLeft { get; set; }

    public long? PtaOrder { get; set; }

    /// <summary>
    /// A single string, apart from the CustomAttributeValues collection inherited from
    /// AmpliDbPatient.
    /// </summary>
    public string CustomAttributes { get; set; }
}
