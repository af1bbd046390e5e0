/*
 * Carries one state change to StateChanged handlers: the facility, its state before and after, and
 * the simulated time of the change. Simulator.ChangeState builds it after the facility already
 * holds the new state.
 */
using System;

namespace NDes.Core
{
    public delegate void StateChangedEventHandler<T>(object sender, StateChangedEventArgs<T> e);

    public class StateChangedEventArgs<T> : EventArgs
    {
        private Facility<T> _facility;
        private string _old_state;
        private string _new_state;
        /// <summary>
        /// The simulator's Time when ChangeState ran, which is the time of the event being handled,
        /// or 0 before Run.
        /// </summary>
        private double _time;

        public StateChangedEventArgs(Facility<T> facility, string oldState, string newState, double time)
        {
            _facility = facility;
            _old_state = oldState;
            _new_state = newState;
            _time = time;
        }

        public Facility<T> Facility
        {
            get { return _facility; }
        }

        public string OldState
        {
            get { return _old_state; }
        }

        public string NewState
        {
            get { return _new_state; }
        }

        public double Time
        {
            get { return _time; }
        }
    }
}
