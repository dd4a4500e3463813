using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Logique d'interaction pour ConfigurationView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("Configuration", typeof(Window))]
    public partial class ConfigurationView
    {
        /// <summary>
        /// InitializeComponent must run before any handler below, since they all use the named
        /// password controls.
        /// </summary>
        public ConfigurationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Permit to set ViewModel of this view during MEF composition. 
        /// </summary>
        [Import]
        public ConfigurationViewModel ViewModel
        {
            // MEF sets this after the constructor runs. It is write-only because the view only
            // needs the model as its DataContext.
            set { DataContext = value; }
        }


        /// <summary>
        /// Each TextBox and PasswordBox pair holds the same value in both directions, so the
        /// password survives switching between visible and masked.
        /// </summary>
        private void SecurityContextPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mise a jour pour l'affichage de l'etat du mot de passe (visible ou masqué)
            SecurityContextPasswordText.Text = ((PasswordBox)sender).Password;
        }

        private void SecurityContextPasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Password raises PasswordChanged, which writes Text back. Comparing first
            // keeps the two handlers from feeding each other again.
            if (SecurityContextPasswordBox.Password != ((TextBox)sender).Text)
            {
                SecurityContextPasswordBox.Password = ((TextBox)sender).Text;
            }
        }

        private void MailevaPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mise a jour pour l'affichage de l'etat du mot de passe (visible ou masqué)
            MailevaPasswordText.Text = ((PasswordBox)sender).Password;
        }

        private void MailevaPasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same guard as the security context pair. Every pair below needs it for the same
            // reason.
            if (MailevaPasswordBox.Password != ((TextBox)sender).Text)
            {
                MailevaPasswordBox.Password = ((TextBox)sender).Text;
            }
        }

        private void MailevaPasswordBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mise a jour pour l'affichage de l'etat du mot de passe (visible ou masqué)
            MailevaPasswordText2.Text = ((PasswordBox)sender).Password;
        }

        private void MailevaPasswordText2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MailevaPasswordBox2.Password != ((TextBox)sender).Text)
            {
                MailevaPasswordBox2.Password = ((TextBox)sender).Text;
            }
        }

        private void MailevaFTPServerPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mise a jour pour l'affichage de l'etat du mot de passe (visible ou masqué)
            MailevaFTPServerPasswordText.Text = ((PasswordBox)sender).Password;
        }

        private void MailevaFTPServerPasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MailevaFTPServerPasswordBox.Password != ((TextBox)sender).Text)
            {
                MailevaFTPServerPasswordBox.Password = ((TextBox)sender).Text;
            }
        }

        private void MailevaFTPServerProxyPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mise a jour pour l'affichage de l'etat du mot de passe (visible ou masqué)
            MailevaFTPServerProxyPasswordText.Text = ((PasswordBox)sender).Password;
        }

        private void MailevaFTPServerProxyPasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MailevaFTPServerProxyPasswordBox.Password != ((TextBox)sender).Text)
            {
                MailevaFTPServerProxyPasswordBox.Password = ((TextBox)sender).Text;
            }
        }
    }
}
