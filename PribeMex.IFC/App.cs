/*
 * When started with a "--IfcTask=<guid>" argument, the app loads that scheduled task, runs IFC
 * processing on its one source file and saves a history entry marked success or failure. It then
 * ends the process. If the argument is absent, or the task is missing or not an IFC task,
 * construction returns and the window starts as usual.
 */
using Prisalix.UI.Managers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PribeMex.Common;
using PribeMex.Common.Extensions;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using PribeMex.IFC.Builders;

namespace PribeMex.IFC
{
	public partial class App : System.Windows.Application
	{
		public App()
		{
			// Set before the task check, which may end the process.
			ServerConnection.Location = GetType();
			CheckForIfcTask();
		}

		private static void CheckForIfcTask()
		{
			var args = Environment.GetCommandLineArgs();
			var taskArg = args.FirstOrDefault(x => x.Contains("--IfcTask="));

			// Return if this execution doesn't contain an IFCTask guid
			if (taskArg is null) return;

			// An unparsable value throws here, outside the try, so no history is recorded.
			var taskId = Guid.Parse(taskArg.Replace("--IfcTask=", string.Empty));

			var scheduler = new ScheduleManager();
			var task = scheduler.GetTask(taskId);

			if (task is not null && task.IsIfcTask)
			{
				var taskHistory = new ScheduledTaskHistoryModel
				{
					ScheduledDateTime = task.GetScheduledDateTime(),
					ExportStarted = DateTime.Now,
					TaskId = task.Id
				};

				var progress = new ProgressManager();

				try
				{
					var asyncHelper = new ItemAsyncHelper();
					var client = asyncHelper.GetItemAsync();

					// Single throws unless exactly one same-named file matches the task's
					// workspace; the catch records that as Failure.
					var sourceFileModel = client
						.GetSourceFilesByName(task.SourceFileName)
						.Single(x => Equals(x.DatabaseId, task.WorkspaceId));

					var ifcFile = new Models.InputFileModel
					{
						FileName = sourceFileModel.Name,
						Filepath = task.FilePath,
						IsChecked = true,
						SourceFileModel = sourceFileModel
					};

					progress.SetStatusText($"Processing file {sourceFileModel.Name}");

					var processor = new IfcProcessor();

					processor.ProcessFiles(progress, new List<Models.InputFileModel> { ifcFile }, client);

					taskHistory.Result = ScheduledTaskResult.Success;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
					taskHistory.ErrorMessage = ex.Message;
					taskHistory.Result = ScheduledTaskResult.Failure;
				}
				finally
				{
					progress.Close();

					// Update schedule history
					taskHistory.ExportFinished = DateTime.Now;

					task.IsNewSchedule = false;

					// A null or empty history gets a fresh list before the new entry is appended.
					if ((task.History?.Count ?? 0) == 0)
						task.History = new List<ScheduledTaskHistoryModel>();

					task.History.Add(taskHistory);

					// Saving in finally records the run whether processing succeeded or threw.
					scheduler.AddOrUpdateTask(task);
				}

				// Force exit
				Environment.Exit(0);
			}
		}
	}
}
