namespace NDes.Core
{
    public class Event<T>
    {
        private string _event_type;
        private double _time;
        private Facility<T> _token;

        public Event(string eventType, double time, Facility<T> token)
        {
            _event_type = eventType;
            _time = time;
            _token = token;
        }

        public string EventType
        {
            get { return _event_type; }
        }

        /// <summary>
        /// The absolute simulated time at which the event happens.
        /// </summary>
        public double Time
        {
            get { return _time; }
        }

        /// <summary>
        /// The facility the event happens in.
        /// </summary>
        public Facility<T> Token
        {
            get { return _token; }
        }
    }
}
