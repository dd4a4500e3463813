/*
 * Dialog window exported as a Window under the same contract name as SelectProceduresViewModel, so
 * the two can be paired by that name.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace CALRITRA.Compagnons.TAI.Views
{
	/// <summary>
	/// Logique d'interaction pour SelectProceduresView.xaml
	/// </summary>
	[Export("PrintProcessingSelectProceduresMessage", typeof(Window))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class SelectProceduresView : MetroWindow
	{
		#region Constructors (1) 
		public SelectProceduresView()
			: base()
		{
			this.InitializeComponent();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a window opened with ShowDialog closes it and returns true.
			DialogResult = true;
		}
		#endregion Constructors 
	}
}
