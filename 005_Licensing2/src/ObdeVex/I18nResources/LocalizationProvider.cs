namespace ObdeVex.I18nResources
{
    /// <summary>
    /// Names the translated resources (ObdeVex.I18nResources) for the localization service.
    /// </summary>
    public class LocalizationProvider
    {
    }
}
