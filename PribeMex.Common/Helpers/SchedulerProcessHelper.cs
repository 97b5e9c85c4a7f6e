using System.Diagnostics;

namespace PribeMex.Common.Helpers
{
    /// <summary>
    /// The background runner (PribeMex.Cli), which ships beside this assembly and runs the tasks
    /// that are due.
    /// </summary>
    public static class SchedulerProcessHelper
    {
        private const string ProcessName = "PribeMex.Cli";

        public static void StartProcessIfNeeded()
        {
            if (Process.GetProcessesByName(ProcessName).Length == 0)
            {
                Process.Start(new ProcessStartInfo(TaskRunner.BesideThisAssembly(ProcessName + ".exe")) { UseShellExecute = false, CreateNoWindow = true });
            }
        }

        public static void KillProcess()
        {
            foreach (var process in Process.GetProcessesByName(ProcessName))
            {
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
