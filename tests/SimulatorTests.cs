/*
 * Checks time ordering, the end-time cutoff and name checks on a simulator with one state, one
 * event type and five facilities.
 */
using NDes.Core;
using System;
using System.Collections.Generic;
using Xunit;

namespace Syvidor.NewDetours.Test.Tests
{
    public class SimulatorTests
    {
        [Fact]
        public void EventsHappenInTimeOrderUntilTheEndTime()
        {
            var simulator = NewSimulator(20);
            var happened = new List<string>();

            simulator.EventOcurred += (sender, e) =>
            {
                happened.Add(String.Format("{0}@{1}", e.Event.Token.Name, e.Event.Time));

                if (e.Event.Token.Name == "b")
                {
                    // A delay counts from the current time.
                    simulator.Schedule("d", "TEST", 5);
                    simulator.Schedule("e", "TEST", 11);
                }
            };

            simulator.Schedule("a", "TEST", 20);
            simulator.Schedule("b", "TEST", 10);
            simulator.Schedule("c", "TEST", 10);
            simulator.Run();

            // b and c share time 10 and run in scheduling order. d lands at 15, and e lands at 21,
            // after the end, so it never runs. a, at exactly 20, still runs, which leaves Time at
            // 20.
            Assert.Equal(new[] { "b@10", "c@10", "d@15", "a@20" }, happened);
            Assert.Equal(20, simulator.Time);
        }

        [Fact]
        public void UnknownNamesAreRefused()
        {
            var simulator = NewSimulator(20);

            // An unregistered event type, an unknown facility with a valid event type, and an
            // unregistered state each throw.
            Assert.Throws<ArgumentException>(() => simulator.Schedule("a", "TSET", 1));
            Assert.Throws<ArgumentException>(() => simulator.Schedule("z", "TEST", 1));
            Assert.Throws<ArgumentException>(() => simulator.ChangeState("a", "BROKEN"));
        }

        private static Simulator<int> NewSimulator(double endAtTime)
        {
            var simulator = new Simulator<int>("test", endAtTime);
            simulator.AddState("UNKNOW");
            simulator.AddEventType("TEST");

            foreach (string name in new[] { "a", "b", "c", "d", "e" })
            {
                simulator.AddFacility(name, "UNKNOW", 0);
            }

            return simulator;
        }
    }
}
