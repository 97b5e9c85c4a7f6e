// Stand-in for Ookii.Dialogs.Wpf (not served): its task dialog, showing its content in a message box.
using System.Collections.Generic;
using System.Windows;

namespace Ookii.Dialogs.Wpf
{
    public enum ButtonType
    {
        Ok
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(ButtonType type)
        {
        }
    }

    public class TaskDialog
    {
        public string WindowTitle { get; set; }
        public string Content { get; set; }
        public List<TaskDialogButton> Buttons { get; } = new List<TaskDialogButton>();

        /// <summary>
        /// Shows the content over the owner window; Ok is the only button type there is.
        /// </summary>
        public void ShowDialog(Window owner)
        {
            MessageBox.Show(owner, Content, WindowTitle, MessageBoxButton.OK);
        }
    }
}
