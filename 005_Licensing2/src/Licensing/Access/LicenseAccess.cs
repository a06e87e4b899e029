using System.Runtime.CompilerServices;
namespace Licensing.Access
{
	internal static class LicenseAccess
	{
		/// <summary>
		/// Each read goes back to GetLicenseInfo rather than caching the object here, so callers
		/// see whatever instance it currently returns.
		/// </summary>
		public static LicenseInfo License
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return LicenseRuntime.EngineState.GetLicenseInfo();
			}
		}
		/// <summary>
		/// Returns the resolved status, not currentStatus directly. The isReady and status rules in
		/// ResolveStatus apply.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public static LicenseStatus GetLicense()
		{
			return LicenseRuntime.EngineState.GetLicenseInfo().ResolveStatus();
		}
	}
}
