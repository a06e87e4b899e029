using Prism.Ioc;
using Prism.Modularity;

namespace ObdeVex.Modules.Audiometer
{
    /// <summary>
    /// Module of the audiometer.
    /// </summary>
    public class AudiometerModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
