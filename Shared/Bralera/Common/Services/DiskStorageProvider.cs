namespace Bralera.Common.Services
{
    /// <summary>
    /// Names the program's storage folder on disk.
    /// </summary>
    public class DiskStorageProvider
    {
        private readonly string folder;

        public DiskStorageProvider(string folder)
        {
            this.folder = folder;
        }
    }
}
