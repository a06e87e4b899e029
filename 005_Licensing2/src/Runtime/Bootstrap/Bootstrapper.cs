namespace Runtime.Bootstrap
{
    /// <summary>
    /// Start-up hook of the engine's classes; there is nothing to prepare.
    /// </summary>
    internal class Bootstrapper
    {
        internal static void Initialize()
        {
        }
    }
}
