using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Prisalix.UI.Views;

namespace Prisalix.UI.Managers
{
	/// <summary>
	/// Class to show progress
	/// </summary>
	// ReSharper disable once ClassNeverInstantiated.Global
	public class ProgressManager : IProgressManager
	{
		/// <summary>
		/// State is static, so a second ProgressManager replaces the window, thread and options of
		/// the first.
		/// </summary>
		static EventWaitHandle _progressWindowWaitHandle;
		static ProgressReporter _progWindow;
		static Thread _progWindowThread;
		static bool _centerAndFocus;
		static IntPtr _parentWindowIntPtr;
		readonly string _iconSource;
		public bool _ignoreClosingWindow;
		public event EventHandler ProgressManagerClose;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProgressManager"/> class.
		/// </summary>
		/// <param name="centerAndFocus">if set to <c>true</c> [center and focus].</param>
		/// <param name="parentWindowIntPtr">The parent window int PTR.</param>
		/// <param name="iconSource">The icon source.</param>
		public ProgressManager(bool centerAndFocus = false, IntPtr parentWindowIntPtr = default, string iconSource = null)
		{
			// Must be set before InitProgressWindow, which reads these statics on the new thread.
			_centerAndFocus = centerAndFocus;
			_parentWindowIntPtr = parentWindowIntPtr;
			_iconSource = iconSource;
			InitProgressWindow();
		}

		/// <summary>
		/// Shows the prog window.
		/// </summary>
		void ShowProgWindow()
		{
			var signalled = false;
			try
			{
				_progWindow = new ProgressReporter(_centerAndFocus, _parentWindowIntPtr, _iconSource);
				_progWindow.Closing += OnClosing;
				_progWindow.Show();
				// Signal the main thread to continue.
				Dispatcher.CurrentDispatcher.BeginInvoke(new System.Func<bool>(_progressWindowWaitHandle.Set));
				signalled = true;
				// Blocks this thread pumping messages until the dispatcher is shut down by Close.
				Dispatcher.Run();
			}
			catch (ThreadAbortException)
			{
				System.Diagnostics.Trace.WriteLine("Aborting thread");
			}
			catch (Exception)
			{
				System.Diagnostics.Trace.WriteLine("exception");
				// A window that failed to open still lets the constructor return.
				if (!signalled) _progressWindowWaitHandle.Set();
			}
		}

		/// <summary>
		/// Called when [closing].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
		void OnClosing(object sender, CancelEventArgs e)
		{
			try
			{
				// With no subscriber or a programmatic close, the window closes without asking.
				if (ProgressManagerClose == null || _ignoreClosingWindow) return;
				var messageBox =
					MessageBox.Show(@"Are you sure you wish to cancel the process?", string.Empty, MessageBoxButton.YesNo);

				if (messageBox == MessageBoxResult.Cancel || messageBox == MessageBoxResult.No)
				{
					e.Cancel = true;
				}
				else
				{
					e.Cancel = false;
					// Passes true so Close only shuts down the dispatcher; the window is already
					// closing.
					Close(true);
					ProgressManagerClose?.Invoke(this, EventArgs.Empty);
				}
			}
			catch (Exception)
			{
				System.Diagnostics.Trace.WriteLine("exception");
			}
		}

		/// <summary>
		/// Initializes the progress window.
		/// </summary>
		void InitProgressWindow()
		{
			// Set once by the progress thread; the constructor blocks until then.
			var progressWindowWaitHandle = new AutoResetEvent(false);
			_progressWindowWaitHandle = progressWindowWaitHandle;
			// Wait for the window intitialization
			using (progressWindowWaitHandle)
			{
				_progWindowThread = new Thread(ShowProgWindow);
				_progWindowThread.SetApartmentState(ApartmentState.STA);
				// A background thread does not keep the process alive if Close is never called.
				_progWindowThread.IsBackground = true;
				_progWindowThread.Name = @"Progress Window";
				_progWindowThread.Start();
				// Returns once the window is shown, so _progWindow is set for later calls, or failed to open.
				_progressWindowWaitHandle.WaitOne();
			}
		}

		/// <summary>
		/// Sets the indeterminate.
		/// </summary>
		public void SetIndeterminate()
		{
			_progWindow.SetIndeterminate(true);
		}

		/// <summary>
		/// Closes the specified is closing.
		/// </summary>
		/// <param name="isClosing">if set to <c>true</c> [is closing].</param>
		public void Close(bool isClosing = false)
		{
			// Once the dispatcher has shut down the thread has ended, and Invoke would not run.
			if (_progWindow.Dispatcher.Thread.IsAlive)
				_progWindow.Dispatcher.Invoke(new System.Action(() =>
				{
					if (!isClosing)
					{
						// Marks this close as requested so OnClosing skips the confirmation
						// prompt.
						_ignoreClosingWindow = true;
						_progWindow.Close();
					}
					// Shutdown waits until pending Background updates have run.
					_progWindow.Dispatcher.BeginInvokeShutdown(DispatcherPriority.ApplicationIdle);
				}));
		}

		/// <summary>
		/// Updates the specified prog.
		/// </summary>
		/// <param name="index">The index.</param>
		public void Update(int index)
		{
			_progWindow.Update(index);
		}

		/// <summary>
		/// Sets the status text.
		/// </summary>
		/// <param name="msg">The message.</param>
		public void SetStatusText(string msg)
		{
			_progWindow.SetStatusText(msg);
		}

		/// <summary>
		/// Increments the specified count.
		/// </summary>
		/// <param name="count">The count.</param>
		public void Increment(int count)
		{
			_progWindow.Increment(count);
		}

		/// <summary>
		/// Initializes the specified count.
		/// </summary>
		/// <param name="count">The count.</param>
		public void Init(int count)
		{
			// Clears an indeterminate state first; both calls queue in order on the progress
			// thread.
			_progWindow.SetIndeterminate(false);
			_progWindow.Init(0, count);
		}
	}
}
