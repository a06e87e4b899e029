namespace ObdeVex.Modules.Common.Services
{
    public class StartupModuleSettingsService : IStartupModuleSettingService
    {
    }
}
