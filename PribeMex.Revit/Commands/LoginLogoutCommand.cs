/*
 * Revit command that toggles the sign-in state: a stored token means sign out, and no stored token
 * means show the login window.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using PribeMex.Common.Helpers;

namespace PribeMex.Revit.Commands
{
    /// <summary>
    /// Signs out when signed in, else shows the login window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LoginLogoutCommand : IExternalCommand
    {
        public Result Execute(
             ExternalCommandData commandData,
             ref string message,
             ElementSet elements)
        {
            var loginHelper = new LoginHelper(ComponentManager.ApplicationWindow);

            if (loginHelper.IsLoggedIn())
            {
                loginHelper.ClearCredentials();
                TaskDialog.Show("Logout", "Signed out");
                return Result.Succeeded;
            }

            // This line is reached only when no token is stored, so Login shows the window even
            // though force is false; cancelling it gives Cancelled rather than an exception.
            return loginHelper.Login(false, false) ? Result.Succeeded : Result.Cancelled;
        }
    }
}
