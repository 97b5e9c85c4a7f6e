using System;
using PribeMex.Common.RestClient;
using PribeMex.Common.UI.View;
using PribeMex.Common.UI.ViewModel;

namespace PribeMex.Common.Helpers
{
    /// <summary>
    /// Signs the user in through the login window, owned by the given native window, and keeps
    /// token, user name and region for later runs.
    /// </summary>
    public class LoginHelper
    {
        private readonly IntPtr _owner;

        public LoginHelper(IntPtr owner)
        {
            _owner = owner;
        }

        public bool IsLoggedIn()
        {
            return !string.IsNullOrEmpty(AuthenticationConnector.GetStoredToken());
        }

        /// <summary>
        /// Shows the login window, unless a sign-in is stored and force is false. When required,
        /// closing the window without signing in throws, since the caller cannot go on without a
        /// token; otherwise that only returns false.
        /// </summary>
        public bool Login(bool required, bool force)
        {
            if (!force && IsLoggedIn())
            {
                return true;
            }

            var view = new LoginView(_owner);
            var viewModel = new LoginViewModel(view) { Regions = ServerConnection.GetRegions() };
            view.DataContext = viewModel;
            view.ShowDialog();

            if (string.IsNullOrEmpty(viewModel.Token))
            {
                if (required)
                {
                    throw new OperationCanceledException("Sign-in was cancelled");
                }

                return false;
            }

            AuthenticationConnector.SetStoredToken(viewModel.Token);
            AuthenticationConnector.SetStoredUsername(viewModel.Username);
            AuthenticationConnector.SetStoredRegion(viewModel.SelectedRegion);
            return true;
        }

        /// <summary>
        /// Forgets the token and user name; the region is kept for the next sign-in.
        /// </summary>
        public void ClearCredentials()
        {
            AuthenticationConnector.SetStoredToken(string.Empty);
            AuthenticationConnector.SetStoredUsername(string.Empty);
        }
    }
}
