/*
 * Declares a command contract whose Execute signature matches Revit's external commands.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Prisalix.Revit.Commands
{
    public interface IExternalCommandImpl
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
