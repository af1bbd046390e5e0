/*
 * Carries the event the simulator has just taken off its queue to EventOcurred handlers, along
 * with the delegate type those handlers match.
 */
using System;

namespace NDes.Core
{
    public delegate void EventOcurredEventHandler<T>(object sender, EventOcurredEventArgs<T> e);

    public class EventOcurredEventArgs<T> : EventArgs
    {
        private Event<T> _event;

        public EventOcurredEventArgs(Event<T> ev)
        {
            _event = ev;
        }

        public Event<T> Event
        {
            get { return _event; }
        }
    }
}
