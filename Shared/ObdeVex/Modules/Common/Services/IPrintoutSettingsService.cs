namespace ObdeVex.Modules.Common.Services
{
    public interface IPrintoutSettingsService
    {
    }
}
