using Syvidor.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Syvidor.NewDetours
{
    /// <summary>
    /// Answers true when the tested node is fault-free.
    /// </summary>
    public delegate bool DoTestEventHandler(object sender, TestNodeEventArgs e);

    public class NewDetoursTester
    {
        public NewDetoursTester(int nodes)
        {
            _default_time_stamp = new SortedDictionary<int, int>();

            for (int id = 0; id < nodes; id++)
            {
                _default_time_stamp.Add(id, -1);
            }

            foreach (int id in _default_time_stamp.Keys)
            {
                var timeStamp = new SortedDictionary<int, int>(_default_time_stamp);
                timeStamp.Remove(id);
                _nodes.Add(id, new NewDetoursNode(id, timeStamp));
            }

            while ((1 << _faces) < nodes)
            {
                _faces++;
            }
        }

        public event EventHandler TestInitiated;
        public event EventHandler<TestNodeEventArgs> TestingNode;
        public event EventHandler<TestNodeEventArgs> NodeFault;
        public event EventHandler<TestNodeEventArgs> NodeTested;
        public event EventHandler<RetrievingRisInfoEventArgs> RetrievingRisInfo;
        public event DoTestEventHandler DoTest;

        /// <summary>
        /// Every id of the last tester made, mapped to -1.
        /// </summary>
        public static SortedDictionary<int, int> DefaultTimeStamp
        {
            get { return _default_time_stamp; }
        }

        public SortedDictionary<int, NewDetoursNode> Nodes
        {
            get { return _nodes; }
        }

        /// <summary>
        /// One testing round: in each face the tester tests its nodes by distance, then id, until
        /// one is fault-free, and takes from that node what it knows newer about the face.
        /// </summary>
        public void RunTest(NewDetoursNode tester)
        {
            if (tester.State == NodeState.Fault)
            {
                return;
            }

            if (TestInitiated != null)
            {
                TestInitiated(this, EventArgs.Empty);
            }

            var stamps = tester.TimeStamp;

            for (int face = 1; face <= _faces; face++)
            {
                List<int> members = Face(tester.Id, face);

                foreach (int id in members)
                {
                    var tested = _nodes[id];
                    var args = new TestNodeEventArgs(tester, tested, face, Distance(tester.Id, id));

                    if (TestingNode != null)
                    {
                        TestingNode(this, args);
                    }

                    if (!DoTest(this, args))
                    {
                        // -1 becomes 1, an even stamp the next odd one.
                        if (stamps[id] == -1)
                        {
                            stamps[id] = 1;
                        }
                        else if (stamps[id] % 2 == 0)
                        {
                            stamps[id]++;
                        }

                        if (NodeFault != null)
                        {
                            NodeFault(this, args);
                        }

                        continue;
                    }

                    // -1 becomes 0, an odd stamp the next even one.
                    if (stamps[id] % 2 != 0)
                    {
                        stamps[id]++;
                    }

                    if (NodeTested != null)
                    {
                        NodeTested(this, args);
                    }

                    var updated = new List<NewDetoursNode>();

                    foreach (int other in members)
                    {
                        if (other != id && tested.TimeStamp[other] > stamps[other])
                        {
                            stamps[other] = tested.TimeStamp[other];
                            updated.Add(_nodes[other]);
                        }
                    }

                    if (RetrievingRisInfo != null)
                    {
                        RetrievingRisInfo(this, new RetrievingRisInfoEventArgs(updated, face, args.Distance));
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// The nodes whose highest bit differing from node is bit face - 1, by distance, then id.
        /// </summary>
        private List<int> Face(int node, int face)
        {
            int size = 1 << (face - 1);
            int first = (node ^ size) & ~(size - 1);

            return Enumerable.Range(first, size)
                .Where(id => id < _nodes.Count)
                .OrderBy(id => Distance(node, id))
                .ThenBy(id => id)
                .ToList();
        }

        /// <summary>
        /// The number of bits in which the two ids differ.
        /// </summary>
        private static int Distance(int node, int other)
        {
            return BitOperations.PopCount((uint)(node ^ other));
        }

        #region Atributes

        private static SortedDictionary<int, int> _default_time_stamp = new SortedDictionary<int, int>();
        private SortedDictionary<int, NewDetoursNode> _nodes = new SortedDictionary<int, NewDetoursNode>();
        private int _faces = 0;

        #endregion
    }
}
