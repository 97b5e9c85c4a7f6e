/*
 * Revit command that hands a fixed web address to the shell, which opens it with the program set
 * to handle web links; the Revit document is neither read nor changed.
 */
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PribeMex.Revit.Commands
{
    /// <summary>
    /// "Manage": opens the web portal in the default browser.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AdminCommand : IExternalCommand
    {
        public Result Execute(
             ExternalCommandData commandData,
             ref string message,
             ElementSet elements)
        {
            Process.Start(new ProcessStartInfo("https://api.sync-portal.example/"));

            // Process.Start returns as soon as the address is handed over, so the command succeeds
            // without waiting for the browser.
            return Result.Succeeded;
        }
    }
}
