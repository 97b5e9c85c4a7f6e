/*
 * Creates the configurator start window, owned by Revit's main window; everything else comes from
 * its XAML.
 */
using System.Windows;
using System.Windows.Interop;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for ConfiguratorInitView.xaml
    /// </summary>
    public partial class ConfiguratorInitView : Window
    {
        public ConfiguratorInitView()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = Autodesk.Windows.ComponentManager.ApplicationWindow;

            InitializeComponent();
            
        }
    }
}
