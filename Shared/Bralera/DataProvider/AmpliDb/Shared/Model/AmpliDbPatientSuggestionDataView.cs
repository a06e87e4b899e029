using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

/// <summary>The patient columns listed in PatientsSuggestionProperties.</summary>
[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbPatientSuggestionDataView : AmpliDbObject
{
    public string City { get; set; }

    public string Company { get; set; }

    public string Department { get; set; }

    public string EmploymentStatus { get; set; }

    public string JobTitle { get; set; }

    public string Location { get; set; }
}
