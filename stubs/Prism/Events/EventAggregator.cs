// Stand-in for Prism's Prism.Events.EventAggregator (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        // One event object per event type, made on first request.
        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out EventBase existing))
                {
                    existing = new TEvent();
                    _events.Add(typeof(TEvent), existing);
                }

                return (TEvent)existing;
            }
        }
    }
}
