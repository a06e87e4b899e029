// Stand-in for Prism's Prism.Events.IEventAggregator (Prism is served by no registry here):
// only the members the project calls, written from those calls.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }
}
