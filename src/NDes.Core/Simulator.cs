/*
 * Runs a discrete-event simulation over named facilities and checks every state and event type
 * name against sets registered beforehand. Schedule keeps _events ordered by time, with ties kept
 * in scheduling order. Run takes the front event, moves Time to it and hands it to EventOcurred
 * handlers, which may schedule further events relative to that time or change facility states.
 * ChangeState reports each change through StateChanged, stamped with the current time. States and
 * event types must be added before facilities are added or events are scheduled.
 */
using System;
using System.Collections.Generic;

namespace NDes.Core
{
    /// <summary>
    /// A discrete-event simulator: events scheduled for facilities happen in time order, events at
    /// the same time in the order they were scheduled, until none is left or the next one comes
    /// after the end time.
    /// </summary>
    public class Simulator<T>
    {
        /// <summary>
        /// Events at exactly endAtTime still happen; only later ones are left unrun.
        /// </summary>
        public Simulator(string description, double endAtTime)
        {
            _description = description;
            _end_at_time = endAtTime;
        }

        public event EventHandler SimulationStarted;
        public event EventOcurredEventHandler<T> EventOcurred;
        public event StateChangedEventHandler<T> StateChanged;

        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// The current simulated time: 0 before the run, then the time of the last event taken.
        /// </summary>
        public double Time
        {
            get { return _time; }
        }

        /// <summary>
        /// UnionWith ignores names already present, so registering a name twice does no harm.
        /// </summary>
        public void AddState(params string[] states)
        {
            _states.UnionWith(states);
        }

        public void AddEventType(params string[] eventTypes)
        {
            _event_types.UnionWith(eventTypes);
        }

        public void AddFacility(string name, string initialState, T data)
        {
            CheckName(_states, "state", initialState);
            // Dictionary.Add throws ArgumentException for a facility name already in use.
            _facilities.Add(name, new Facility<T>(name, initialState, data));
        }

        /// <summary>
        /// Schedules an event at the current time plus delay.
        /// </summary>
        public void Schedule(string facility, string eventType, double delay)
        {
            CheckName(_event_types, "event type", eventType);
            // The event type is checked before the facility, so when both are unknown the event
            // type error is the one thrown.
            var ev = new Event<T>(eventType, _time + delay, GetFacility(facility));

            // After every pending event at the same time or earlier.
            _events.Insert(_events.FindLastIndex(item => item.Time <= ev.Time) + 1, ev);
        }

        public void Run()
        {
            if (SimulationStarted != null)
            {
                SimulationStarted(this, EventArgs.Empty);
            }

            // Events later than the end time stay in the list when the loop stops.
            while (_events.Count > 0 && _events[0].Time <= _end_at_time)
            {
                var ev = _events[0];
                _events.RemoveAt(0);
                // Time is set before handlers run, so any Schedule delay they pass counts from
                // this event.
                _time = ev.Time;

                if (EventOcurred != null)
                {
                    EventOcurred(this, new EventOcurredEventArgs<T>(ev));
                }
            }
        }

        public void ChangeState(string facility, string newState)
        {
            CheckName(_states, "state", newState);
            var item = GetFacility(facility);
            // The old state is read before the assignment so handlers get both states; a change to
            // the same state is still reported.
            string oldState = item.State;
            item.State = newState;

            if (StateChanged != null)
            {
                StateChanged(this, new StateChangedEventArgs<T>(item, oldState, newState, _time));
            }
        }

        public string GetFacilityState(string facility)
        {
            return GetFacility(facility).State;
        }

        #region Private methods

        private Facility<T> GetFacility(string name)
        {
            Facility<T> facility;

            if (!_facilities.TryGetValue(name, out facility))
            {
                throw new ArgumentException(String.Format("Unknown facility '{0}'.", name));
            }

            return facility;
        }

        private static void CheckName(HashSet<string> names, string kind, string name)
        {
            if (!names.Contains(name))
            {
                throw new ArgumentException(String.Format("Unknown {0} '{1}'.", kind, name));
            }
        }

        #endregion

        #region Atributes

        private string _description;
        private double _end_at_time;
        private double _time = 0;

        private HashSet<string> _states = new HashSet<string>();
        private HashSet<string> _event_types = new HashSet<string>();
        private Dictionary<string, Facility<T>> _facilities = new Dictionary<string, Facility<T>>();
        private List<Event<T>> _events = new List<Event<T>>();

        #endregion
    }
}
