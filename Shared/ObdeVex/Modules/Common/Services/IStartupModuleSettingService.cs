namespace ObdeVex.Modules.Common.Services
{
    public interface IStartupModuleSettingService
    {
    }
}
