/*
 * Reports, once a tester has found a fault-free node in a face, which nodes' stamps it copied from
 * that node, together with the face and that node's distance from the tester. The list is empty
 * when nothing newer was known.
 */
using System;
using System.Collections.Generic;

namespace Syvidor.NewDetours
{
    public class RetrievingRisInfoEventArgs : EventArgs
    {
        private List<NewDetoursNode> _nodes;
        private int _face;
        private int _distance;

        public RetrievingRisInfoEventArgs(List<NewDetoursNode> nodes, int face, int distance)
        {
            _nodes = nodes;
            _face = face;
            _distance = distance;
        }

        /// <summary>
        /// The nodes whose stamps the tester took from the tested node.
        /// </summary>
        public List<NewDetoursNode> Nodes
        {
            get { return _nodes; }
        }

        public int Face
        {
            get { return _face; }
        }

        public int Distance
        {
            get { return _distance; }
        }
    }
}
