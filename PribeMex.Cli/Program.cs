using System;
using System.Linq;

namespace PribeMex.Cli
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var p = new ProcessingManager();
            p.Run();
            // Any recorded failure makes the process exit with code -1.
            if (p.Errors.Any())
                Environment.Exit(-1);
        }
    }
}
