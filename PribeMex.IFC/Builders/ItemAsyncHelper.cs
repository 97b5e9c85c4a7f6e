/*
 * Returns an items client for the selected server region, logging in first if no session is active
 * so that a stored token can be read.
 */
using PribeMex.Common.Helpers;
using PribeMex.Common.RestClient;

namespace PribeMex.IFC.Builders
{
	public class ItemAsyncHelper
	{
		public IItemsAsync GetItemAsync()
		{
			var loginHelper = new LoginHelper(IntPtr.Zero);
			if (!loginHelper.IsLoggedIn())
			{
				loginHelper.Login(true, false);
			}

			// Setup rest connector
			var token = AuthenticationConnector.GetStoredToken();
			return new ItemsAsync(ServerConnection.GetSelectedRegionBaseAddress(), token);
		}
	}
}
