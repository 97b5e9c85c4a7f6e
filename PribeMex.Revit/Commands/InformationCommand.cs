/*
 * Revit command that builds its info text from the assembly version and the sign-in state stored
 * by the last sign-in, each read at the moment the command runs.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PribeMex.Common.Helpers;

namespace PribeMex.Revit.Commands
{
    /// <summary>
    /// "Info": the add-in's version, and who is signed in to which region.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class InformationCommand : IExternalCommand
    {
        public Result Execute(
             ExternalCommandData commandData,
             ref string message,
             ElementSet elements)
        {
            // When nobody has signed in, the user and region lines can come out blank, because
            // concatenating a null string adds nothing.
            TaskDialog.Show("Info", "Version " + GetType().Assembly.GetName().Version + Environment.NewLine +
                "User: " + Credentials.CurrentUser + Environment.NewLine +
                "Region: " + ServerConnection.SelectedRegion);

            return Result.Succeeded;
        }
    }
}
