// Stand-in for Prism's Prism.Events.PubSubEvent (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public class PubSubEvent : EventBase
    {
        private readonly List<Action> _subscribers = new List<Action>();

        public void Subscribe(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            lock (_subscribers)
                _subscribers.Add(action);
        }

        // Calls the subscribers on the publishing thread, in subscription order.
        public void Publish()
        {
            Action[] subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToArray();

            foreach (Action subscriber in subscribers)
                subscriber();
        }
    }
}
