/*
 * Revit command that shows the Autopilot window modally and returns Succeeded once it closes,
 * whatever was done in it; it needs no sign-in and no open document.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PribeMex.Revit.UI.Views;

namespace PribeMex.Revit.Commands
{
    /// <summary>
    /// Opens the Autopilot window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AutomationsCommand : IExternalCommand
    {
        public Result Execute(
             ExternalCommandData commandData,
             ref string message,
             ElementSet elements)
        {
            new AutopilotView().ShowDialog();

            return Result.Succeeded;
        }
    }
}
