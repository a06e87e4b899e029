using Prism.Ioc;
using Prism.Modularity;

namespace ObdeVex.MainUI
{
    /// <summary>
    /// Module of the Tympanometry app's licence; the licence itself is validated in App.Main.
    /// </summary>
    public class LicenseModuleRunner : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
