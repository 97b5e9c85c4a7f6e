/*
 * Creates the configurator window with Revit's main application window as owner, before its XAML
 * content is loaded.
 */
using Autodesk.Windows;
using System.Windows;
using System.Windows.Interop;

namespace PribeMex.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for ConfiguratorView.xaml
    /// </summary>
    public partial class ConfiguratorView : Window
    {
        public ConfiguratorView()
        {
            var behavior = new Microsoft.Xaml.Behaviors.Core.ConditionBehavior();

            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = Autodesk.Windows.ComponentManager.ApplicationWindow;

            InitializeComponent();
        }
    }
}
