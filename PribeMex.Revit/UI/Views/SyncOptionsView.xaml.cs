/*
 * Creates the sync options window, owned by Revit's main window, and loads its large configure
 * image from embedded resources.
 */
using Autodesk.Windows;
using System.Windows;
using System.Windows.Interop;
using PribeMex.Common.Helpers;

namespace PribeMex.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for SyncOptionsView.xaml
    /// </summary>
    public partial class SyncOptionsView : Window
    {
        public SyncOptionsView()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = Autodesk.Windows.ComponentManager.ApplicationWindow;

            InitializeComponent();

            // Set after InitializeComponent, because ConfigureImage exists only once the XAML has
            // been loaded.
            ConfigureImage.Source = ImageHelper.PngImageSource(".Resources.Configure_512px.png");
        }
    }
}
