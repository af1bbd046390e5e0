/*
 * Describes one test within a round: the node running it, the node being tested, the face being
 * searched (1 up to the face count) and how many id bits the two differ in. The same instance goes
 * to TestingNode, DoTest and then NodeFault or NodeTested.
 */
using System;

namespace Syvidor.NewDetours
{
    public class TestNodeEventArgs : EventArgs
    {
        private NewDetoursNode _tester;
        private NewDetoursNode _tested;
        private int _face;
        private int _distance;

        public TestNodeEventArgs(NewDetoursNode tester, NewDetoursNode tested, int face, int distance)
        {
            _tester = tester;
            _tested = tested;
            _face = face;
            _distance = distance;
        }

        public NewDetoursNode Tester
        {
            get { return _tester; }
        }

        public NewDetoursNode Tested
        {
            get { return _tested; }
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
