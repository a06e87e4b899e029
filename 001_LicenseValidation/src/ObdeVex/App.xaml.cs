/*
 * Application entry point and Prism bootstrapper for a WPF desktop app. Main validates the
 * license, holds a single-instance guard for the whole run, builds the App, applies a pending
 * settings upgrade and runs the dispatcher loop. When Run starts, OnStartup shows a splash screen
 * and hands control to Prism, which calls RegisterTypes, CreateModuleCatalog,
 * ConfigureViewModelLocator, CreateShell and OnInitialized to fill the Unity container, load
 * modules and show the main window. On exit, an event is published to subscribers before the
 * container is disposed.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Bralera.Audibase.Mapping;
using Bralera.Common.Licensing.Providers;
using Bralera.Common.Logging;
using Bralera.Common.Services.Abstracts;
using Bralera.Common.Services.Popup;
using Bralera.Common.Services.Popup.Abstract;
using Bralera.Common.Tools.Prism.PermanentService;
using Bralera.Modules.Database.Services;
using Bralera.Modules.Database.ViewModels;
using Bralera.Modules.Database.Views;
using Bralera.Modules.Licensing;
using ObdeVex.Common.DatabaseProviders;
using ObdeVex.Common.Services;
using ObdeVex.Common.Tools;
using ObdeVex.Common.Tools.WPF;
using ObdeVex.MainUI.ViewModels;
using ObdeVex.MainUI.Views;
using ObdeVex.Modules.Audiometer;
using ObdeVex.Modules.Audiometer.Services;
using ObdeVex.Modules.Common;
using ObdeVex.Modules.Common.Services;
using ObdeVex.Modules.Common.ViewModels;
using ObdeVex.Modules.Common.Views;
using ObdeVex.Modules.Common.Views.Dialog;
using ObdeVex.Modules.Tympanometer;
using ObdeVex.Properties;
using AutoMapper;
using Obdevex.KeyboardControl;
using Bralera.Common.Services;
using LicenseValidation;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using ThemeCustomizator.Services;
using ThemeCustomizator.ThemeDefinitions;
using ThemeCustomizator.Tools;

namespace ObdeVex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    [LicenseProvider(typeof(HardwareLicenseProvider))]
    public partial class App
    {
        private const string ProductGuid = "37EFE4E2-53F7-4D6D-85E4-3AC38FF59DD1";

        /// <summary>
        /// Static so the static constructor can create it and RegisterTypes can hand the same
        /// instance to the container as ILogger.
        /// </summary>
        private static ILogger logger;
        private string[] args;

        public App(string[] args)
        {
            this.args = args;
            // Wired here so every exit runs the publish-then-dispose sequence in
            // HandleOnExitBeforeDisposing.
            Exit += HandleOnExitBeforeDisposing;
        }

        static App()
        {
            // With the LicenseProvider attribute on the class, LicenseManager.Validate asks
            // HardwareLicenseProvider for a license and throws LicenseException if none is
            // granted. The static constructor runs before Main's first line, so this check
            // precedes the logger's creation and any other code.
            LicenseManager.Validate(typeof(App));
            logger = new Logger(@"Software\ObdeVex");
        }

        [STAThread]
        public static void Main(string[] args)
        {
            SingleGlobalInstance m_instance = null;
            LicenseManager.Validate(typeof(App));
            // The guard is created before the App exists and lives until the finally block
            // disposes it. LicenseUnlockFailed is passed as a callback.
            m_instance = new SingleGlobalInstance(ProductGuid, LicenseUnlockFailed, 1000);
            try
            {
                App app = null;

                try
                {
                    app = new App(args);
                    app.InitializeComponent();
                }

                catch (Exception e)
                {
                    // A failure while building the App is only shown to the user; execution
                    // continues so the settings upgrade below still runs, and the null check then
                    // ends Main.
                    MessageBox.Show(e.ToString());
                }

                // The flag is cleared and saved once the upgrade has run, so later launches skip
                // it until the settings report an upgrade as needed again.
                if (ObdeVex.Properties.Settings.Default.SettingsUpgradeNeeded)
                {
                    AssemblySettingsUpgrader.UpgradeAssembliesSettings();
                    ObdeVex.Properties.Settings.Default.SettingsUpgradeNeeded = false;
                    ObdeVex.Properties.Settings.Default.Save();
                }
                if (app == null)
                {
                    return;
                }
                // Run blocks until shutdown. The finally clause then releases the single-instance
                // guard even if Run throws.
                app.Run();
            }
            finally
            {
                if (m_instance != null) m_instance.Dispose();
            }
        }

        protected override void ConfigureViewModelLocator()
        {
            // Maps the MainWindow view's full type name to a factory that resolves
            // MainWindowViewModel from the container, so the view model's dependencies are
            // injected.
            Prism.Mvvm.ViewModelLocationProvider
                .Register(typeof(MainWindow).ToString(), () => Container.Resolve<MainWindowViewModel>());

            base.ConfigureViewModelLocator();
        }

        protected override Prism.Modularity.IModuleCatalog CreateModuleCatalog()
        {
            // The modules are added to the base catalog and each is initialized as soon as it is
            // available rather than on demand.
            var catalog = base.CreateModuleCatalog();
            catalog.AddModule<ObdevexKeyboardControlPrismModule>(InitializationMode.WhenAvailable);
            catalog.AddModule<LicensingModule>(InitializationMode.WhenAvailable);
            catalog.AddModule<Bralera.Modules.Database.DatabaseModule>(InitializationMode.WhenAvailable);
            catalog.AddModule<TympanometerModule>(InitializationMode.WhenAvailable);
            catalog.AddModule<AudiometerModule>(InitializationMode.WhenAvailable);
            catalog.AddModule<CommonModule>(InitializationMode.WhenAvailable);
            return catalog;
        }

        protected override Window CreateShell()
        {
            // With OnMainWindowClose, closing the shell ends the application even if other windows
            // are still open.
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            return Container.Resolve<MainWindow>();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // All three views go to the same region name, so the region hosts each of them.
            var regionManager = Container.Resolve<Prism.Regions.IRegionManager>();
            regionManager.RegisterViewWithRegion("MainWindowCenterContentRegion", typeof(FilesView));
            regionManager.RegisterViewWithRegion("MainWindowCenterContentRegion", typeof(DetailsView));
            regionManager.RegisterViewWithRegion("MainWindowCenterContentRegion", typeof(CommentsView));

            Container.Resolve<ThemeCustomizator.Tools.Customizator>().ApplyColors();

            // The resolved instance is discarded. It is requested only so that the container
            // constructs it.
            Container.Resolve<PermanentServicesResolver>();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The splash is created before base.OnStartup, which runs Prism's registration, module
            // and shell creation, so it stays visible during that work.
            var splashScreen = new SplashScreen(GetSplashImageUriDependingOnResolution());
            // autoClose false keeps the splash until Close is called below, and topMost true keeps
            // it above other windows.
            splashScreen.Show(false, true);

            base.OnStartup(e);

            Container.Resolve<DatabaseApplicationStartupPopupService>().OnApplicationStartup();
            // Close fades the splash out over two seconds instead of removing it at once.
            splashScreen.Close(TimeSpan.FromSeconds(2));
        }

        private string GetSplashImageUriDependingOnResolution()
        {
            int specified1920 = 1920;
            int specified1536 = 1536;

            // Only the primary screen's width decides the image. For example, a 1600-pixel width
            // is neither at least 1920 nor below 1536, so the last image is returned.
            var resolution = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

            int screenWidth = resolution.Width;

            if (screenWidth >= specified1920)
            {
                return "pack://application:,,,/ObdeVex;v2.2.1.0;component/Resources/SplashImages/splashAndroid.png";
            }
            if (screenWidth < specified1536)
            {
                return "pack://application:,,,/ObdeVex;v2.2.1.0;component/Resources/SplashImages/splashBelow1536x864.png";
            }
            return "pack://application:,,,/ObdeVex;v2.2.1.0;component/Resources/SplashImages/splash1536x864.png";
        }

        protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
            ILocalizationService localizationService;

            // The callback saves each culture the service selects to user settings, so the next
            // launch starts with it.
            localizationService = new LocalizationService(typeof(App), Settings.Default.SelectedCulture, (culture) =>
            {
                Settings.Default.SelectedCulture = culture;
                Settings.Default.Save();
            });
            DiskStorageProvider appStartupStorage = new DiskStorageProvider(@"ObdeVex");

            containerRegistry.RegisterInstance<DiskStorageProvider>(appStartupStorage);
            containerRegistry.RegisterInstance<Microsoft.Extensions.Logging.ILoggerFactory>(null);
            containerRegistry.RegisterInstance<ObdeVex.Common.DatabaseProviders.ModuleType>(ObdeVex.Common.DatabaseProviders.ModuleType.All);
            // The registry registers itself, so registered types can take it as a dependency and
            // add registrations later.
            containerRegistry.RegisterInstance<IContainerRegistry>(containerRegistry);
            containerRegistry.Register<IStartupModuleSettingService, StartupModuleSettingsService>();
            containerRegistry.RegisterInstance<ILocalizationService>(localizationService);

            // One database provider instance is shared by every consumer, together with the single
            // ModuleType.All instance registered above.
            containerRegistry.RegisterSingleton<IDatabaseProvider, ObdeVex.Common.DatabaseProviders.DatabaseProvider>(); // IDatabaseProvider is Singleton ModuleType

            containerRegistry.RegisterSingleton<TympModule>();
            containerRegistry.Register<IThemeColorsService, ObdeVexTheme>();

            containerRegistry.RegisterInstance<IPrintoutSettingsService>(new PrintoutSettingsService(ObdeVex.Modules.Common.Properties.Settings.Default));
            containerRegistry.RegisterInstance<Version>(Assembly.GetExecutingAssembly().GetName().Version);

            containerRegistry.Register<IContainerProvierWrapper, ContainerProvierWrapper>();
            containerRegistry.Register<IDispatcherInvokeProxy, DispatcherInvokeProxy>();
            containerRegistry.RegisterSingleton<IPopupStack, PopupStack>();

            // The popup stack is resolved right after its singleton registration, so these dialog
            // view and view model pairings are stored in the one instance that all consumers later
            // receive.
            var popupStack = Container.Resolve<IPopupStack>();
            popupStack.Register<StripSettingsDialogView, SettingsDialogViewModel>();
            popupStack.Register<EditPatientCustomDataFieldsView, EditPatientCustomDataFieldsViewModel>();
            popupStack.Register<PatientsDetailDialogView, PatientsDetailDialogViewModel>();

            containerRegistry.RegisterInstance(typeof(ILogger), logger);
            containerRegistry.Register<IIndicatorsService, IndicatorsService>();
            logger.Log(LogType.Debug, "Release LOGGER");

            ApplicationArgumentsService applicationArguments = new ApplicationArgumentsService(args);
            containerRegistry.RegisterInstance<IApplicationArgumentsService>(applicationArguments);

            // The same GUID constant also names the single-instance guard in Main, so both use one
            // product identity.
            containerRegistry.RegisterInstance(typeof(IProductGuidProvider), new ProductGuidProvider(Guid.Parse(ProductGuid)));
            containerRegistry.RegisterInstance(typeof(ILicenseProgramDataPathProvider), new LicenseProgramDataPathProvider(@"Bralera\v2", @"Licenses.dat"));

            // Registered under the name "Audibase", so consumers must resolve this mapper by that
            // name.
            containerRegistry.RegisterInstance<AutoMapper.IMapper>(new AutoMapper.Mapper(AudibaseMapperConfiguration.CreateConfiguration()), "Audibase");
        }

        private static void LicenseUnlockFailed()
        {
            // Passed to the single-instance guard in Main. It shows a message and then ends the
            // process with exit code 0.
            MessageBox.Show("To unlock program, please install ObdeVex media again.");
            System.Environment.Exit(0);
        }

        private void HandleDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string message;

            if (e == null)
                message = typeof(DispatcherUnhandledExceptionEventArgs).ToString();
            else
                message = e.Exception == null ? e.ToString() : e.Exception.ToString();
            logger.Log(LogType.Error, message);
        }

        private void HandleOnExitBeforeDisposing(object sender, ExitEventArgs e)
        {
            Container.Resolve<Prism.Events.IEventAggregator>().GetEvent<OnAppExitBeforeDisposing>().Publish();
            Container.GetContainer().Dispose();
        }
    }
}
