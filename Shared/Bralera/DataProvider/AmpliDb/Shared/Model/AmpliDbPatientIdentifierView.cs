using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

/// <summary>
/// Version 1.0 matches GenericController, so this view gets a generated controller.
/// </summary>
[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbPatientIdentifierView : AmpliDbObject
{
    public string PatientIdentifier { get; set; }
}
