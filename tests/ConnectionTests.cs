using AGATHA_Library;
using Xunit;

namespace NetAffxLibraryHandler.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void CheckForConnectionUsesTheBuiltInAccountAndFailsWhenTheServerIsDown()
        {
            using (var host = new TestHost(TestHost.AppAccount))
            {
                string message;
                Assert.True(NetAffxClient.CheckForConnection(host.Config, out message));
                Assert.Null(message);

                host.Server.Stop();
                Assert.False(NetAffxClient.CheckForConnection(host.Config, out message));
                Assert.Equal("Unable to connect to NetAffx.", message);
            }
        }

        [Fact]
        public void CheckForConnectionGoesThroughTheStoredProxy()
        {
            using (var host = new TestHost(TestHost.AppAccount))
            {
                string message;
                var settings = new ProxySettings(host.Config);
                settings.SaveProxySettings(host.Config, host.Server.Port.ToString(), "127.0.0.1", "", "", true);
                Assert.True(NetAffxClient.CheckForConnection(host.Config, new DialogService(), out message));

                settings.SaveProxySettings(host.Config, TestHost.ClosedPort().ToString(), "127.0.0.1", "", "", true);
                Assert.False(NetAffxClient.CheckForConnection(host.Config, new DialogService(), out message));
                Assert.Equal("Unable to connect to NetAffx.", message);
            }
        }
    }
}
