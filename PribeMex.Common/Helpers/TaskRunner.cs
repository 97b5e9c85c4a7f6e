using System;
using System.Diagnostics;
using System.IO;
using PribeMex.Common.Models;

namespace PribeMex.Common.Helpers
{
    /// <summary>
    /// Runs a task in the program that does it: the IFC program, which ships beside this
    /// assembly, or Revit of the task's version from its install folder.
    /// </summary>
    public class TaskRunner
    {
        private const string IfcProgram = "PribeMex.IFC.exe";

        /// <summary>
        /// Starts the program and waits for it; throws when it cannot start or exits with a
        /// failure code.
        /// </summary>
        public void Run(ScheduledTaskModel task)
        {
            var start = task.IsIfcTask
                ? new ProcessStartInfo(BesideThisAssembly(IfcProgram), $"--IfcTask={task.Id}")
                : new ProcessStartInfo(RevitPath(task.RevitVersion), $"--DeepSpaceRevitTask={task.Id}");
            start.UseShellExecute = false;

            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception($"{Path.GetFileName(start.FileName)} exited with code {process.ExitCode}");
                }
            }
        }

        internal static string BesideThisAssembly(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(TaskRunner).Assembly.Location), fileName);
        }

        private static string RevitPath(string version)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "Autodesk", "Revit " + version, "Revit.exe");
        }
    }
}
