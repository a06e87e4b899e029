using Bralera.Common.Licensing.Providers;
using Bralera.Common.Logging;
using Bralera.Common.Services;
using Bralera.Common.Services.Abstracts;
using Bralera.Common.Services.Popup;
using Bralera.Common.Services.Popup.Abstract;
using Bralera.Common.Tools.Prism.PermanentService;
using ObdeVex.Common.DatabaseProviders;
using ObdeVex.Common.Services;
using ObdeVex.Common.Tools.WPF;
using ObdeVex.Modules.Common.Services;
using ObdeVex.Modules.Common.Tools.Modules;
using ObdeVex.Modules.Common.ViewModels;
using ObdeVex.Modules.Common.Views;
using ObdeVex.Modules.Common.Views.Dialog;
using ObdeVex.Modules.Tympanometer.Services;
using ObdeVex.MainUI.Views;
using Microsoft.Extensions.Logging;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;
using System.Runtime.CompilerServices;
using Bralera.Common.Licensing;
using ThemeCustomizator.Services;
using ThemeCustomizator.ThemeDefinitions;
using ThemeCustomizator.Tools;
using ObdeVex.TympanometryApp.Properties;
using Prism.Regions;
using ObdeVex.Common.Tools;

namespace ObdeVex.TympanometryApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(Licensing2.LicenseKeyProvider))]
    public partial class App : PrismApplication, System.Windows.Markup.IComponentConnector
    {
        private const string MutexGuid = "37EFE4E2-53F7-4D6D-85E4-3AC38FF59DD1";
        readonly string[] _cmdArgs;

        private readonly Bralera.Common.Logging.ILogger _logger;
        private ObdeVex.Common.Tools.SingleGlobalInstance? _instance;

        public App(string[] args)
        {
            _cmdArgs = args;
            _logger = new Logger(@"Software\ObdeVex\Tympanometry");
            Exit += OnApplicationExit;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static App()
        {
            System.ComponentModel.LicenseManager.Validate(typeof(ObdeVex.TympanometryApp.App));
        }

        [STAThread]
        public static void Main(string[] args)
        {
            System.ComponentModel.LicenseManager.Validate(typeof(ObdeVex.TympanometryApp.App));
            App? app = null;
            try
            {
                app = new App(args);
                app.InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            if (ObdeVex.TympanometryApp.Properties.Settings.Default.SettingsUpgradeNeeded)
            {
                AssemblySettingsUpgrader.UpgradeAssembliesSettings();
                ObdeVex.TympanometryApp.Properties.Settings.Default.SettingsUpgradeNeeded = false;
                ObdeVex.TympanometryApp.Properties.Settings.Default.Save();
            }
            if (app == null)
                return;
            app.Run();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            base.ConfigureModuleCatalog(moduleCatalog);

            moduleCatalog.AddModule<Bralera.Common.Tools.Prism.PermanentService.ModuleController>();
            moduleCatalog.AddModule<ObdeVex.Modules.Common.CommonModule>();
            moduleCatalog.AddModule<ThemeCustomizatorModule>();
            moduleCatalog.AddModule<ObdeVex.MainUI.MainUIModule>();
            moduleCatalog.AddModule<ObdeVex.Modules.Tympanometer.TympanometerModule>();
            moduleCatalog.AddModule<ObdeVex.MainUI.LicenseModuleRunner>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Window CreateShell()
        {
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            Window mainWindow = Container.Resolve<MainWindow>();
            return mainWindow;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            base.OnInitialized();

            var regionManager = Container.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion(ObdeVex.Modules.Common.RegionNames.MainRegion, typeof(ObdeVex.Modules.Tympanometer.Views.TestView));
            regionManager.RegisterViewWithRegion(ObdeVex.Modules.Common.RegionNames.MainRegion, typeof(ObdeVex.Modules.Tympanometer.Views.HomeScreenView));
            regionManager.RegisterViewWithRegion(ObdeVex.Modules.Common.RegionNames.MainRegion, typeof(ObdeVex.Modules.Tympanometer.Views.ReTestView));

            Container.Resolve<Customizator>().ApplyColors();

            Container.Resolve<PermanentServicesResolver>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var dsp = new DiskStorageProvider("Bralera");
            containerRegistry.RegisterInstance(dsp);

            containerRegistry.RegisterInstance(typeof(IContainerRegistry), containerRegistry);
            containerRegistry.RegisterInstance(typeof(ObdeVex.Common.DatabaseProviders.ModuleType), ObdeVex.Common.DatabaseProviders.ModuleType.Tym);

            string selectedCulture = ObdeVex.TympanometryApp.Properties.Settings.Default.SelectedCulture;
            ILocalizationService l10n = new LocalizationService(
                typeof(App),
                selectedCulture,
                str => { ObdeVex.TympanometryApp.Properties.Settings.Default.SelectedCulture = str; ObdeVex.TympanometryApp.Properties.Settings.Default.Save(); });

            containerRegistry.RegisterSingleton<IDatabaseProvider, DatabaseProvider>();

            containerRegistry.RegisterInstance(typeof(Bralera.Common.Logging.ILogger), _logger);
            containerRegistry.RegisterInstance<ILoggerFactory>(null!);

            containerRegistry.RegisterInstance(typeof(ILocalizationService), l10n);

            containerRegistry.RegisterInstance(typeof(IPrintoutSettingsService), new PrintoutSettingsService(ObdeVex.Modules.Common.Properties.Settings.Default));

            var applicationArgumentsService = new ApplicationArgumentsService(_cmdArgs);
            containerRegistry.RegisterInstance<IApplicationArgumentsService>(applicationArgumentsService);

            containerRegistry.Register<IThemeColorsService, ObdeVexTheme>();

            containerRegistry.RegisterInstance<IAudiometrySettingsService>(null!);
            containerRegistry.RegisterInstance(typeof(System.Version), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!);
            containerRegistry.Register<IStartupModuleSettingService, StartupModuleSettingsService>();

            containerRegistry.Register<IContainerProvierWrapper, ContainerProvierWrapper>();

            containerRegistry.Register<IDispatcherInvokeProxy, DispatcherInvokeProxy>();

            containerRegistry.RegisterSingleton<IPopupStack, PopupStack>();
            IPopupStack popupstack = Container.Resolve<IPopupStack>();
            popupstack.Register<StripSettingsDialogView, SettingsDialogViewModel>();
            popupstack.Register<PatientsDetailDialogView, PatientsDetailDialogViewModel>();
            containerRegistry.RegisterInstance(typeof(Bralera.Common.Services.Popup.Abstract.IPopupStack), popupstack);

            containerRegistry.RegisterInstance(typeof(Bralera.Common.Licensing.Providers.IProductGuidProvider),
                new Bralera.Common.Licensing.Providers.ProductGuidProvider(Guid.Parse("37EFE4E2-53F7-4D6D-85E4-3AC38FF59DD1")));

            Bralera.Common.Licensing.Providers.LicenseProgramDataPathProvider licensePathProvider =
            new Bralera.Common.Licensing.Providers.LicenseProgramDataPathProvider("ObdeVex\\Tympanometry\\Licences", "*.*l");
            containerRegistry.RegisterInstance(typeof(ILicenseProgramDataPathProvider), licensePathProvider);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length != 0 && e.Args[0].Contains("_debug"))
            {
                if (!ObdeVex.Modules.Common.Tools.Modules.ModulesBlocker.RunPipeServerIfAppIsAllowToRun())
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
            }

            // Held while the app runs; released at exit.
            _instance = new ObdeVex.Common.Tools.SingleGlobalInstance(MutexGuid, OtherInstanceOpened, 1000);
            base.OnStartup(e);
        }


        private void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string trace = string.Empty;
            if (e == null)
            {
                trace = typeof(DispatcherUnhandledExceptionEventArgs).ToString();
            }
            else if (e.Exception != null)
            {
                trace = e.Exception.ToString();
            }
            else
            {
                trace = e.ToString();
            }
            _logger.Log(LogType.Error, trace);
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            _instance?.Dispose();
            PrismIocExtensions.GetContainer(Container).Dispose();
        }

        /// <summary>
        /// this is called when a new instance is opened.
        /// </summary>
        private void OtherInstanceOpened()
        {
            MessageBox.Show("Program is running");
            Environment.Exit(0);
        }
        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(DispatcherOnUnhandledException);

            if (_contentLoaded) return;

            _contentLoaded = true;

            System.Uri resourceLocater = new System.Uri("/ObdeVexTympanometryApp;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }
    }
}
