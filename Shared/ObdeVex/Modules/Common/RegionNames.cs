namespace ObdeVex.Modules.Common
{
    /// <summary>
    /// Names of the main window's regions.
    /// </summary>
    public static class RegionNames
    {
        public const string MainRegion = "MainRegion";
        public const string LicenseInfo = "LicenseInfo";
    }
}
