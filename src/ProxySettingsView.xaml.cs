/*
 * Code-behind for the proxy dialog. It exposes its DataContext as the view-model, copies the
 * password box text into the view-model on each change, and requires an address when the proxy is
 * enabled.
 */
using System.Windows;
using System.Windows.Controls;
using AGATHA_Library;

namespace NetAffxLibraryHandler 
{
    /// <summary>
    /// Interaction logic for ProxySettingsView.xaml
    /// </summary>
    public partial class ProxySettingsView : UserControl, IValidateDialog
    {
        public ProxySettingsVM VM
        {
            // VM is null until a ProxySettingsVM is set as the DataContext, and the handlers below
            // need it set.
            get { return DataContext as ProxySettingsVM; }
            set { DataContext = value; }
        }

        public ProxySettingsView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            VM.Password = ((PasswordBox)sender).Password;
        }

        public bool Validate(out string msg)
        {
            msg = null;

            // A disabled proxy passes validation whatever the other fields hold.
            if (VM.ProxyEnabled == false)
                return true;

            if (string.IsNullOrEmpty(VM.Address))
                msg = "Server address cannot be blank.";

            // The result is valid only when no message was set; port, user and password are not
            // checked.
            return string.IsNullOrEmpty(msg);
        }
    }
}
