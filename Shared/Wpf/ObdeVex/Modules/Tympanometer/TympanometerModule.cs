using Prism.Ioc;
using Prism.Modularity;

namespace ObdeVex.Modules.Tympanometer
{
    /// <summary>
    /// Module of the tympanometer.
    /// </summary>
    public class TympanometerModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
