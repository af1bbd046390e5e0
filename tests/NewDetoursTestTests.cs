/*
 * Runs the whole program end to end. RunIn writes its input as simulation_data.txt into a fresh
 * temporary directory, makes that the current directory, captures Trace output in a string and
 * puts everything back afterwards. One test checks the logged latencies and the final test count;
 * the other checks that a misspelt event type aborts the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The tester's default time stamps and the Trace listeners are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syvidor.NewDetours.Test.Tests
{
    public class NewDetoursTestTests
    {
        [Fact]
        public void RunLogsLatenciesAndTestCount()
        {
            string log = RunIn("nodes 4\nendAtTime 50\n" +
                "0 TEST 10\n1 TEST 10\n2 TEST 10\n3 TEST 10\n" +
                "0 TEST 20\n1 TEST 20\n2 TEST 20\n3 TEST 20\n" +
                "0 TEST 30\n1 TEST 30\n2 TEST 30\n3 TEST 30\n" +
                "0 TEST 60\n");

            Assert.DoesNotContain("An error occured.", log);
            Assert.Contains("Latency duration of event FAULT_FREE in node 0: start: 0 - end: 20 -> duration: 20", log);
            Assert.Contains("Latency duration of event FAULT_FREE in node 1: start: 0 - end: 20 -> duration: 20", log);
            Assert.Contains("Latency duration of event FAULT_FREE in node 2: start: 0 - end: 30 -> duration: 30", log);
            Assert.Contains("Latency duration of event FAULT_FREE in node 3: start: 0 - end: 30 -> duration: 30", log);
            // Three rounds of four nodes testing one node in each of two faces; the test at 60 comes
            // after the end time.
            Assert.Contains("Test count: 24", log);
        }

        [Fact]
        public void MisspeltEventTypeEndsSetup()
        {
            // TSET is not a registered event type, so the run is expected to fail with an
            // IOException whose inner exception is an ArgumentException.
            var e = Assert.Throws<IOException>(() => RunIn("nodes 2\nendAtTime 50\n0 TSET 10\n"));

            Assert.IsType<ArgumentException>(e.InnerException);
        }

        private static string RunIn(string data)
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "simulation_data.txt"), data);

            string current = Environment.CurrentDirectory;
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            // Adding the listener to the process-wide Trace listeners sends every Trace write made
            // during the run into writer.
            Trace.Listeners.Add(listener);

            try
            {
                Environment.CurrentDirectory = directory;
                new NewDetoursTest().Run();
                return writer.ToString();
            }
            finally
            {
                // The finally block restores state even when Run throws. Removing the listener
                // keeps later tests' output out of this writer, and the directory is deleted only
                // after the process has moved back out of it.
                Trace.Listeners.Remove(listener);
                Environment.CurrentDirectory = current;
                Directory.Delete(directory, true);
            }
        }
    }
}
