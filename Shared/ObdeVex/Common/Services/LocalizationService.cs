using System;
using System.Globalization;

namespace ObdeVex.Common.Services
{
    /// <summary>
    /// Applies the selected culture to the program's translated resources; a culture change is
    /// handed to the callback, which saves it.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly Type resourceProvider;
        private readonly Action<string> cultureChanged;

        public LocalizationService(Type resourceProvider, string culture, Action<string> cultureChanged)
        {
            this.resourceProvider = resourceProvider;
            this.cultureChanged = cultureChanged;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = new CultureInfo(culture);
        }
    }
}
