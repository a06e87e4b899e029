// Stand-in for Prism's Prism.Events.EventBase (Prism is served by no registry here):
// only the members the project calls, written from those calls.
namespace Prism.Events
{
    public abstract class EventBase
    {
    }
}
