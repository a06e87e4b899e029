// Stand-in for Prism's Prism.Modularity.ModuleCatalogExtensions (Prism is served by no registry here):
// the generic AddModule forms the project calls, and the start-up initialisation of the modules.
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;

namespace Prism.Modularity
{
    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog) where T : IModule
        {
            return catalog.AddModule(typeof(T), InitializationMode.WhenAvailable);
        }

        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog, InitializationMode initializationMode) where T : IModule
        {
            return catalog.AddModule(typeof(T), initializationMode);
        }

        // Makes the modules through the container, in catalog order, then calls
        // RegisterTypes on each of them, then OnInitialized on each of them.
        public static void InitializeModules(this IModuleCatalog catalog, IContainerExtension container)
        {
            List<IModule> modules = catalog.Modules.Select(type => (IModule)container.Resolve(type)).ToList();

            foreach (IModule module in modules)
                module.RegisterTypes(container);

            foreach (IModule module in modules)
                module.OnInitialized(container);
        }
    }
}
