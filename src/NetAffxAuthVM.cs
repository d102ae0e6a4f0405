/*
 * Keeps the user name and password typed in for the remote array service, raising change
 * notification through SetField from BaseVM. It hands the credentials and the configuration
 * service to NetAffxClient to log in or to test whether the service can be reached.
 */
using System.Security;
using AGATHA_Library;
using AGATHA_Resources;

namespace NetAffxLibraryHandler
{
    public class NetAffxAuthVM : BaseVM
    {
        private string _user;
        public string User
        {
            get => _user;
            set => SetField(ref _user, value);
        }

        private string _password;
        public string Password
        {
            get => _password;
            set => SetField(ref _password, value);
        }

        private string _url = "https://www.affymetrix.com/site/terms.affx?dest=register&buttons=on";
        public string Url
        {
            get => _url;
            set => SetField(ref _url, value);
        }

        /// <summary>
        /// True only when both values are non-null and non-empty; whitespace-only values still
        /// pass.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(this.User) && !string.IsNullOrEmpty(this.Password);

        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Returns true or throws, because ApplicationConnectionArrays wraps every failure in an
        /// exception; the array collection it returns is not kept.
        /// </summary>
        public bool IsValidAuth()
        {
            NetAffxClient.ApplicationConnectionArrays(ConfigurationService, _user, NetAffxClient.ConvertToSecureString(_password));

            return true;
        }

        public bool IsValidConnection(out string message)
        {
            return NetAffxClient.CheckForConnection(ConfigurationService, out message);
        }
    }
}
