/*
 * A bindable view-model for the proxy dialog. Each of its five properties stores its value and
 * raises a change notification under its own name, so bound controls refresh. It holds values only
 * and does not itself load or save them.
 */
using AGATHA_Resources;

namespace NetAffxLibraryHandler
{
    public class ProxySettingsVM : BaseVM 
    {
        // private members
        private bool _proxyEnabled;
        private string _address;
        private string _port;
        private string _user;
        private string _password;

        public ProxySettingsVM()
        {
        }

        // interface
        public bool ProxyEnabled
        {
            get { return _proxyEnabled; }
            set 
            {
                _proxyEnabled = value;
                // The string passed must match the property name exactly, or bound controls are
                // not told of the change.
                OnPropertyChanged("ProxyEnabled");
            }
        }

        public string Address
        {
            get { return _address; }
            set 
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public string Port
        {
            get { return _port; }
            set 
            {
                _port = value;
                OnPropertyChanged("Port");    
            }
        }

        public string User
        {
            get { return _user; }
            set 
            {
                _user = value;
                OnPropertyChanged("User");                
            }
        }

        public string Password
        {
            get { return _password; }
            set 
            {
                // This setter is fed from the view's PasswordChanged handler, because the password
                // box's Password property cannot be data-bound.
                _password = value;
                OnPropertyChanged("Password");
            }
        }
    }
}
