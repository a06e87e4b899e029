/*
 * Prism module for the licence views: Prism calls RegisterTypes to add container registrations,
 * then OnInitialized once services can be resolved.
 */
using Prism.Ioc;
using Prism.Modularity;

namespace Bralera.Modules.Licensing
{
    /// <summary>
    /// Module of the licence views.
    /// </summary>
    public class LicensingModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
