/*
 * Shared strings and numbers for the library handler: the request content type, error and progress
 * texts shown to users, and status keys with their display labels for the update dialog. It also
 * holds the built-in login and URL templates for the service, and the timeout values passed to the
 * configuration service. Most members are const and compiled into callers, but NetAffxAppUser and
 * NetAffxAppPwd are static fields that can change at runtime.
 */
namespace NetAffxLibraryHandler
{
    public class NetAffxConstants
    {
        /// <summary>
        /// Sent as the Content-Type header by ApplicationConnectionArrays.
        /// </summary>
        public const string HeaderResponseType = "application/json";

        // Error constants 
        public const string ConnectionErrorMsg = "Make sure you have entered the correct NetAffx Username\nand Password, have an active Internet connection, and proper\nProxy Server settings.\n\nIf you do not have a NetAffx account, go to www.affymetrix.com and register for a new account.\n\nClick OK, then try to login to the NetAffx Download Center again.";
        public const string ErrorAttemptingRetrieve = "Error attempting to retirieve NetAffx information.";
        /// <summary>
        /// The {0} slot takes the text of the error that was caught.
        /// </summary>
        public const string ConnectionError2Msg = "Error while attempting to connect to NetAffx.\n\nError Message:\n {0}";
        public const string RetrievingErrWithException = "The Following error occurred while attempting to retrieve NetAffx information:\n\n";

        // Password keys
        public static string NetAffxAppUser = "app.user@mail.example";
        public static string NetAffxAppPwd = "<NETAFFX_APP_PASSWORD>";

        //strings used in NetAffxUpdate Dlg and associated classes
        public const string KeyUpdateable = "updateable";
        /// <summary>
        /// Display labels for the "updateable" key; the missing and repair keys below follow the
        /// same pattern.
        /// </summary>
        public const string KeyUpdateableMsg_1 = "Updateable";
        public const string KeyUpdateableMsg_2 = "Update Available";

        public const string KeyMissing = "missing";
        public const string KeyMissingMsg_1 = "Missing";

        public const string KeyRepair = "repair";
        public const string KeyRepairMsg_1 = "Repair";
        public const string KeyMissingMsg_2 = "Repair required";

        public const string Verifying = "Verifying library folder contents...";
        public const string Retrieving = "Retrieving information from NetAffx...";

        public const string ArrayTypeCheckErr = "Error occurred while performing array type check on library folder.";
        public const string NetAffxUpdateDlgTitle = "NetAffx Update";
        public const string FollowingError = "Following error occurred:\n\n";
        public const string UpdatesAvailable = "Updates available and / or repairs required for the following Array Types:\n\n";
        public const string UpdatesAvailableMsgTitle = "Library Folder Updates";
        public const string CannotCloseYet = "Currently checking for library file updates...";
        /// <summary>
        /// Formatting with "Not found" and 404 gives "Not found (404)".
        /// </summary>
        public const string RepsonseErrorFormat = "{0} ({1})";
        public const string DownloadMsgErr = "An error occurred while downloading library files. Please try again. If the error persists, please call support.";

        // NetAffxPAssword encryption key
        public const string StaticKey = "<STATIC_KEY>";

        public const string NetAffxProxyDlgTitle = "Proxy Settings Editor";

        /// <summary>
        /// Callers swap "amp;" for "&amp;" and put the user name in {0} and the password in {1},
        /// giving "...license=AFFX&amp;user=&lt;user&gt;&amp;password=&lt;password&gt;".
        /// </summary>
        public const string UrlApp = "https://www.affymetrix.com/api/app/AGATHA?license=AFFXamp;user={0}amp;password={1}";

        /// <summary>
        /// Requested by the proxy branch of CheckForConnection, looked up through GetHostName.
        /// </summary>
        public const string NetAffxHostName = "http://www.affymetrix.com";

        /// <summary>
        /// Passed to GetConnectionTimeout and assigned to WebDownload.Timeout in both connection
        /// checks.
        /// </summary>
        public const int NetAffxConnectionTimeout = 1000;
        /// <summary>
        /// Passed to GetDownloadTimeout; only the login path multiplies the result by 1000.
        /// </summary>
        public const int NetAffxDownloadTimeout = 60;
    }
}
