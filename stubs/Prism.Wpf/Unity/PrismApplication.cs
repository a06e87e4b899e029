// Stand-in for Prism's Prism.Unity.PrismApplication (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private Window _shell;

        public IContainerProvider Container { get; private set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => Container.Resolve(type));
        }

        protected virtual void OnInitialized()
        {
            if (_shell == null)
                return;

            MainWindow = _shell;
            _shell.Show();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new UnityContainerExtension();
            Container = container;
            // Only these and the catalog are registered, unlike Prism, which also registers its
            // dialog and module services.
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();

            RegisterTypes(container);
            ConfigureViewModelLocator();

            IModuleCatalog moduleCatalog = CreateModuleCatalog();
            container.RegisterInstance(typeof(IModuleCatalog), moduleCatalog);
            ConfigureModuleCatalog(moduleCatalog);

            _shell = CreateShell();
            moduleCatalog.InitializeModules(container);
            OnInitialized();
        }
    }
}
