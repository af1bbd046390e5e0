using Syvidor.Core;
using System.Collections.Generic;

namespace Syvidor.NewDetours
{
    public class NewDetoursNode
    {
        private int _id;
        private NodeState _state = NodeState.Unknow;
        private SortedDictionary<int, int> _time_stamp;

        public NewDetoursNode(int id, SortedDictionary<int, int> timeStamp)
        {
            _id = id;
            _time_stamp = timeStamp;
        }

        public int Id
        {
            get { return _id; }
        }

        public NodeState State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// This node's view of every other node, not of itself: -1 unknown, an even stamp
        /// fault-free, an odd stamp faulty.
        /// </summary>
        public SortedDictionary<int, int> TimeStamp
        {
            get { return _time_stamp; }
        }
    }
}
