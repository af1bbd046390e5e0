/*
 * Drives NewDetoursTester directly, with DoTest answering from a set of faulty ids. The tests
 * check the order of tests, how stamps are set and merged, that a Fault tester does nothing, and
 * that news of a fault and of a repair spreads over repeated rounds.
 */
using Syvidor.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Syvidor.NewDetours.Test.Tests
{
    public class NewDetoursTesterTests
    {
        [Fact]
        public void TestsFaceByFaceAndDetoursPastFaultyNodes()
        {
            var faulty = new HashSet<int> { 1, 4, 5 };
            var tester = NewTester(8, faulty);
            var tested = new List<string>();
            tester.TestingNode += (sender, e) => tested.Add(String.Format("{0}:{1}:{2}", e.Tested.Id, e.Face, e.Distance));

            tester.RunTest(tester.Nodes[0]);

            // Face 1 = {1} is all faulty; face 3 is tried by distance, then id, up to node 6.
            Assert.Equal(new[] { "1:1:1", "2:2:1", "4:3:1", "5:3:2", "6:3:2" }, tested);
            var stamps = tester.Nodes[0].TimeStamp;
            // Keys run from 1 to 7 because node 0 holds no stamp of itself. Nodes 1, 4 and 5 were
            // found faulty (1), nodes 2 and 6 fault-free (0), and nodes 3 and 7 were never tested
            // because 2 and 6 ended their faces.
            Assert.Equal(new[] { 1, 0, -1, 1, 1, 0, -1 }, stamps.Values);
        }

        [Fact]
        public void TakesOnlyNewerStampsOfTheFace()
        {
            var tester = NewTester(8, new HashSet<int>());
            var stamps = tester.Nodes[0].TimeStamp;
            stamps[5] = 1;
            stamps[6] = 3;
            // Node 4 is tested first in face 3 because it is at distance 1. Its 2 beats node 0's 1
            // for node 5 but not node 0's 3 for node 6, and its -1 does not beat -1 for node 7.
            tester.Nodes[4].TimeStamp[5] = 2;
            tester.Nodes[4].TimeStamp[6] = 2;
            var retrieved = new List<int>();
            tester.RetrievingRisInfo += (sender, e) =>
            {
                if (e.Face == 3)
                {
                    retrieved.AddRange(e.Nodes.Select(node => node.Id));
                }
            };

            tester.RunTest(tester.Nodes[0]);

            Assert.Equal(new[] { 5 }, retrieved);
            Assert.Equal(2, stamps[5]);
            Assert.Equal(3, stamps[6]);
            Assert.Equal(-1, stamps[7]);
        }

        [Fact]
        public void FaultyTesterRunsNoTest()
        {
            var tester = NewTester(4, new HashSet<int>());
            bool initiated = false;
            tester.TestInitiated += (sender, e) => initiated = true;
            tester.Nodes[0].State = NodeState.Fault;

            tester.RunTest(tester.Nodes[0]);

            Assert.False(initiated);
            Assert.All(tester.Nodes[0].TimeStamp.Values, stamp => Assert.Equal(-1, stamp));
        }

        [Fact]
        public void NewsOfFaultAndRepairReachEveryNodeWithinThreeRounds()
        {
            var faulty = new HashSet<int> { 5 };
            var tester = NewTester(8, faulty);
            var others = tester.Nodes.Values.Where(node => node.Id != 5).ToList();
            // Marking node 5 Fault stops it from testing; setting it back to Unknow later lets it
            // test again.
            tester.Nodes[5].State = NodeState.Fault;

            // Three is the face count for eight ids. After these rounds every other node holds 1,
            // the first odd stamp, for node 5; after the repair each holds 2, the next even stamp.
            RunRounds(tester, 3);

            Assert.All(others, node => Assert.Equal(1, node.TimeStamp[5]));

            faulty.Clear();
            tester.Nodes[5].State = NodeState.Unknow;
            RunRounds(tester, 3);

            Assert.All(others, node => Assert.Equal(2, node.TimeStamp[5]));
        }

        private static void RunRounds(NewDetoursTester tester, int rounds)
        {
            for (int round = 0; round < rounds; round++)
            {
                foreach (var node in tester.Nodes.Values)
                {
                    tester.RunTest(node);
                }
            }
        }

        private static NewDetoursTester NewTester(int nodes, HashSet<int> faulty)
        {
            var tester = new NewDetoursTester(nodes);
            // The handler reads faulty on every call, so clearing the set later makes every answer
            // fault-free. RunTest calls DoTest for each tested node, so a handler must be
            // attached.
            tester.DoTest += (sender, e) => !faulty.Contains(e.Tested.Id);
            return tester;
        }
    }
}
