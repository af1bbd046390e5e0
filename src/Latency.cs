/*
 * Holds one measured interval for a node and an event type, with start and end times as doubles
 * and a duration derived from them; -1 marks a time that has not been set yet.
 */
namespace Syvidor.NewDetours.Test
{
    public class Latency
    {
        private string _eventType;
        private int _testedNode;
        private double _start_time = -1;
        private double _end_time = -1;

        public Latency(int testedNode, string eventType, double startTime, double endTime)
        {
            _end_time = endTime;
            _start_time = startTime;
            _eventType = eventType;
            _testedNode = testedNode;
        }

        public double StartTime 
        {
            get { return _start_time; }
            set { _start_time = value; }
        }

        public int NodeId 
        {
            get { return _testedNode; }
        }

        public double EndTime
        {
            get { return _end_time; }
            set { _end_time = value; }
        }

        public string EventType 
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        public double Duration 
        {
            // Computed on each read as end minus start, so while the end is still -1 the value is
            // negative: a start of 40 gives -41.
            get { return _end_time - _start_time; }
        }
    }
}
