/*
 * Creates the autopilot window and makes Revit's main application window its owner, so the window
 * stays above Revit.
 */
using Autodesk.Windows;
using System.Windows;
using System.Windows.Interop;

namespace PribeMex.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for AutopilotView.xaml
    /// </summary>
    public partial class AutopilotView : Window
    {
        public AutopilotView()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = Autodesk.Windows.ComponentManager.ApplicationWindow;

            InitializeComponent();
           
        }
    }
}
