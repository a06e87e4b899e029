using Prism.Ioc;
using Prism.Modularity;

namespace Bralera.Common.Tools.Prism.PermanentService
{
    /// <summary>
    /// Module of the permanent services.
    /// </summary>
    public class ModuleController : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
