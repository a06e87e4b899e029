namespace Bralera.Common.Licensing.Providers
{
    /// <summary>
    /// Where the program's licence files lie under 'Program Data': their folder and file name.
    /// </summary>
    public class LicenseProgramDataPathProvider : ILicenseProgramDataPathProvider
    {
        private readonly string folder;
        private readonly string file;

        public LicenseProgramDataPathProvider(string folder, string file)
        {
            this.folder = folder;
            this.file = file;
        }
    }
}
