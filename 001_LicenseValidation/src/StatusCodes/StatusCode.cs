namespace StatusCodes
{
    /// <summary>
    /// Why a licence check or session failed.
    /// </summary>
    internal enum StatusCode
    {
        Invalid,
        Expired,
        ServerTimeout
    }
}
