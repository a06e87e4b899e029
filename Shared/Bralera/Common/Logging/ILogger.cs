namespace Bralera.Common.Logging
{
    /// <summary>
    /// Writes log lines.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes one line of the given kind.
        /// </summary>
        void Log(LogType type, string message);
    }
}
