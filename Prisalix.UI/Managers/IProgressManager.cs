/*
 * Declares the operations of a progress display: range setup, value updates, status text, closing
 * and a close event.
 */
using System;

namespace Prisalix.UI.Managers
{
	public interface IProgressManager
	{
		void SetIndeterminate();

		void Close(bool isClosing = false);
		void Update(int index);
		void SetStatusText(string msg);
		void Increment(int count);
		void Init(int count);
		event EventHandler ProgressManagerClose;
	}
}
