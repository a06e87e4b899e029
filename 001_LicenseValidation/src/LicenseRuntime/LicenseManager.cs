using LicenseModel;

namespace LicenseRuntime
{
    /// <summary>
    /// Holds the one LicenseInfo of the process. It starts Invalid; only a granted licence
    /// changes that.
    /// </summary>
    internal static class LicenseManager
    {
        private static readonly LicenseInfo license = new LicenseInfo();

        internal static LicenseInfo GetLicense()
        {
            return license;
        }
    }
}
