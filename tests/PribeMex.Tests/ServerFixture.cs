using System;
using System.Reflection;
using PribeMex.Common.Helpers;
using PribeMex.Common.RestClient;
using PribeMex.Server;
using Prisalix.Revit.Helpers;
using Xunit;

namespace PribeMex.Tests
{
    /// <summary>
    /// The stand-in server, hosted once for the tests of the "Server" collection at the address of
    /// region Local in the tests' settings.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public string BaseAddress { get; } = ConfigHelper.GetConfigProperty("Region.Local", typeof(ServerFixture));
        public StubServer Server { get; }

        public ServerFixture()
        {
            Server = new StubServer(BaseAddress).Start();
        }

        /// <summary>
        /// Signs the seeded user in and stores token, user name and region as LoginHelper does, with
        /// the server address read from the tests' settings.
        /// </summary>
        public ItemsAsync SignedIn()
        {
            ServerConnection.Location = typeof(ServerFixture);
            var user = Server.Store.User;
            var token = new AuthenticationConnector(BaseAddress).GetToken(user.Username, user.Password);
            Store("SetStoredToken", token);
            Store("SetStoredUsername", user.Username);
            Store("SetStoredRegion", "Local");
            return new ItemsAsync(BaseAddress, token);
        }

        private static void Store(string setter, string value)
        {
            typeof(AuthenticationConnector).GetMethod(setter, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { value });
        }

        public void Dispose() => Server.Stop();
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
