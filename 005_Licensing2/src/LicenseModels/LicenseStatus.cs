namespace LicenseModels
{
    /// <summary>
    /// The diagnostic sections that MessageGate opens around a request.
    /// </summary>
    internal enum LicenseStatus
    {
        TextRequest,
        ResultCheck
    }
}
