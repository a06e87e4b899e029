/*
 * Prism module for the patient database: Prism calls RegisterTypes to add container registrations,
 * then OnInitialized once services can be resolved.
 */
using Prism.Ioc;
using Prism.Modularity;

namespace Bralera.Modules.Database
{
    /// <summary>
    /// Module of the patient database.
    /// </summary>
    public class DatabaseModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
