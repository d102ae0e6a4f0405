/*
 * Tests that proxy settings saved through ProxySettings survive a reload from the settings file
 * and that GetProxy turns them into a WebProxy. The first test reads the file back through a fresh
 * ConfigurationService, checks that the plain password is absent from the file text, and checks
 * the proxy URI and credentials. The second test checks that an empty password gives no
 * credentials and that a disabled proxy gives null.
 */
using System.IO;
using System.Net;
using AGATHA_Library;
using Xunit;

namespace NetAffxLibraryHandler.Tests
{
    public class ProxySettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadBackWithTheStoredPasswordEncrypted()
        {
            using (var host = new TestHost())
            {
                new ProxySettings(host.Config).SaveProxySettings(host.Config, "8080", "proxy.lab", "me", "pa55word", true);

                // A new ConfigurationService on the same path makes the values come from disk, not
                // from the saving instance.
                var settings = new ProxySettings(new ConfigurationService(Path.Combine(host.Folder, "settings.txt")));
                Assert.Equal(new object[] { "8080", "proxy.lab", "me", "pa55word", true },
                    new object[] { settings.proxyPort, settings.proxyAddr, settings.proxyUser, settings.proxyPassword, settings.proxyEnabled });
                Assert.DoesNotContain("pa55word", File.ReadAllText(Path.Combine(host.Folder, "settings.txt")));

                var proxy = (WebProxy)settings.GetProxy();
                Assert.Equal("http://proxy.lab:8080/", proxy.Address.AbsoluteUri);
                var credential = (NetworkCredential)proxy.Credentials;
                Assert.Equal(new[] { "me", "pa55word" }, new[] { credential.UserName, credential.Password });
            }
        }

        [Fact]
        public void GetProxyHasNoCredentialsWithoutAPasswordAndNoProxyWhenOff()
        {
            using (var host = new TestHost())
            {
                var settings = new ProxySettings(host.Config);
                settings.SaveProxySettings(host.Config, "", "proxy.lab", "me", "", true);
                // The cast shows that an enabled proxy with an empty port still yields a WebProxy,
                // but the empty password leaves Credentials null.
                Assert.Null(((WebProxy)settings.GetProxy()).Credentials);

                settings.SaveProxySettings(host.Config, "8080", "proxy.lab", "me", "pa55word", false);
                Assert.Null(settings.GetProxy());
                // A second instance built from the config also returns null, so the disabled flag
                // is persisted and not just held in memory.
                Assert.Null(new ProxySettings(host.Config).GetProxy());
            }
        }
    }
}
