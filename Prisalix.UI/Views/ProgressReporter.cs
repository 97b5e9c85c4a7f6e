/*
 * A WPF progress window whose update methods queue their changes onto the window's own dispatcher
 * at Background priority, so callers on other threads return at once and the changes apply in the
 * order they were queued.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Prisalix.UI.Views
{
	/// <summary>
	/// Interaction logic for ProgressReporter.xaml
	/// </summary>
	public partial class ProgressReporter : Window
	{
		public ProgressReporter(bool centerAndFocus, IntPtr parentWindowIntPtr, string iconPath)
		{
			if (centerAndFocus)
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			if (iconPath != null) this.Icon = new BitmapImage(new Uri(iconPath));
				
			// A zero handle leaves the window unowned; otherwise that native window becomes its
			// owner.
			if (!parentWindowIntPtr.Equals(IntPtr.Zero))
			{
				var windowInteropHelper = new WindowInteropHelper(this) {Owner = parentWindowIntPtr};
			}
			
			InitializeComponent();
		}

		public void Init(double min, double max)
		{
			this.Dispatcher.BeginInvoke((Action<double, double>)
				((minimum, maximum) =>
				{
					// Update the UI
					this.pbStatus.Minimum = minimum;
					this.pbStatus.Maximum = maximum;
					// Starting again at the minimum makes every Init call reset the bar, so
					// Init(0, 50) after earlier progress shows 0 of 50.
					this.pbStatus.Value = minimum;
				}), DispatcherPriority.Background, min, max);
		}

		public void Update(double currentValue)
		{
			this.Dispatcher.BeginInvoke((Action<double>)
			((t) =>
			{
				// Update the UI
				this.pbStatus.Value = t;
			}), DispatcherPriority.Background, currentValue);
		}

		public void SetIndeterminate(bool state)
		{
			this.Dispatcher.BeginInvoke((Action)
			(() =>
			{
				// Update the UI
				this.pbStatus.IsIndeterminate = state;
			}), DispatcherPriority.Background);
		}

		public void SetStatusText(string msg)
		{
			this.Dispatcher.BeginInvoke((Action)
			(() =>
			{
				// Update the UI
				this.Title = msg;
			}), DispatcherPriority.Background);
		}

		public void Increment(int count)
		{
			// Increments build on the value current when each one runs on the UI thread, so queued
			// increments of 2 and 3 from a value of 10 give 15.
			this.Dispatcher.BeginInvoke((Action<double>)
			(inc =>
			{
				// Update the UI
				this.pbStatus.Value += inc;
			}), DispatcherPriority.Background, count);
		}
	}
}
