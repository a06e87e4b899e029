using System;

namespace Bralera.Common.Licensing.Providers
{
    /// <summary>
    /// The product GUID that the program's licences are issued for.
    /// </summary>
    public class ProductGuidProvider : IProductGuidProvider
    {
        private readonly Guid productGuid;

        public ProductGuidProvider(Guid productGuid)
        {
            this.productGuid = productGuid;
        }
    }
}
