using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Fenêtre principale : avancement de l'initialisation, puis icône de la zone de notification.
    /// </summary>
    [Export]
    public partial class Shell
    {
        [ImportingConstructor]
        public Shell(ShellViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.ErrorInteractionRequest.Raised += (sender, e) =>
                MessageBox.Show(this, e.Context.Content + "", e.Context.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            // La fenêtre se cache ; l'icône de notification reste.
            viewModel.InitializationEndedInteractionRequest.Raised += (sender, e) => Hide();
            viewModel.PrintingProcessedNotificationRequest.Raised += (sender, e) =>
                TrayIcon.ShowCustomBalloon(new PrintingProcessedNotificationView { DataContext = e.Context }, PopupAnimation.Slide, 5000);
            // Rien d'autre ne lance l'initialisation.
            Loaded += (sender, e) => viewModel.InitializeCommand.Execute(null);
        }
    }
}
