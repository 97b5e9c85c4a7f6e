/*
 * Shows the analytics window, owned by Revit's main window, bound to an AnalyticsViewModel built
 * from the loaded project, and displays a logo.
 */
using System.Windows;
using PribeMex.Common.Models;
using PribeMex.Revit.UI.ViewModel;
using Autodesk.Windows;
using System.Windows.Interop;
using PribeMex.Common.Helpers;

namespace PribeMex.Revit.UI.Views
{
    /// <summary>
    /// Interaction logic for AnalyticsView.xaml
    /// </summary>
    public partial class AnalyticsView : Window
    {
        public AnalyticsView(ProjectLoadResult projectLoadResult)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // The owner is set before InitializeComponent, so the window stays above Revit and is
            // minimized along with it.
            helper.Owner = Autodesk.Windows.ComponentManager.ApplicationWindow;

            InitializeComponent();


            DataContext = new AnalyticsViewModel(projectLoadResult);
            this.LogoImage.Source = ImageHelper.PngImageSource(".Resources.DeepSpace Transparent Background.png");
        }
    }
}
