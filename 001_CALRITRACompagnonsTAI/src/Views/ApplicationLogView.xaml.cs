using System.ComponentModel.Composition;
using System.Windows;
using MahApps.Metro.Controls;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Logique d'interaction pour ApplicationLogView.xaml
    /// </summary>
    [Export("ApplicationLog", typeof(Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ApplicationLogView
    {
        public ApplicationLogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Permit to set ViewModel of this view during MEF composition. 
        /// </summary>
        [Import]
        public ApplicationLogViewModel ViewModel
        {
            // MEF sets this after construction, so bindings only resolve against the model once
            // composition has finished.
            set { DataContext = value; }
        }
    }
}
