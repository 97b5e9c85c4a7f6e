/*
 * Entry point that runs the processing loop and exits with code -1 if errors were collected.
 */
using System;
using System.Linq;

namespace PribeMex.Cli
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var processingManager = new ProcessingManager();
            processingManager.Run();
            if (processingManager.Errors.Any())
                Environment.Exit(-1);
        }
    }
}
