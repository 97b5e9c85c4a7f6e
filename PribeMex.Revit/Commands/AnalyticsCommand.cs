using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PribeMex.Revit.Project;
using PribeMex.Revit.UI.Views;

namespace PribeMex.Revit.Commands
{
    /// <summary>
    /// Shows the project's files with their registration state, and the dashboard and template
    /// links.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AnalyticsCommand : IExternalCommand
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

                // The project record for the dashboard link, and the links for the files' state.
                var projectResult = loader.Init(true, true, false, false);

                if (!projectResult.RunResult)
                {
                    return Result.Cancelled;
                }

                new AnalyticsView(projectResult).ShowDialog();
            }
            catch (Exception e)
            {
                TaskDialog.Show("Error", "There was an error processing this file, please contact support" + Environment.NewLine + e.Message);
            }

            return Result.Succeeded;
        }
    }
}
