using System;

namespace Example
{
    /// <summary>
    /// Starts a run with the plugin loaded, then reads one command a line from standard input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Host.Start();
            Console.WriteLine("Run started. Commands: key, hold, release, click, rclick, shift-rclick, clickat, drag, type, frames, screen, hud, quit.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                foreach (string output in Host.Command(line))
                {
                    Console.WriteLine(output);
                }
            }
            Host.Stop();
        }
    }
}
