/*
 * Revit command that signs in if needed, builds a REST client for the selected region from the
 * stored token, fetches the project file record of the active model and its links, and opens the
 * picker preset from that record. Sign-in must come first, because the client is built from the
 * token that Login stores. Any failure along the way is shown in an error dialog, and the command
 * still returns Succeeded.
 */
using System;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using PribeMex.Common.Helpers;
using PribeMex.Common.RestClient;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.Project;
using PribeMex.Revit.UI.ViewModel;
using PribeMex.Revit.UI.Views;

namespace PribeMex.Revit.Commands
{
    /// <summary>
    /// Opens the workspace and project picker, preset with what the model already stores, if
    /// anything.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ConfigureCommand : IExternalCommand
    {
        public Result Execute(
             ExternalCommandData commandData,
             ref string message,
             ElementSet elements)
        {
            try
            {
                var revitDocument = commandData.Application.ActiveUIDocument.Document;

                // With required and force both false, a stored sign-in is reused, and closing the
                // login window returns false instead of throwing, so the command ends as
                // Cancelled.
                if (!new LoginHelper(ComponentManager.ApplicationWindow).Login(false, false))
                {
                    return Result.Cancelled;
                }

                var itemsAsync = new ItemsAsync(ServerConnection.GetSelectedRegionBaseAddress(), AuthenticationConnector.GetStoredToken());
                var linkedDocuments = LinksHelper.GetLinkedDocuments(commandData.Application.Application.Documents, revitDocument);
                var projectFile = new ProjectFileManager(revitDocument, linkedDocuments, itemsAsync).Get();

                var configuratorInitView = new ConfiguratorInitView();
                // The ids are read with null propagation, so a model with no project file record
                // opens the picker with nothing preset instead of failing.
                configuratorInitView.DataContext = new ConfiguratorInitViewModel(itemsAsync, linkedDocuments, Path.GetFileName(revitDocument.PathName),
                    projectFile?.DatabaseId, projectFile?.ProjectId, projectFile?.SourceFileId, revitDocument);
                configuratorInitView.ShowDialog();
            }
            catch (Exception e)
            {
                TaskDialog.Show("Error", "There was an error processing this file, please contact support" + Environment.NewLine + e.Message);
            }

            return Result.Succeeded;
        }
    }
}
