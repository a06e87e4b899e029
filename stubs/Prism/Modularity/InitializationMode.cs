// Stand-in for Prism's Prism.Modularity.InitializationMode (Prism is served by no registry here):
// only the members the project calls, written from those calls.
namespace Prism.Modularity
{
    public enum InitializationMode
    {
        // Initialised at start-up, in catalog order: the only mode the project uses.
        WhenAvailable,
    }
}
