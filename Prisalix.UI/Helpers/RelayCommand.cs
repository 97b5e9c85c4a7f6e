using System;
using System.Windows.Input;

namespace Prisalix.UI.Helpers
{
	/// <summary>
	///   A command that hands its parameter to an action; with no can-execute test it is always
	///   enabled.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		// Bound controls ask again whenever WPF re-queries its commands.
		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

		public void Execute(object parameter) => _execute(parameter);
	}

	/// <summary>
	///   A command whose parameter is cast to T before the action gets it.
	/// </summary>
	public class RelayCommand<T> : RelayCommand
	{
		public RelayCommand(Action<T> execute) : base(o => execute((T)o))
		{
		}
	}
}
