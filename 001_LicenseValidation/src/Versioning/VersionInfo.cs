/*
 * Holds the release and assembly version strings as compile-time constants.
 */
namespace Versioning
{
    internal class VersionInfo
    {
        internal const string ReleaseVersion = "2.1.2";

        internal const string AssemblyVersion = "1.6.2.0";
    }
}
