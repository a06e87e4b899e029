namespace Bralera.Common.Logging
{
    /// <summary>
    /// Kind of a log line.
    /// </summary>
    public enum LogType
    {
        Debug,
        Error
    }
}
