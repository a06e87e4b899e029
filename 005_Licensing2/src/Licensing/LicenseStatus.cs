namespace Licensing
{
    /// <summary>
    /// Status reported by LicenseInfo.ResolveStatus. Unlicensed is the default, so a licence
    /// nobody granted reads as refused.
    /// </summary>
    internal enum LicenseStatus
    {
        Unlicensed,
        Licensed,
        Expired,
        Blocked,
        Deactivated
    }
}
