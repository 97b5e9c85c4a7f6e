/*
 * Revit command that loads the active document's project through a loader and stops early if
 * loading fails. Otherwise it shows a modal sync options dialog whose view model gets the load
 * result, the document, the current user and the dialog's close action. Any exception is caught
 * and shown to the user.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PribeMex.Common.Helpers;
using PribeMex.Revit.Project;
using PribeMex.Revit.UI.ViewModel;
using PribeMex.Revit.UI.Views;

namespace PribeMex.Revit.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SyncCommand : IExternalCommand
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

                var projectResult = loader.Init(false, true, false, false);

                // A failed load ends the command as cancelled, without showing the dialog.
                if (!projectResult.RunResult)
                {
                    return Result.Cancelled;
                }

                var syncOptionsView = new SyncOptionsView();
                var syncOptionsViewModel = new SyncOptionsViewModel(projectResult, revitDocument, Credentials.CurrentUser, syncOptionsView.Close);
                syncOptionsView.DataContext = syncOptionsViewModel;
                // Blocks until the dialog closes; the view model can close it through the Close
                // delegate it was given.
                syncOptionsView.ShowDialog();

            }
            catch (Exception e)
            {
                TaskDialog.Show("Error", "There was an error processing this file, please contact support" + Environment.NewLine + e.Message);
            }

            // Also reached after an error dialog, so Revit sees the command as succeeded either
            // way.
            return Result.Succeeded;
        }
    }
}
