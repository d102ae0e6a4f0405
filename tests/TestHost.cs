/*
 * Gives each test a temporary folder holding a settings file, plus a CatalogueServer that serves
 * the sample folder and accepts the given accounts. The constructor starts the server before
 * writing the settings, because the file's netaffx.url uses Server.Url, and then loads Config from
 * that file. Dispose stops the server and deletes the folder, so hosts are meant to sit in using
 * blocks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using AGATHA_Library;
using NetAffxServer;

namespace NetAffxLibraryHandler.Tests
{
    /// <summary>
    /// What the host application hands the library in a test: a settings file in a folder of its
    /// own, and the stand-in catalogue server serving the sample folder.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// These make up the default account, and FetchCatalogue always logs in with them, so
        /// custom accounts must include "user@lab:secret" for it to succeed.
        /// </summary>
        public const string User = "user@lab";
        public const string Password = "secret";
        public static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
        public static readonly string AppAccount = NetAffxConstants.NetAffxAppUser + ":" + NetAffxConstants.NetAffxAppPwd;

        /// <summary>
        /// The random name keeps each host's settings and library apart from other tests.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly CatalogueServer Server;
        public readonly ConfigurationService Config;

        public TestHost(params string[] accounts)
        {
            Directory.CreateDirectory(Folder);
            // Accounts are "name:password" strings; with none passed, only the default account is
            // accepted.
            Server = new CatalogueServer(Sample, 0, accounts.Length > 0 ? accounts : new[] { User + ":" + Password });
            Server.Start();
            File.WriteAllLines(Path.Combine(Folder, "settings.txt"), new[]
            {
                "netaffx.url=" + Regex.Replace(NetAffxConstants.UrlApp, "^https://[^/]+/", Server.Url),
                "netaffx.host=http://netaffx.test/",
                "connection.timeout=10000"
            });
            Config = new ConfigurationService(Path.Combine(Folder, "settings.txt"));
        }

        public NetAffxArrayCollection FetchCatalogue()
        {
            return NetAffxClient.ApplicationConnectionArrays(Config, User, NetAffxClient.ConvertToSecureString(Password));
        }

        /// <summary>Copies a folder of the sample into the library folder under the name given.</summary>
        public string CopyToLibrary(string sampleFolder, string libraryFolder)
        {
            // CreateDirectory returns the existing folder if present, but File.Copy does not
            // overwrite, so copying into a folder that already holds a file of the same name
            // throws.
            var target = Directory.CreateDirectory(Path.Combine(Config.LibraryPath, libraryFolder)).FullName;
            // Only top-level files are copied; subfolders of the sample folder are skipped.
            foreach (var file in Directory.GetFiles(Path.Combine(Sample, sampleFolder)))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            return target;
        }

        /// <summary>
        /// Binds port 0 to get a port number the system hands out, then stops listening so
        /// connections to that port get refused.
        /// </summary>
        public static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Folder, true);
        }
    }
}
