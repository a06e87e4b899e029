namespace Bralera.Common.Licensing.Providers
{
    public interface IProductGuidProvider
    {
    }
}
