// Stand-in for Prism's Prism.Modularity.IModule (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }
}
