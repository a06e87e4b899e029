namespace Bralera.Common.Services.Abstracts
{
    public interface IContainerProvierWrapper
    {
    }
}
