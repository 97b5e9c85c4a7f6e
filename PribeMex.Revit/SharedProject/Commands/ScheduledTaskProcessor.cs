using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Prisalix.UI.Managers;
using PribeMex.Common.Extensions;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.Project;

namespace PribeMex.Revit.SharedProject.Commands
{
    /// <summary>
    /// Syncs a scheduled task's model in a Revit started for that task, where nobody answers a
    /// window, and records the run in the task's history.
    /// </summary>
    public class ScheduledTaskProcessor
    {
        private readonly Document _document;
        private readonly UIApplication _uiApplication;
        private readonly IProgressManager _progressManager;

        /// <summary>
        /// Without a progress manager the run shows the progress window.
        /// </summary>
        public ScheduledTaskProcessor(Document document, UIApplication uiApplication, IProgressManager progressManager = null)
        {
            _document = document;
            _uiApplication = uiApplication;
            _progressManager = progressManager;
        }

        /// <summary>
        /// Every registered file of the model is synced, spatial checks included; a failure is
        /// recorded with its message instead of being thrown.
        /// </summary>
        public void Run(ScheduledTaskModel task, bool processAnnotationElements, bool processChangedOnly)
        {
            var scheduler = new ScheduleManager();
            var taskHistory = new ScheduledTaskHistoryModel
            {
                ScheduledDateTime = task.GetScheduledDateTime(),
                ExportStarted = DateTime.Now,
                TaskId = task.Id
            };

            var progress = _progressManager ?? NewProgressWindow();

            try
            {
                var loader = new ProjectLoader(_document, _uiApplication.Application.Documents);
                var projectResult = loader.Init(false, true, true, true);

                var linkedDocuments = LinksHelper.GetEnabledLinkedDocuments(projectResult.LinkedDocuments.Cast<Document>().ToList(), projectResult.SourceFiles);

                progress.SetStatusText($"Processing file {task.SourceFileName}");

                var syncProcess = new SyncProcess(progress, _document, linkedDocuments, projectResult.ItemsAsync, projectResult.SourceFiles,
                    processAnnotationElements, processChangedOnly);
                syncProcess.ProcessDocument(Credentials.CurrentUser, true);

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

                taskHistory.ExportFinished = DateTime.Now;

                task.IsNewSchedule = false;

                if ((task.History?.Count ?? 0) == 0)
                    task.History = new List<ScheduledTaskHistoryModel>();

                task.History.Add(taskHistory);

                scheduler.AddOrUpdateTask(task);
            }
        }

        /// <summary>
        /// A method of its own, so that Run compiles where WPF cannot load (the tests, which hand in
        /// their own progress manager).
        /// </summary>
        private static IProgressManager NewProgressWindow()
        {
            return new ProgressManager();
        }
    }
}
