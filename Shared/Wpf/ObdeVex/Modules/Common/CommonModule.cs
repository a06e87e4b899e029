using Prism.Ioc;
using Prism.Modularity;

namespace ObdeVex.Modules.Common
{
    /// <summary>
    /// Module of the dialogs and services that the shells share.
    /// </summary>
    public class CommonModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
