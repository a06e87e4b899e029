using Prism.Ioc;
using Prism.Modularity;

namespace ObdeVex.Modules.DataConsistency
{
    /// <summary>
    /// Module of the data consistency views.
    /// </summary>
    public class UiModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
