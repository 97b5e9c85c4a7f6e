/*
 * Starts the standalone scheduler by opening a scheduler window bound to a new view model when the
 * application is constructed.
 */
using System.Windows;
using PribeMex.Common.UI.View;
using PribeMex.Common.UI.ViewModel;

namespace PribeMex.StandaloneScheduler
{
    public partial class App : Application
    {
        public App()
        {
            var viewModel = new SchedulerViewModel(true, null, null);
            var schedulerView = new SchedulerWindow();
            schedulerView.DataContext = viewModel;
            schedulerView.Show();
        }
    }
}
