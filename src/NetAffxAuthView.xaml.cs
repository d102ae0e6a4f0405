using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using AGATHA_Library;

namespace NetAffxLibraryHandler {

    /// <summary>
    /// View to be used by the NetAffxAuthVM to configure user credentials for NetAffx.
    /// </summary>
    public partial class NetAffxAuthView : UserControl, IValidateDialog {
        /// <summary>
        /// Provides easy access to the ViewModel.
        /// </summary>
        public NetAffxAuthVM VM {
            // Null when DataContext is not a NetAffxAuthVM, and callers dereference it directly.
            get { return this.DataContext as NetAffxAuthVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Initializes a new instance of the NetAffxAuthView class.
        /// </summary>
        public NetAffxAuthView() {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            // PasswordBox.Password is not bindable, so the value is copied to the VM on every
            // change.
            VM.Password = ((PasswordBox)sender).Password;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marked handled so the hyperlink does not also navigate itself.
            e.Handled = true;
        }

        #region IValidateDialog Members

        /// <summary>
        /// Business logic to validate the user interface entires for this control.
        /// </summary>
        /// <param name="error">The error to return.</param>
        /// <returns>Whether the control is valid.</returns>
        public bool Validate(out string error) {
            error = string.Empty;
            try {
                string errorMsg;
                // The connection is checked before the credentials, so a connection problem is
                // reported ahead of an authentication failure.
                if (!VM.IsValidConnection(out errorMsg)) {
                    error = errorMsg;
                    return false;
                }

                if (VM.IsValid && VM.IsValidAuth()) {
                    return true;
                }

                error = "User/password cannot be empty and netaffx authentication must succeed.";
                return false;
            }
            catch (Exception) {
                // Any exception during validation is reported as an authentication failure.
                error = "Netaffx authentication failed.\n\nPlease verify your user name and password.";
                return false;
            }
        }

        #endregion
    }
}
