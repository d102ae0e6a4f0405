/*
 * Static helpers that reach the remote array library service over HTTP through WebDownload.
 * ApplicationConnectionArrays logs in with a user's credentials and turns the JSON reply into an
 * array collection with NetAffxLibraryFiles.InitializeArrays. The CheckForConnection overloads
 * test reachability, with or without a proxy built from configuration. Timeouts, host names and
 * URL templates all come from the passed configuration service, so every request depends on it.
 * Passwords are carried as SecureString and become plain strings only while the query string is
 * built.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using AGATHA_Library;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Client for retrieving NetAffx information. 
/// </summary>
namespace NetAffxLibraryHandler
{
    public class NetAffxClient
    {
        /// <summary>
        /// Creates a new ProxySettings from configuration on each call; a null result is read by
        /// CheckForConnection as no proxy configured.
        /// </summary>
        public static IWebProxy GetProxyInformation(IConfigurationService configService,
            IDialogService dialogService)
        {
            ProxySettings ps = new ProxySettings(configService);

            return ps.GetProxy();
        }

        public static NetAffxArrayCollection ApplicationConnectionArrays(IConfigurationService configService,
            string userName, SecureString userPwd)
        {
            try
            {

                // The configured download timeout is multiplied by 1000 here, so a value of 60
                // reaches WebDownload as 60000.
                using (WebDownload wc = new WebDownload(configService.GetDownloadTimeout(NetAffxConstants.NetAffxDownloadTimeout) * 1000))
                {
                    wc.Headers.Add("Content-Type", NetAffxConstants.HeaderResponseType);

                    // The template writes query separators as "amp;", so the replacement runs
                    // before formatting: "license=AFFXamp;user={0}" becomes
                    // "license=AFFX&user={0}".
                    string resource = configService.GetNetAffxUrl(NetAffxConstants.UrlApp).Replace("amp;", "&");
                    // Escaping keeps credentials from splitting the query: "a b&c" becomes
                    // "a%20b%26c", and a null user becomes an empty value.
                    resource = String.Format(resource, Uri.EscapeDataString(userName ?? string.Empty),
                        Uri.EscapeDataString(ConvertToUnsecureString(userPwd) ?? string.Empty));

                    string json = wc.DownloadString(resource);
                    return NetAffxLibraryFiles.InitializeArrays(json);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a JSON error inside InitializeArrays, reaches callers as
                // one exception carrying ConnectionErrorMsg, with the cause kept as the inner
                // exception.
                throw new Exception(NetAffxConstants.ConnectionErrorMsg, ex);
            }
        }

        /// <summary>
        /// Copies the secure text into an unmanaged Unicode buffer and reads it back as a managed
        /// string; the finally block zeroes and frees that buffer even when reading throws.
        /// </summary>
        private static string ConvertToUnsecureString(SecureString secstrPassword)
        {
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secstrPassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        public static SecureString ConvertToSecureString(string strPassword)
        {
            SecureString secureStr = new SecureString();
            // Empty input returns an empty SecureString that stays writable, and null input throws
            // at Length; only non-empty input is made read-only.
            if (strPassword.Length > 0)
            {
                foreach (var c in strPassword.ToCharArray()) secureStr.AppendChar(c);
                secureStr.MakeReadOnly();
            }
            return secureStr;
        }

        /// <summary>
        /// With a proxy this sends one request to the configured host name through it, and any
        /// exception becomes false with a short fixed message.
        /// </summary>
        public static bool CheckForConnection(IConfigurationService configService, IDialogService dialogService,
            out string message)
        {
            try
            {
                var proxy = GetProxyInformation(configService, dialogService);
                string hostName = configService.GetHostName(NetAffxConstants.NetAffxHostName);

                // Without a proxy the test becomes a login with the built-in application account,
                // not a request to the host name.
                if (proxy == null)
                {
                    // Check for connection with default settings.
                    return CheckForConnection(configService, out message);
                }

                using (WebDownload wc = new WebDownload(configService.GetDownloadTimeout(NetAffxConstants.NetAffxDownloadTimeout)))
                {
                    wc.HeadOnly = true;
                    wc.Timeout = configService.GetConnectionTimeout(NetAffxConstants.NetAffxConnectionTimeout);
                    wc.Proxy = proxy;

                    var data = wc.DownloadData(hostName);
                    // Success only requires a non-null reply; the message is null on success.
                    message = data != null ? null : NetAffxConstants.ConnectionErrorMsg;
                    return data != null;
                }
            }
            catch (Exception)
            {
                message = "Unable to connect to NetAffx.";
                return false;
            }
        }

        /// <summary>
        /// Tests reachability by requesting the login URL with the built-in account from
        /// NetAffxConstants, and sets no proxy of its own.
        /// </summary>
        public static bool CheckForConnection(IConfigurationService configService,  out string message)
        {
            try
            {
                string hostName = configService.GetHostName(NetAffxConstants.NetAffxHostName);
                using (WebDownload wc = new WebDownload(configService.GetDownloadTimeout(NetAffxConstants.NetAffxDownloadTimeout)))
                {
                    wc.HeadOnly = true;
                    wc.Timeout = configService.GetConnectionTimeout(NetAffxConstants.NetAffxConnectionTimeout);

                    string resource = String.Format(configService.GetNetAffxUrl(NetAffxConstants.UrlApp), NetAffxConstants.NetAffxAppUser, NetAffxConstants.NetAffxAppPwd);
                    resource = resource.Replace("amp;", "&");

                    string json = wc.DownloadString(resource);
                    // The error text goes only to a null reply; a thrown exception ends in the
                    // catch block with a shorter message.
                    message = json != null ? null : NetAffxConstants.ConnectionErrorMsg;
                    return json != null;
                }
            }
            catch (Exception)
            {
                message = "Unable to connect to NetAffx.";
                return false;
            }
        }
    }
}
