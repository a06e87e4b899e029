// Stand-in for the client of the licence server, which cannot be had here. It sends nothing and
// always refuses: every request gets an empty reply, which the engine reports as Invalid.
namespace LicenseValidation
{
    internal class LocalLicenseChecker
    {
        private readonly string address;

        internal LocalLicenseChecker(string address)
        {
            this.address = address;
        }

        internal byte[] Exchange(byte[] request)
        {
            return new byte[0];
        }
    }
}
