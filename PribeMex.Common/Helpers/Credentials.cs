using PribeMex.Common.RestClient;

namespace PribeMex.Common.Helpers
{
    public static class Credentials
    {
        /// <summary>
        /// The user name stored with the last sign-in, or null.
        /// </summary>
        public static string CurrentUser => AuthenticationConnector.GetStoredUsername();
    }
}
