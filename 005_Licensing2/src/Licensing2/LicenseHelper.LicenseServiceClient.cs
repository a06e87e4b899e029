// Stand-in for the licence-server client: the licence server cannot be had here, so every
// request is answered with a refusal (first byte 1) and no connection is made.
namespace Licensing2
{
    internal partial class LicenseHelper
    {
        internal class LicenseServiceClient
        {
            private string address;

            public LicenseServiceClient(string address)
            {
                this.address = address;
            }

            public byte[] SendRequest(byte[] request)
            {
                return new byte[] { 1 };
            }
        }
    }
}
