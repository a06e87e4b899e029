namespace LicenseEnums
{
    /// <summary>
    /// State of the installed licence. Invalid comes first, so a licence nobody granted reads as
    /// refused.
    /// </summary>
    internal enum LicenseState
    {
        Invalid,
        Active,
        Expired,
        Blocked,
        Revoked
    }
}
