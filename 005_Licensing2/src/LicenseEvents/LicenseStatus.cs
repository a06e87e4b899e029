namespace LicenseEvents
{
    /// <summary>
    /// Outcome of a server check or of a timer that ends a licence.
    /// </summary>
    internal enum LicenseStatus
    {
        Failed,
        Denied,
        Expired,
        EvaluationExpired
    }
}
