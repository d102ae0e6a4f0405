using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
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

                // A server that never answers fails within the connection timeout.
                var silent = new TcpListener(IPAddress.Loopback, 0);
                // This listener is started but never accepts or replies, so the check must end
                // through its timeout rather than a refused connection.
                silent.Start();
                // A short connection timeout keeps the check quick, and the 30-second wait only
                // guards against a hang.
                host.Config.SetGlobalSetting("connection.timeout", "1000", null);
                // The https scheme and host of UrlApp are replaced with http and the silent
                // listener's endpoint, and the path is kept.
                host.Config.SetGlobalSetting("netaffx.url", Regex.Replace(NetAffxConstants.UrlApp, "^https://[^/]+", "http://" + silent.LocalEndpoint), null);
                var check = Task.Run(() => NetAffxClient.CheckForConnection(host.Config, out message));
                Assert.True(check.Wait(30000));
                Assert.False(check.Result);
                silent.Stop();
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

                // With the proxy on the port from ClosedPort, the check fails even though the
                // server itself is still up.
                settings.SaveProxySettings(host.Config, TestHost.ClosedPort().ToString(), "127.0.0.1", "", "", true);
                Assert.False(NetAffxClient.CheckForConnection(host.Config, new DialogService(), out message));
                Assert.Equal("Unable to connect to NetAffx.", message);
            }
        }
    }
}
