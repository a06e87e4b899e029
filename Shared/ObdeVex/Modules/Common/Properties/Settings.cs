namespace ObdeVex.Modules.Common.Properties
{
    /// <summary>
    /// User settings of the shared modules.
    /// </summary>
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the settings so that access from several threads is serialised.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}
