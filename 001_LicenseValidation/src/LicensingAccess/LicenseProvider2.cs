/*
 * Gives static access to the current license from LicenseManager.GetLicense and to its
 * ComputeState result, calling GetLicense again on every access rather than caching it.
 */
using System.Runtime.CompilerServices;
using LicenseEnums;
using LicenseModel;
using LicenseRuntime;

namespace LicensingAccess
{
    internal static class LicenseProvider2
    {
        public static LicenseInfo License
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => LicenseManager.GetLicense();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseState GetLicenseState()
        {
            return LicenseManager.GetLicense().ComputeState();
        }
    }
}
