using Prism.Ioc;
using Prism.Modularity;

namespace ThemeCustomizator.Tools
{
    /// <summary>
    /// Module of the theme colours.
    /// </summary>
    public class ThemeCustomizatorModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
