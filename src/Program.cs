using System;
using System.Diagnostics;
using System.IO;

namespace Syvidor.NewDetours.Test
{
    class Program
    {
        static void Main(string[] args)
        {
            // The log is removed at start so each run writes a fresh file.
            if (File.Exists("new_detours.log"))
            {
                File.Delete("new_detours.log");
            }
            
            // Sizing the window from the largest size can throw on consoles without a resizable
            // window.
            Console.WindowWidth = (Console.LargestWindowWidth - 10);
            Console.WindowHeight = (Console.LargestWindowHeight - 10);
            Console.SetWindowPosition(0, 0);

            var test = new NewDetoursTest();

            Console.WriteLine("New Detours Test initiated.");

            var sw = new Stopwatch();
            sw.Start();
            // Timing covers the run only; reading the setup happens in the constructor, before the
            // stopwatch starts.
            test.Run();
            sw.Stop();

            Console.WriteLine("New Detours Test done in {0} seconds.", sw.Elapsed.TotalSeconds);
            Console.WriteLine("See new_detours.log file.");

            Console.ReadLine();
        }
    }
}
