namespace LicenseStatus
{
    /// <summary>
    /// Status detail held by LicenseInfo. No value of it is named anywhere in the engine.
    /// </summary>
    internal enum LicenseStatusInfo
    {
    }
}
