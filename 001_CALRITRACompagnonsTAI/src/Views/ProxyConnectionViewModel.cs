/*
 * Backs a modal dialog where the user edits the proxy account, domain and password. The
 * constructor loads the three values from Global.Configuration. The Validate command writes them
 * back and saves only when something differs, showing a progress dialog while it saves. Both
 * commands receive the hosting MetroWindow as their parameter, set its DialogResult and close it.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CALRITRA.Compagnons.Framework;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace CALRITRA.Compagnons.TAI.Views
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class ProxyConnectionViewModel : ClientModel
	{
		#region Properties (7) 

		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public string Description
		{
			get { return description; }
			set
			{
				description = value;
				RaisePropertyChanged(() => Description);
			}
		}

		[Required(
			ErrorMessageResourceType = typeof(Localization.ProxyConnectionView),
			ErrorMessageResourceName = "Error_AccountUndefined"
			)]
		public string ProxyAccount
		{
			get { return proxyAccount; }
			set
			{
				proxyAccount = value;
				RaisePropertyChanged(() => ProxyAccount);
				// Every change of account empties the password, so a password typed for one
				// account is never kept for another.
				ProxyPassword = string.Empty;
			}
		}

		public string ProxyDomain
		{
			get { return proxyDomain; }
			set
			{
				proxyDomain = value;
				RaisePropertyChanged(() => ProxyDomain);
			}
		}

		public string ProxyPassword
		{
			get { return proxyPassword; }
			set
			{
				proxyPassword = value;
				RaisePropertyChanged(() => ProxyPassword);
			}
		}

		public ICommand CancelCommand
		{
			get;
			private set;
		}

		public ICommand ValidateCommand
		{
			get;
			private set;
		}

		#endregion Properties 

		#region Private Attributes (6) 

		private MetroDialogSettings dialogSettings;
		private string description;
		private string proxyAccount;
		private string proxyDomain;
		private string proxyPassword;

		private string title;
		#endregion Private Attributes 

		#region Constructors (1) 

		public ProxyConnectionViewModel()
			: base()
		{
			this.ValidateCommand = new DelegateCommand<MetroWindow>(this.validate);
			// Cancel leaves Global.Configuration untouched and reports false to whoever opened the
			// window.
			this.CancelCommand = new DelegateCommand<MetroWindow>((window) => { window.DialogResult = false; window.Close(); });

			this.title = Localization.ProxyConnectionView.Window_Title;
			this.description = Localization.ProxyConnectionView.Description;

			// Order matters: the account setter clears the password, so the stored password must
			// be assigned after the account or it would be wiped.
			this.ProxyAccount = Global.Configuration.ProxyAccount;
			// Assigned to the field directly, so no change notification is raised for the domain
			// here.
			this.proxyDomain = Global.Configuration.ProxyDomain;
			this.ProxyPassword = Global.Configuration.ProxyPassword;
		}

		#endregion Constructors 

		#region Private Methods (1) 

		private async void validate(MetroWindow window)
		{
			// Check whether configuration has changed.

			var configurationAlreadySaved = true;
			// Account and domain compare case-insensitively, the password case-sensitively. Stored
			// "Proxy" against typed "proxy" counts as unchanged, so a change of case alone in
			// account or domain is neither written nor saved.
			if ((string.Compare(Global.Configuration.ProxyAccount, this.proxyAccount, true) != 0)
				|| (string.Compare(Global.Configuration.ProxyDomain, this.proxyDomain, true) != 0)
				|| (string.Compare(Global.Configuration.ProxyPassword, this.proxyPassword, false) != 0))
			{
				// All three values are copied together once any one of them differs.
				Global.Configuration.ProxyAccount = this.proxyAccount;
				Global.Configuration.ProxyDomain = this.proxyDomain;
				Global.Configuration.ProxyPassword = this.proxyPassword;

				configurationAlreadySaved = false;
			}

			// Save configuration & close the window.

			if (!configurationAlreadySaved)
			{
				// ConfigureAwait(true) keeps the code after this await on the UI thread,
				// because the rest of the method still touches the controller and the window.
				var dialogController = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowProgressAsync(
					window,
					Localization.Messages.Progress_PleaseWait,
					Localization.ConfigurationView.Progress_SavingConfiguration,
					false, this.dialogSettings)
			   .ConfigureAwait(true);

				// Save runs on the UI thread while the progress dialog is open.
				Global.Configuration.Save();

				dialogController.SetMessage(Localization.ConfigurationView.Progress_ApplyingConfiguration);
				await dialogController.CloseAsync();
			}

			// Assign return value to Dialog result.

			window.DialogResult = true;
			// DialogResult is true whether or not anything was saved.
			window.Close();
		}

		#endregion Private Methods 
	}
}
