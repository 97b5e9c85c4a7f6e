using System.ComponentModel;

namespace Prisalix.UI.Helpers
{
	/// <summary>
	///   Base of view models: tells bound views that a property has changed.
	/// </summary>
	public class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChangedEvent(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
