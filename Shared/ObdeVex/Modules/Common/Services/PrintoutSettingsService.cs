using ObdeVex.Modules.Common.Properties;

namespace ObdeVex.Modules.Common.Services
{
    /// <summary>
    /// The printout settings, kept in the modules' user settings.
    /// </summary>
    public class PrintoutSettingsService : IPrintoutSettingsService
    {
        private readonly Settings settings;

        public PrintoutSettingsService(Settings settings)
        {
            this.settings = settings;
        }
    }
}
