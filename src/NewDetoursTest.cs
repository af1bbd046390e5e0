/*
 * Runs a discrete-event simulation of NewDetours nodes driven by a configuration file, and
 * measures how long it takes until information about a node is agreed on by the other nodes. Setup
 * reads simulation_data.txt, builds the tester and the simulator, registers one facility per node,
 * schedules the listed events and subscribes the handlers. Run then executes the simulator and
 * logs the closed latency intervals. During the run, TEST, FAULT and REPAIR events schedule their
 * follow-up events and move nodes between the faulty and fault-free sets that DoTest consults.
 * Each NodeTested notification merges the tester's timestamps into _time_stamp, and when all
 * non-faulty other nodes agree on a node's timestamp, a latency interval is opened or closed for
 * that node.
 */
using NDes.Core;
using Syvidor.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Syvidor.NewDetours;
using System.IO;
using System.Diagnostics;

namespace Syvidor.NewDetours.Test
{
    public class NewDetoursTest
    {
        /// <summary>
        /// Setup runs here, so construction throws FileNotFoundException when the file is missing,
        /// and an IOException wrapping the cause when the file cannot be read or parsed.
        /// </summary>
        public NewDetoursTest()
        {
            Setup();
        }

        public IEnumerable<NewDetoursNode> FaultyNodes
        {
            get { return _faulty_nodes; }
        }

        public IEnumerable<NewDetoursNode> FaultFreeNodes
        {
            get { return _fault_free_nodes; }
        }

        #region Private methods

        /// <summary>
        /// A second call goes through Reset, which rebuilds the tester, the simulator and the
        /// schedule from the file. Exceptions raised during the simulation are logged and
        /// swallowed, and _runned_once is still set.
        /// </summary>
        public void Run()
        {
            if (_is_running)
            {
                Trace.WriteLine("The test is running already.");
                return;
            }

            if (_runned_once)
            {
                Reset();
            }
                
            try
            {
                _simulator.Run();
                ComputeLatency();
                Trace.WriteLine(String.Format("Test count: {0}", _test_count));
            }
            catch (Exception e)
            {
                Trace.WriteLine("An error occured.");
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
            }

            _runned_once = true;
        }

        /// <summary>
        /// Each line that is not blank or '#' is either a keyword with a value or "facility event
        /// time". "nodes" must come before "endAtTime", which walks the tester's nodes, and
        /// "endAtTime" must come before any event line, since event lines use the simulator;
        /// otherwise the resulting exception surfaces as an IOException. For example, "1 TEST 40"
        /// schedules TEST on facility "1" at 40.
        /// </summary>
        private void Setup()
        {
            if (!File.Exists("simulation_data.txt"))
            {
                throw new FileNotFoundException("The file simulation_data.txt was not found.");
            }

            try
            {
                using (var sr = new StreamReader("simulation_data.txt"))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine().Trim();

                        //Comentario
                        if (line.Length == 0 || line[0] == '#')
                        {
                            continue;
                        }

                        // Fields are split on single spaces, so two spaces between fields give an
                        // empty field and the parse that follows fails.
                        string[] data = line.Split(' ');

                        switch (data[0])
                        {
                            case "nodes":
                                _nodes = int.Parse(line.Split(' ')[1]);
                                _new_detours_tester = new NewDetoursTester(_nodes);
                                continue;
                            case "endAtTime":
                                _end_at_time = int.Parse(line.Split(' ')[1]);

                                _simulator = new Simulator<NewDetoursNode>("NewDetours", _end_at_time);
                                // Every facility is added in the UNKNOW state; StateChanged later
                                // maps these strings onto NodeState.
                                _simulator.AddState("FAULTY", "FAULT_FREE", "UNKNOW");
                                _simulator.AddEventType("TEST", "REPAIR", "FAULT");

                                foreach (var node in _new_detours_tester.Nodes)
                                {
                                    _simulator.AddFacility(node.Key.ToString(), "UNKNOW", node.Value);
                                    // This is the node's own view of every other node's timestamp:
                                    // a copy of the tester's defaults with its own id removed.
                                    // CalculateLatency and VerifyTimeStamp index into it.
                                    SortedDictionary<int,int> neighbor = new SortedDictionary<int,int>(NewDetoursTester.DefaultTimeStamp);
                                    neighbor.Remove(node.Key);
                                    _time_stamp.Add(node.Key, neighbor);
                                }

                                continue;
                            case "randomEventTime":
                                _random_event_time = Boolean.Parse(data[1]);
                                continue;
                            case "randomEventType":
                                _random_event_type = Boolean.Parse(data[1]);
                                continue;
                            case "eventSeed":
                                _event_seed = Double.Parse(data[1]);
                                continue;
                            case "minEventTime":
                                _min_event_time = int.Parse(data[1]);
                                continue;
                            case "maxEventTime":
                                _max_event_time = int.Parse(data[1]);
                                continue;
                        }

                        // Any line that is not a keyword needs at least three fields, and fields
                        // after the third are ignored.
                        if (data.Length < 3)
                        {
                            throw new IOException("The simulation data is corrupted. The configuration is node event time e.g. - 1 TEST 40 - separed by single space.");
                        }

                        _simulator.Schedule(data[0], data[1], Double.Parse(data[2]));
                    }
                }

