/*
 * Presents the procedures of a select-procedures print message as a checkable list. Setting
 * Message validates its type and wraps its Procedures in a new ObservableCollection held by a
 * CollectionViewSource for binding. The check, uncheck and cancel commands change the Targeted
 * flag on the message's own list. Check and uncheck then refresh the view.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using CALRITRA.Compagnons.TAI.Events;
using CALRITRA.Compagnons.TAI.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace CALRITRA.Compagnons.TAI.Views
{
	/// <summary>
	/// Exported under the contract name shared with SelectProceduresView.
	/// </summary>
	[Export("PrintProcessingSelectProceduresMessage", typeof(IPrintProcessingMessageViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class SelectProceduresViewModel : NotificationObject, IPrintProcessingMessageViewModel
	{
		#region Constructors (1) 

		public SelectProceduresViewModel()
			: base()
		{
			// CheckUncheckAll is only a bindable flag; none of the commands read or change it.
			this.checkUncheckAll = false;
			this.CheckAllCommand = new DelegateCommand<System.Windows.Controls.DataGrid>(this.checkAll);
			this.UncheckAllCommand = new DelegateCommand<System.Windows.Controls.DataGrid>(this.uncheckAll);
			this.CancelCommand = new DelegateCommand(this.cancel);

		}

		#endregion Constructors

		#region Properties (8) 

		public IPrintProcessingMessage Message
		{
			get
			{
				return this.selectProceduresMessage;
			}
			set
			{
				// Only a non-null PrintProcessingSelectProceduresMessage is accepted. Any other
				// type throws ArgumentException, and a fresh view source is built on every
				// successful set.
				if (value == null) 
				{
						throw new ArgumentNullException("value", Localization.Messages.ArgumentException_IsNull); 
				}
				if (!(value is PrintProcessingSelectProceduresMessage)) 
					{ 
						throw new ArgumentException(Localization.Messages.ArgumentException_InvalidType, "value"); 
					}

				this.selectProceduresMessage = value as PrintProcessingSelectProceduresMessage;
				this.procedures = new System.Windows.Data.CollectionViewSource();
				this.procedures.Source = new System.Collections.ObjectModel.ObservableCollection<PrintProcessingSelectProceduresMessage.TargetProcedure>(selectProceduresMessage.Procedures);
			}
		}

		/// <summary>
		/// Null until Message has been set.
		/// </summary>
		public System.Windows.Data.CollectionViewSource Procedures
		{
			get { return this.procedures; }
		}

		public bool CheckUncheckAll
		{
			get { return this.checkUncheckAll; }
			set
			{
				this.checkUncheckAll = value;
				this.RaisePropertyChanged(() => this.CheckUncheckAll);
			}
		}
		public bool UserIsPrompted
		{
			// Always true, telling callers this message needs the user's answer.
			get { return true; }
		}
		public string Document
		{
			get 
			{
                // Falls back to the resource name only when PrintingName is exactly the empty
                // string; a null PrintingName is returned as it is. Reading this before Message is
                // set throws, because selectProceduresMessage is still null.
                if (this.selectProceduresMessage.Context.PrintingName != "")
                {
                    return this.selectProceduresMessage.Context.PrintingName;
                }
                else
                {
                    return this.selectProceduresMessage.Context.PrintingResourceName;
                }
			}
		}
		public ICommand CheckAllCommand
		{
			get;
			private set;
		}

		private void checkAll(System.Windows.Controls.DataGrid dataGrid)
		{
			// Commits any row the user is editing, so the view is not inside an edit when Refresh
			// runs.
			dataGrid.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
			selectProceduresMessage.Procedures.ForEach(tp => { tp.Targeted = true; });
            // Refresh makes the grid re-read the Targeted values changed on the underlying items.
            this.procedures.View.Refresh();
		}

		public ICommand UncheckAllCommand
		{
			get;
			private set;
		}

		private void uncheckAll(System.Windows.Controls.DataGrid dataGrid)
		{
			dataGrid.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
			selectProceduresMessage.Procedures.ForEach(tp => { tp.Targeted = false; });
			this.procedures.View.Refresh();
		}
		
		public ICommand CancelCommand
		{
			get;
			private set;
		}

		private void cancel()
		{
			// Clears every selection so the caller sees no procedure targeted. The view is not
			// refreshed, since the dialog is being dismissed.
			selectProceduresMessage.Procedures.ForEach(tp => { tp.Targeted = false; });
		}
		#endregion Properties 

		#region Private Attributes (3) 

		private PrintProcessingSelectProceduresMessage selectProceduresMessage;
		private bool checkUncheckAll;
        private System.Windows.Data.CollectionViewSource procedures;
		#endregion Private Attributes 
	}
}
