/*
 * Creates the new-source-file window, owned by Revit's main window. A placeholder hint is kept in
 * step with the file name box.
 */
using Autodesk.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using PribeMex.Common.Helpers;

namespace PribeMex.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for CreateNewSourceFileView.xaml
    /// </summary>
    public partial class CreateNewSourceFileView : Window
    {
        public CreateNewSourceFileView()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = Autodesk.Windows.ComponentManager.ApplicationWindow;

            InitializeComponent();
        }

        /// <summary>
        /// Hides the hint while the box contains text and shows it when the box is empty. The null
        /// check guards calls that happen before the named controls exist.
        /// </summary>
        private void FileNameChanged(object sender, RoutedEventArgs args)
        {
            var textBox = this.FileNameBox;
            var textBlock = this.FileNameHint;

            if (textBox != null && textBox.Text.Length > 0)
            {
                textBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                textBlock.Visibility = Visibility.Visible;
            }
            
        }
    }
}