                _test_count = 0;

                // Subscriptions follow the reading loop because each Setup call creates a new
                // tester and simulator, and those objects must get the handlers again.
                _new_detours_tester.DoTest += new DoTestEventHandler(DoTest);
                _new_detours_tester.TestingNode += new EventHandler<TestNodeEventArgs>(TestingNode);
                _new_detours_tester.TestInitiated += new EventHandler(TestInitiated);
                _new_detours_tester.NodeFault += new EventHandler<TestNodeEventArgs>(NodeFault);
                _new_detours_tester.NodeTested += new EventHandler<TestNodeEventArgs>(NodeTested);
                _new_detours_tester.RetrievingRisInfo += new EventHandler<RetrievingRisInfoEventArgs>(RetrievingRisInfo);

                _simulator.SimulationStarted += new EventHandler(SimulationStarted);
                _simulator.EventOcurred += new EventOcurredEventHandler<NewDetoursNode>(EventOccurred);
                _simulator.StateChanged += new StateChangedEventHandler<NewDetoursNode>(StateChanged);
            }
            catch (Exception e)
            {
                throw new IOException("An error occurred when reading the file simulation_data.txt", e);
            }
        }

        /// <summary>
        /// Clears the collections that persist between runs, since Setup only adds to them, and
        /// then rebuilds everything from the file.
        /// </summary>
        private void Reset()
        {
            _time_stamp.Clear();
            _latencies.Clear();
            _faulty_nodes.Clear();
            _fault_free_nodes.Clear();
            Setup();
        }

        /// <summary>
        /// Drops intervals that are still open (EndTime -1) and logs the rest. The inner loop walks
        /// a copy because removing from the list it enumerates would throw.
        /// </summary>
        private void ComputeLatency()
        {
            foreach (List<Latency> list in _latencies.Values) 
            {
                foreach (Latency latency in new List<Latency>(list)) 
                {
                    if (latency.EndTime == -1)
                    {
                        list.Remove(latency);
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("Latency duration of event {0} in node {1}: start: {2} - end: {3} -> duration: {4}", latency.EventType, latency.NodeId, latency.StartTime, latency.EndTime, latency.Duration));
                    }
                }   
            }
        }

        private object PrintTimeStamp(Dictionary<int, int> dictionary)
        {
            var sb = new StringBuilder();

            foreach (var item in dictionary)
            {
                sb.Append(item.Key);
                sb.Append(",");
                sb.Append(item.Value);
                sb.Append("  ");
            }

            return sb.ToString();
        }

        #region Simulation events

        private void SimulationStarted(object sender, EventArgs e)
        {
            Console.ForegroundColor = ConsoleColor.DarkMagenta;
            Trace.WriteLine(String.Format("SIMULATION - Simulation '{0}' started!", _simulator.Description));
            Console.ResetColor();
        }

        /// <summary>
        /// TEST runs a test round from the node, may schedule a random follow-up, and then marks
        /// the node FAULT_FREE. FAULT marks it FAULTY and schedules REPAIR. REPAIR returns it to
        /// UNKNOW and schedules TEST. With randomEventType false, "1 FAULT 10" leads to a REPAIR
        /// and then a TEST, after which node 1 gets no further events.
        /// </summary>
        private void EventOccurred(object sender, EventOcurredEventArgs<NewDetoursNode> e)
        {
            Console.ForegroundColor = ConsoleColor.DarkMagenta;
            Trace.WriteLine(String.Format("SIMULATION - Event '{0}' ocurred at time {1} in facility '{2}'", e.Event.EventType, e.Event.Time, e.Event.Token.Name));

            switch (e.Event.EventType)
            {
                case "TEST":
                    _new_detours_tester.RunTest(e.Event.Token.Data);

                    if (_random_event_type)
                    {
                        // Next(0, 2) returns 0 or 1, so TEST and FAULT are equally likely.
                        if (_rnd.Next(0, 2) == 0)
                        {
                            Schedule(e.Event.Token.Name, "TEST");
                        }
                        else
                        {
                            Schedule(e.Event.Token.Name, "FAULT");
                        }
                    }

                    _simulator.ChangeState(e.Event.Token.Name, "FAULT_FREE");
                    
                    break;
                case "FAULT":
                    _simulator.ChangeState(e.Event.Token.Name, "FAULTY");
                    
                    _fault_free_nodes.Remove(e.Event.Token.Data);
                    _faulty_nodes.Add(e.Event.Token.Data);

                    Schedule(e.Event.Token.Name, "REPAIR");

                    break;
                case "REPAIR":
                    _simulator.ChangeState(e.Event.Token.Name, "UNKNOW");
                    _faulty_nodes.Remove(e.Event.Token.Data);
                    _fault_free_nodes.Add(e.Event.Token.Data);

                    Schedule(e.Event.Token.Name, "TEST");
                    break;

                default:
                    Trace.WriteLine(String.Format("SIMULATION - Facility '{0}' state is '{1}'", e.Event.Token.Name, e.Event.Token.State));
                    break;
            }

            Console.ResetColor();
        }

        /// <summary>
        /// With randomEventTime set, the time comes from Next(min, max), whose upper bound is
        /// exclusive, so the defaults 10 and 40 give 10 to 39; otherwise the fixed eventSeed value
        /// is used.
        /// </summary>
        private void Schedule(string facility, string eventType)
        {
            if (_random_event_time)
            {
                _simulator.Schedule(facility, eventType, _rnd.Next(_min_event_time, _max_event_time));            
            }
            else
            {
                _simulator.Schedule(facility, eventType, _event_seed);
            }
        }

        /// <summary>
        /// Copies the simulator's state string onto the node's NodeState; any other string leaves
        /// the node unchanged.
        /// </summary>
        private void StateChanged(object sender, StateChangedEventArgs<NewDetoursNode> e)
        {
            Console.ForegroundColor = ConsoleColor.DarkMagenta;
            Trace.WriteLine(String.Format("SIMULATION - Facility '{0}' state was changed from '{1}' to '{2}' at time {3}", e.Facility.Name, e.OldState, e.NewState, e.Time));

            switch (e.NewState)
            {
                case "UNKNOW":
                    e.Facility.Data.State = NodeState.Unknow;
                    break;
                case "FAULTY":
                    e.Facility.Data.State = NodeState.Fault;
                    break;
                case "FAULT_FREE":
                    e.Facility.Data.State = NodeState.FaultFree;
                    break;
            }

            Console.ResetColor();
        }

        #endregion

        #region NDT events

        /// <summary>
        /// Counts every test and decides its outcome: the test fails only when the tested node is
        /// in the faulty set. Nodes in neither set pass.
        /// </summary>
        private bool DoTest(object sender, TestNodeEventArgs e)
        {
            _test_count++;
            
            if (_faulty_nodes.Contains(e.Tested))
            {
                return false;
            }

            return true;
        }

        private void TestingNode(object sender, TestNodeEventArgs e)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Trace.WriteLine(String.Format("  Node {0} is testing node {1} in face {2} and distance {3}...", e.Tester.Id, e.Tested.Id, e.Face, e.Distance));
            Console.ResetColor();
        }

        private void TestInitiated(object sender, EventArgs e)
        {
            Console.ForegroundColor = ConsoleColor.Magenta;
            Trace.WriteLine("Test initiated!");
            Console.ResetColor();
        }

        private void RetrievingRisInfo(object sender, RetrievingRisInfoEventArgs e)
        {
            if (e.Nodes.Count > 0)
            {	
                Console.ForegroundColor = ConsoleColor.Blue;
                Trace.WriteLine("      New informations obtained about fowling nodes:");
                Console.ResetColor();
                foreach (NewDetoursNode node in e.Nodes)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Trace.WriteLine(String.Format("       ---> Node {0} from face {1} in distance {2}", node.Id, e.Face, e.Distance));
                    Console.ResetColor();
                }
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.DarkGreen;
                Trace.WriteLine("      No new informations was obtained.");
                Console.ResetColor();
            }
        }

        private void NodeFault(object sender, TestNodeEventArgs e)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Trace.WriteLine(String.Format("     Tested node {0} is faulty!", e.Tested.Id));
            Console.ResetColor();
        }

        private void NodeTested(object sender, TestNodeEventArgs e)
        {
            // Uses the tester's whole timestamp vector and the current simulator time as the
            // moment of any agreement found.
            CalculateLatency(e.Tester.Id, "FAULT_FREE", _simulator.Time, e.Tester.TimeStamp);
            Console.ForegroundColor = ConsoleColor.Green;
            Trace.WriteLine(String.Format("     Tested node {0} is faulty free!", e.Tested.Id));
            Console.ResetColor();
        }

        /// <summary>
        /// For each entry in the reported vector that differs from what is recorded for this
        /// tester, the record is updated, and if the other nodes now agree, a latency event is
        /// added. Every key must exist in the tester's entry, which lacks the tester's own id;
        /// otherwise the indexer throws KeyNotFoundException. Example: tester 2 records 0 for node
        /// 3 and reports 1; the entry becomes 1, and if every other non-faulty node also holds 1
        /// for node 3, node 3 gets a latency event at the current time.
        /// </summary>
        public void CalculateLatency(int tester, string eventType, double time, SortedDictionary<int, int> timeStamp)
        {
            var neighbor = _time_stamp[tester];

            foreach (var stamp in timeStamp)
            {
                if (neighbor[stamp.Key] != stamp.Value) 
                {
                    neighbor[stamp.Key] = stamp.Value;

                    if (VerifyTimeStamp(stamp.Key))
                    {
                        AddLatency(stamp.Key, eventType, time);
                    }
                }
            }
        }

        /// <summary>
        /// Compares each node's record of this node, skipping the node's own entry and facilities
        /// currently FAULTY. Returns true when all the compared values match, and also when no node
        /// qualifies for comparison.
        /// </summary>
        private bool VerifyTimeStamp(int node)
        {
            if (_time_stamp.Count == 0)
            {
                return false;
            }

            //Verifying that all non-faulty nodes have the same information about this node
            int value = -1;
            bool first = true;

            foreach (var item in _time_stamp)
            {
                if (item.Key != node)
                {
                    if (_simulator.GetFacilityState(item.Key.ToString()) != "FAULTY")
                    {
                        if (first)
                        {
                            value = item.Value[node];
                            first = false;
                        }
                        else
                        {
                            if (item.Value[node] != value)
                            {
                                return false;
                            }
                            else
                            {
                                value = item.Value[node];
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The first agreement for a node creates an already closed interval from 0 to that time.
        /// After that, agreements alternate between closing the open interval and opening a new
        /// one. For agreements at 40, 90 and 130 this gives [0, 40] and [90, 130].
        /// </summary>
        private void AddLatency(int node, string eventType, double time)
        {
            if (_latencies.ContainsKey(node))
            {
                var list = _latencies[node];
                var latency = list.Last();
                
                if (latency.EndTime == -1)
                {
                    latency.EndTime = time;
                }
                else
                {
                    list.Add(new Latency(node, eventType, time, -1));
                }
            }
            else
            {
                var list = new List<Latency>();
                list.Add(new Latency(node, eventType, 0, time));
                _latencies.Add(node, list);
            }
        }

        #endregion

        #endregion

        #region Atributes

        private NewDetoursTester _new_detours_tester;
        private Simulator<NewDetoursNode> _simulator;
        private int _test_count = 0;
        private int _nodes;
        private double _end_at_time;
        private bool _is_running = false;
        private bool _runned_once = false;
        
        private bool _random_event_time = false;
        private bool _random_event_type = false;
        
        /// <summary>
        /// Nodes enter these sets only through FAULT and REPAIR events, so at the start they are in
        /// neither set.
        /// </summary>
        private HashSet<NewDetoursNode> _faulty_nodes = new HashSet<NewDetoursNode>();
        private HashSet<NewDetoursNode> _fault_free_nodes = new HashSet<NewDetoursNode>();
        
        /// <summary>
        /// For each node id, its intervals in the order they were created; AddLatency reads only
        /// the last one.
        /// </summary>
        private SortedDictionary<int, List<Latency>> _latencies = new SortedDictionary<int, List<Latency>>();
        private Random _rnd = new Random();

        /// <summary>
        /// The fixed time used by Schedule when randomEventTime is false; the next two fields bound
        /// the random range otherwise.
        /// </summary>
        private double _event_seed = 40;
        private int _min_event_time = 10;
        private int _max_event_time = 40;

        /// <summary>
        /// Outer key is a node id; the inner map is that node's last recorded timestamp for every
        /// other node.
        /// </summary>
        private SortedDictionary<int, SortedDictionary<int, int>> _time_stamp = new SortedDictionary<int,SortedDictionary<int,int>>();

        #endregion
    }
}
