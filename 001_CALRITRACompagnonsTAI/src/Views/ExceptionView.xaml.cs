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
    }
}
