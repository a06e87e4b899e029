using Prism.Ioc;
using Prism.Modularity;

namespace Obdevex.KeyboardControl
{
    /// <summary>
    /// Module of the keyboard control.
    /// </summary>
    public class ObdevexKeyboardControlPrismModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
