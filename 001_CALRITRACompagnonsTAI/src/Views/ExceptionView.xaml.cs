using System.ComponentModel.Composition;
using System.Windows;
using MahApps.Metro.Controls;
using Microsoft.Practices.Prism.Logging;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Logique d'interaction pour ExceptionView.xaml
    /// </summary>
    [Export("PrintProcessingExceptionMessage", typeof(Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExceptionView
    {
        /// <summary>
        /// This view is exported under the same contract name as ExceptionViewModel but sets no
        /// DataContext itself.
        /// </summary>
        public ExceptionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The answer (Retry, Ignore or Abort) is set on the message, then the dialog closes.
        /// </summary>
        private void Answer_Click(object sender, RoutedEventArgs e)
        {
            var message = (Interfaces.PrintProcessingExceptionMessage)((ExceptionViewModel)DataContext).Message;
            message.Result = (Interfaces.PrintProcessingExceptionMessage.ExceptionResult)System.Enum.Parse(typeof(Interfaces.PrintProcessingExceptionMessage.ExceptionResult), (string)((FrameworkElement)sender).Tag);
            DialogResult = true;
        }
    }
}
