/*
 * Entry point: clears the old log, sends Trace output to both the log file and the console, then
 * builds the test, runs it once and reports the wall-clock time. The constructor reads the
 * configuration, so a missing or bad file throws before the banner and is not handled here.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Syvidor.NewDetours.Test
{
    class Program
    {
        static void Main(string[] args)
        {
            // Removing the previous log means the file holds only this run's trace.
            if (File.Exists("new_detours.log"))
            {
                File.Delete("new_detours.log");
            }
            
            Trace.Listeners.Add(new TextWriterTraceListener("new_detours.log"));
            Trace.Listeners.Add(new ConsoleTraceListener());
            // With AutoFlush set, each Trace call flushes the listeners, so the log is written as
            // the run goes.
            Trace.AutoFlush = true;

            // Sizing is skipped on consoles whose window can't be sized, and when output is redirected.
            try
            {
                Console.WindowWidth = (Console.LargestWindowWidth - 10);
                Console.WindowHeight = (Console.LargestWindowHeight - 10);
                Console.SetWindowPosition(0, 0);
            }
            catch (PlatformNotSupportedException)
            {
            }
            catch (IOException)
            {
            }

            var test = new NewDetoursTest();

            Console.WriteLine("New Detours Test initiated.");

            var sw = new Stopwatch();
            sw.Start();
            test.Run();
            sw.Stop();

            Console.WriteLine("New Detours Test done in {0} seconds.", sw.Elapsed.TotalSeconds);
            Console.WriteLine("See new_detours.log file.");

            // Waits for Enter so the console window stays open after the summary.
            Console.ReadLine();
        }
    }
}
