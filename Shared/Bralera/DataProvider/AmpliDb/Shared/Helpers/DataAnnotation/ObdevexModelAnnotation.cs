using System;

namespace Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

/// <summary>
/// Marks a public model of this assembly for the API: GenerateController asks for a controller
/// of the API version given by Version.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ObdevexModelAnnotation : Attribute
{
    public bool GenerateController { get; set; }

    public string Version { get; set; }
}
