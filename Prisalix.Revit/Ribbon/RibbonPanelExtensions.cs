/*
 * Adds a push button to a Revit ribbon panel for a command type given as the generic argument.
 */
using Autodesk.Revit.UI;

namespace Prisalix.Revit.Ribbon
{
    public static class RibbonPanelExtensions 
    {
        public static PushButton AddButton<TCommand>(this RibbonPanel panel, string text, string toolTip = null, string contextualHelpUrl = null)
            where TCommand : IExternalCommand
        {
            var type = typeof(TCommand);
            // The command's full type name serves as both the button's internal name and the class
            // Revit runs, while the assembly path tells Revit where to load it from.
            var button = new PushButtonData(type.FullName, text, type.Assembly.Location, type.FullName);
            if (contextualHelpUrl != null)
                button.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, contextualHelpUrl));

            var pushButton = (PushButton) panel.AddItem(button);
            if (toolTip != null)
                pushButton.ToolTip = toolTip;

            // If the command also implements IExternalCommandAvailability, the same class is
            // registered as its availability check, so Revit enables the button only when that
            // class allows it.
            if (typeof(IExternalCommandAvailability).IsAssignableFrom(type))
                pushButton.AvailabilityClassName = type.FullName;

            return pushButton;
        }

    }

}
