namespace Bralera.Common.Tools.Prism.PermanentService
{
    /// <summary>
    /// Resolved once at start; the services that live for the whole run are made with it.
    /// </summary>
    public class PermanentServicesResolver
    {
    }
}
