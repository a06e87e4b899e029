using System.ComponentModel.DataAnnotations;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbPatientCustomAttribute : AmpliDbObject
{
    /// <summary>
    /// MaxLength(255) sets the column size of Name.
    /// </summary>
    [MaxLength(255)]
    public string Name { get; set; }
}
