/*
 * Shows the proxy sign-in window, exported to MEF under the name ProxyConnection; the imported
 * view model becomes the DataContext, and the password is copied by hand both ways between the
 * view model and the PasswordBox.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Identification auprès du serveur mandataire (recherche des mises à jour).
    /// </summary>
    [Export("ProxyConnection", typeof(Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ProxyConnectionView
    {
        public ProxyConnectionView()
        {
            InitializeComponent();
        }

        [Import]
        public ProxyConnectionViewModel ViewModel
        {
            set
            {
                DataContext = value;
                // PasswordBox.Password cannot be data-bound, hence this copy; a null password
                // becomes empty.
                ProxyPasswordBox.Password = value.ProxyPassword ?? "";
            }
        }

        private void ProxyPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ProxyConnectionViewModel)DataContext).ProxyPassword = ((PasswordBox)sender).Password;
        }
    }
}
