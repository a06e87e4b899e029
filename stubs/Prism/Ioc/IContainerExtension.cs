// Stand-in for Prism's Prism.Ioc.IContainerExtension (Prism is served by no registry here):
// only the members the project calls, written from those calls.
namespace Prism.Ioc
{
    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }
}
