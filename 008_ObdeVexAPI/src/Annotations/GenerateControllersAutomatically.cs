namespace ObdeVex.API.Annotations
{
    /// <summary>
    /// Marks an open generic controller as the template closed over every model whose annotation
    /// asks for a controller of ModelVersion.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class GenerateControllersAutomatically : Attribute
    {
        public string? ModelVersion { get; set; }
    }
}
