using System;

namespace Prisalix.UI.Helpers
{
	/// <summary>
	///   Used to easily raise events.
	/// </summary>
	public static class EventRaiser
	{
		/// <summary>
		///   Raises the event only if listeners are registered.
		/// </summary>
		/// <param name="handler">The event.</param>
		/// <param name="sender">The sender of the event.</param>
		public static void Raise(this EventHandler handler, object sender)
		{
			// A null handler means no subscribers, so raising is a no-op instead of a
			// NullReferenceException.
			if (handler == null)
				return;

			handler(sender, EventArgs.Empty);
		}

		/// <summary>
		///   Raises the event only if listeners are registered.
		/// </summary>
		/// <param name="handler">The event.</param>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="value">The event parameter.</param>
		public static void Raise<T>(this EventHandler<EventArgs<T>> handler, object sender, T value)
		{
			if (handler == null)
				return;

			handler(sender, new EventArgs<T>(value));
		}

		/// <summary>
		///   Raises the event only if listeners are registered.
		/// </summary>
		/// <param name="handler">The event.</param>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="eventArgs">The event parameter.</param>
		public static void Raise<T>(this EventHandler<T> handler, object sender, T eventArgs) where T : EventArgs
		{
			if (handler == null)
				return;

			handler(sender, eventArgs);
		}

		/// <summary>
		///   Raises the event only if listeners are registered.
		/// </summary>
		/// <param name="handler">The event.</param>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="eventArgs">The event parameter.</param>
		public static void Raise<T>(this EventHandler<EventArgs<T>> handler, object sender, EventArgs<T> eventArgs)
		{
			if (handler == null)
				return;

			handler(sender, eventArgs);
		}
	}
}
