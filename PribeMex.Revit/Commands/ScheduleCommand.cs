/*
 * Revit command that loads the project record, picks this model's source file from the project's
 * files, describes the model for a task by its cloud GUIDs or its local path, and opens the
 * scheduler with the Revit main window as its owner. Errors are shown in a dialog, and the command
 * still returns Succeeded.
 */
using System;
using System.Linq;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using PribeMex.Common.Models;
using PribeMex.Common.UI.View;
using PribeMex.Common.UI.ViewModel;
using PribeMex.Revit.Project;

namespace PribeMex.Revit.Commands
{
    /// <summary>
    /// Opens the scheduler for this model's source file, creating its task when it has none.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ScheduleCommand : IExternalCommand
    {
        public Result Execute(
             ExternalCommandData commandData,
             ref string message,
             ElementSet elements)
        {
            try
            {
                var revitDocument = commandData.Application.ActiveUIDocument.Document;

                var loader = new ProjectLoader(revitDocument, commandData.Application.Application.Documents);

                // The project record gives the task its project name; links are not scheduled on
                // their own.
                var projectResult = loader.Init(true, false, false, false);

                if (!projectResult.RunResult)
                {
                    return Result.Cancelled;
                }

                // FirstOrDefault leaves sourceFile null when no listed file has the stored
                // SourceFileId, and the scheduler's view model then receives null.
                var sourceFile = projectResult.SourceFiles.FirstOrDefault(x => x.Id == projectResult.ProjectFileModel.SourceFileId);

                var scheduleModel = new RevitScheduleModel
                {
                    RevitVersionNumber = commandData.Application.Application.VersionNumber,
                    ProjectName = projectResult.ProjectModel.Name,
                    IsCloudModel = revitDocument.IsModelInCloud
                };

                // A cloud model is identified by its project and model GUIDs, and its local path
                // is left unset; a local model is identified by its path alone, and its GUIDs stay
                // null.
                if (revitDocument.IsModelInCloud)
                {
                    var cloudPath = revitDocument.GetCloudModelPath();
                    scheduleModel.ProjectGuid = cloudPath.GetProjectGUID();
                    scheduleModel.ModelGuid = cloudPath.GetModelGUID();
                }
                else
                {
                    scheduleModel.ModelLocalPathName = revitDocument.PathName;
                }

                var schedulerWindow = new SchedulerWindow();
                // A WPF window's Owner property accepts only another WPF window, so the Revit main
                // window's native handle is set as owner through the interop helper; this keeps
                // the scheduler in front of Revit.
                new WindowInteropHelper(schedulerWindow).Owner = ComponentManager.ApplicationWindow;
                schedulerWindow.DataContext = new SchedulerViewModel(false, sourceFile, scheduleModel);
                schedulerWindow.ShowDialog();
            }
            catch (Exception e)
            {
                TaskDialog.Show("Error", "There was an error processing this file, please contact support" + Environment.NewLine + e.Message);
            }

            return Result.Succeeded;
        }
    }
}
