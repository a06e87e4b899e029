using Prism.Ioc;
using Prism.Modularity;

namespace ObdeVex.MainUI
{
    /// <summary>
    /// Module of the main window.
    /// </summary>
    public class MainUIModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
