/*
 * Holds the product and file version strings as compile-time constants.
 */
namespace BuildInfo {
    
    
    internal class VersionInfo {
        internal const string ProductVersion = "2.1.2";
        internal const string FileVersion = "1.6.2.0";
    }
}
