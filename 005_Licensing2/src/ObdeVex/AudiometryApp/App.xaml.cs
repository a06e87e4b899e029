/*
 * Starts the audiometry desktop application on Prism with the Unity container. Main runs a startup
 * license check, builds the App, applies a one-time settings upgrade and then runs it. Prism calls
 * the overrides here during base.OnStartup: RegisterTypes fills the container, CreateModuleCatalog
 * lists the modules, CreateShell resolves the main window and OnInitialized attaches views to
 * regions. OnStartup may first ask a module blocker whether to run and creates the single-instance
 * guard before base startup. OnExitApplication disposes that guard and the container when the app
 * exits.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Prism.Ioc;
using Prism.Unity;
using System.ServiceModel;
using Prism.Regions;
using ThemeCustomizator.Tools;
using Bralera.Common.Logging;
using Bralera.Common.Services.Popup;
using Bralera.Common.Services.Popup.Abstract;
using Bralera.Modules.Licensing.ViewModels;
using Bralera.Modules.Licensing;
using Bralera.Modules.Database;
using Bralera.Modules.Database.Services;
using ObdeVex.Modules.Common.ViewModels;
using ObdeVex.Modules.Common.Views;
using ObdeVex.Modules.Common.Views.Dialog;
using Prism.Modularity;
using ObdeVex.AudiometryApp.Properties;
using ObdeVex.Common.DatabaseProviders;
using ObdeVex.Common.Services;
using ObdeVex.MainUI.Views;
using Bralera.Common.Services;
using ThemeCustomizator.ThemeDefinitions;
using ThemeCustomizator.Services;
using ObdeVex.Modules.Audiometer.Services;
using System.Reflection;
using System.ComponentModel;
using Bralera.Common.Services.Abstracts;
using ObdeVex.Common.Tools;
using ObdeVex.Modules.Audiometer;
using ObdeVex.Modules.Common;
using Bralera.Common.Licensing.Providers;
using ObdeVex.Common.Tools.WPF;
using Bralera.Common.Tools.Prism.PermanentService;
using ObdeVex.Modules.Common.Services;

namespace ObdeVex.AudiometryApp
{
  public partial class App : PrismApplication
  {
    /// <summary>
    /// Used both as the name for the single-instance guard and, through Guid.Parse, as the
    /// registered product GUID, so changing it affects both.
    /// </summary>
    private const string ApplicationGuid = "37EFE4E2-53F7-4D6D-85E4-3AC38FF59DD1";
    /// <summary>
    /// Kept from Main's args so RegisterTypes, which runs later during startup, can hand them to
    /// ApplicationArgumentsService.
    /// </summary>
    private readonly string[] startupCommandLineArgs;
    private readonly ILogger logger;
    /// <summary>
    /// Created in OnStartup and disposed either when base startup throws or on Exit; it stays null
    /// if OnStartup returns early, hence the null-conditional calls.
    /// </summary>
    private SingleGlobalInstance instMutex;

    public App(string[] args)
    {
      startupCommandLineArgs = args;
      logger = new Logger(@"Software\ObdeVex\Audiometry");
      Exit += OnExitApplication;
    }

    [STAThread]
    public static void Main(string[] args)
    {
      // Runs before the App object exists, so no container service is available at this point.
      Licensing2.LicenseHelper.ValidateAtStartup();
      App app = null;

      // A failure here is only shown in a message box; app stays null, so app?.Run() does nothing
      // and the process ends after the settings step.
      try
      {
        app = new App(args);
        app.InitializeComponent();
      }
      catch (global::System.Exception ex)
      {
        System.Windows.MessageBox.Show(ex.ToString());
      }

      // SettingsUpgradeNeeded defaults to True, so a user without a saved value gets the upgrade
      // once; saving false stops it on later launches.
      if (Settings.Default.SettingsUpgradeNeeded)
      {
        AssemblySettingsUpgrader.UpgradeAssembliesSettings();
        Settings.Default.SettingsUpgradeNeeded = false;
        Settings.Default.Save();
      }

      app?.Run();
    }

    protected override IModuleCatalog CreateModuleCatalog()
    {
      // The cast to ModuleCatalog gives access to AddModule(Type); it throws if the base catalog
      // is of another type.
      var module = (ModuleCatalog)base.CreateModuleCatalog();
      module.AddModule(typeof(LicensingModule));
      module.AddModule(typeof(DatabaseModule));
      module.AddModule(typeof(CommonModule));
      module.AddModule(typeof(AudiometerModule));
      module.AddModule(typeof(ObdeVex.Modules.DataConsistency.UiModule));
      module.AddModule(typeof(ObdeVex.MainUI.MainUIModule));
      return module;
    }

    protected override Window CreateShell()
    {
      // Closing the shell then ends the application, which raises Exit and so runs
      // OnExitApplication.
      Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
      return Container.Resolve<MainWindow>();
    }

    protected override void OnInitialized()
    {
      base.OnInitialized();

      var regionManager = Container.Resolve<IRegionManager>();
      // All three views are added to the same LicenseInfo region.
      regionManager.RegisterViewWithRegion(RegionNames.LicenseInfo, typeof(LicensingInfoView));
      regionManager.RegisterViewWithRegion(RegionNames.LicenseInfo, typeof(PatientIdView));
      regionManager.RegisterViewWithRegion(RegionNames.LicenseInfo, typeof(StripSettingsView));
      Container.Resolve<Customizator>().ApplyColors();

      // Resolved only for the work its construction does; the instance is discarded.
      Container.Resolve<Bralera.Common.Tools.Prism.PermanentService.PermanentServicesResolver>();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      // Only when the first argument contains this marker does the app consult ModulesBlocker; a
      // false answer shuts down before the guard is created, leaving instMutex null.
      if ((e.Args.Length > 0) && (e.Args[0].Contains("message435dd43f-f155-40ae-9d2f-8822731f67b5-start-message")))
      {
        if (ObdeVex.Modules.Common.Tools.Modules.ModulesBlocker.RunPipeServerIfAppIsAllowToRun() == false)
        {
          Current.Shutdown();
          return;
        }
      }

      // Message is passed as the callback; it shows a notice and ends the process with code 0 via
      // Environment.Exit, which bypasses the normal WPF shutdown path.
      instMutex = new SingleGlobalInstance(ApplicationGuid, Message, 1000);

      // The instance lock is held while the app runs and released at exit; the catch releases it
      // when base startup throws, so a failed start does not block the next launch.
      try
      {
        // EXECUTION
        base.OnStartup(e);
      }
      catch
      {
        instMutex?.Dispose();
        throw;
      }
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
      var diskStorage = new DiskStorageProvider("Bralera\\ObdeVex64\\Audiometry\\logs\\");
      containerRegistry.RegisterInstance<DiskStorageProvider>(diskStorage);

      // The callback saves each culture change to user settings at once, so the choice survives
      // restarts.
      var languageManager = new LocalizationService(typeof(I18nResources.LocalizationProvider), Settings.Default.SelectedCulture, p => { Settings.Default.SelectedCulture = p; Settings.Default.Save(); });

      containerRegistry.RegisterSingleton<IPopupStack, PopupStack>();

      // IContainerRegistry
      containerRegistry.RegisterInstance<IContainerRegistry>(containerRegistry);

      containerRegistry.RegisterInstance(ModuleType.Aud);
      containerRegistry.RegisterInstance<ILogger>(logger);
      containerRegistry.RegisterInstance<Microsoft.Extensions.Logging.ILoggerFactory>(null);
      containerRegistry.RegisterInstance<ILocalizationService>(languageManager);

      containerRegistry.RegisterInstance<IPrintoutSettingsService>(new PrintoutSettingsService(ObdeVex.Modules.Common.Properties.Settings.Default));

      containerRegistry.RegisterSingleton<IDatabaseProvider, DatabaseProvider>();
      containerRegistry.Register<ThemeCustomizator.Services.IThemeColorsService, ObdeVexTheme>();
      containerRegistry.Register<IStartupModuleSettingService, StartupModuleSettingsService>();

      // Version Services
      containerRegistry.RegisterInstance<Version>(Assembly.GetExecutingAssembly().GetName().Version);

      containerRegistry.Register<IContainerProvierWrapper, ContainerProvierWrapper>();

      // DispatcherInvokeServices
      containerRegistry.Register<IDispatcherInvokeProxy, DispatcherInvokeProxy>();

      // IPopupStack is registered as a singleton above, so the dialogs registered here are on the
      // same instance that later consumers resolve.
      var popupStack = Container.Resolve<IPopupStack>();
      popupStack.Register<StripSettingsDialogView, SettingsDialogViewModel>();
      popupStack.Register<PatientsDetailDialogView, PatientsDetailDialogViewModel>();

      // IApplicationArguments
      var applicationArguments = new ApplicationArgumentsService(startupCommandLineArgs);
      containerRegistry.RegisterInstance<IApplicationArgumentsService>(applicationArguments);

      containerRegistry.Register<IIndicatorsService, IndicatorsService>();

      // ProductGuidServices
      containerRegistry.RegisterInstance<IProductGuidProvider>(new ProductGuidProvider(Guid.Parse(ApplicationGuid)));

      // 'Program Data' licenses path
      containerRegistry.RegisterInstance<ILicenseProgramDataPathProvider>(new LicenseProgramDataPathProvider(
        @"Bralera\ObdeVex Audiometry\Licenses\",
        @"Bralera\ObdeVex Audiometry\Licenses\"
      ));
    }

    /// <summary>
    /// Builds a message from the exception text, falling back to the event args or their type name
    /// when those are null, and logs it as an error; it does not set Handled.
    /// </summary>
    private void OnApplicationDispatcherHandleException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      string errorMessage = string.Empty;

      if (e != null)
      {
        errorMessage = (e.Exception != null) ? e.Exception.ToString() : e.ToString();
      }
      else
      {
        errorMessage = typeof(DispatcherUnhandledExceptionEventArgs).ToString();
      }

      logger.Log(LogType.Error, errorMessage);
    }

    private void OnExitApplication(object sender, ExitEventArgs e)
    {
      instMutex?.Dispose();
      // Gets the underlying container from Prism's wrapper and disposes it after the instance
      // guard is released.
      PrismIocExtensions.GetContainer(this.Container).Dispose();
    }


    private void Message()
    {
      MessageBox.Show("Program is already running. Closing other instances before restarting.");
      global::System.Environment.Exit(0);
    }
  }
}
