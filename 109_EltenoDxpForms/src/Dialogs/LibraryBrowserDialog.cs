using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Dialogs
{
	/// <summary>
	/// The LibraryBrowserDialog presents a dialog for selecting a item in the library.
	/// </summary>
	/// <since>3.0</since>
	[ApiVersion("3.0.0")]
	public sealed class LibraryBrowserDialog
	{
		LibraryItem selectedItem;
		Set<LibraryItemType> itemTypeFilter;
		string dialogTitle;
		string helpKeyword;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <since>3.0</since>
		[ApiVersion("3.0.0")]
		public LibraryBrowserDialog()
		{
			this.selectedItem = null;
			// By default only analyses are listed.
			this.itemTypeFilter = new Set<LibraryItemType>();
			this.itemTypeFilter.Add(LibraryItemType.Analysis);
			this.dialogTitle = Elteno.Dxp.Forms.Properties.Resources.LibraryBrowserDefaultTitle;
			this.helpKeyword = "216000";
		}

		/// <summary>
		/// If a file has been selected, the item will be returned,
		/// otherwise the value will be null.
		/// </summary>
		/// <since>3.0</since>
		public LibraryItem SelectedItem
		{
			[ApiVersion("3.0.0")]
			get
			{
				return this.selectedItem;
			}

			[ApiVersion("3.0.0")]
			set
			{
				this.selectedItem = value;
			}
		}

		/// <summary>
		/// The dialog's title. The title is not changed unless this property is set.
		/// </summary>
		/// <since>3.0</since>
		public string Title
		{
			[ApiVersion("3.0.0")]
			get
			{
				return dialogTitle;
			}

			[ApiVersion("3.0.0")]
			set
			{
				dialogTitle = value;
			}
		}

		internal string HelpKeyword
		{
			get { return helpKeyword; }
			set { helpKeyword = value; }
		}

		/// <summary>
		/// Allow to set a filter with what kind of entries that should be shown.
		/// </summary>
		/// <since>3.0</since>
		[ApiVersion("3.0.0")]
		public void SetItemTypeFilter(params LibraryItemType[] typeOfItemsToShow)
		{
			// This replaces the whole filter rather than adding to it. Calling it with no
			// arguments leaves an empty filter.
			itemTypeFilter = new Set<LibraryItemType>(typeOfItemsToShow);
		}

		/// <summary>
		/// Shows the dialog box.
		/// </summary>
		/// <returns>DialogResult.Cancel if no item has been selected, otherwise, DialogResult.OK.</returns>
		/// <seealso cref="Title" />
		/// <seealso cref="SelectedItem" />
		/// <seealso cref="SetItemTypeFilter" />
		/// <since>3.0</since>
		[ApiVersion("3.0.0")]
		public DialogResult ShowDialog()
		{
			// A null owner makes the inner dialog parent itself to MainForm.Current.
			return DoShowDialog(null);
		}

		/// <summary>
		/// Shows the dialog box.
		/// </summary>
		/// <param name="owner">Any object that implements System.Windows.Form.IWin32Window that represents the top-level 
		/// window that will own the dialog box.</param>
		/// <returns>DialogResult.Cancel if no item has been selected, otherwise, DialogResult.OK.</returns>
		/// <seealso cref="Title" />
		/// <seealso cref="SelectedItem" />
		/// <seealso cref="SetItemTypeFilter" />
		/// <exception cref="System.ArgumentNullException">Thrown if argument owner is null.</exception>
		/// <since>3.0</since>
		[ApiVersion("3.0.0")]
		public DialogResult ShowDialog(IWin32Window owner)
		{
			// Only the parameterless overload falls back to the main form. This overload rejects a
			// null owner.
			Robustness.ValidateArgumentNotNull("owner", owner);
			return DoShowDialog(owner);
		}

		DialogResult DoShowDialog(IWin32Window owner)
		{
			// The public item types are mapped to internal ones for LibraryOpenDialog.
			var typeFilter = new System.Collections.Generic.List<InternalLibraryItemType>();

			foreach (var type in itemTypeFilter)
			{
				typeFilter.Add(InternalLibraryItemType.Get(type.LibraryEntryType));
			}

			// This requires a running AnalysisApplication that exposes the library, information
			// model and preference services.
			var application = AnalysisServices.GetService<Elteno.Dxp.Application.AnalysisApplication>();
			var libraryManager = application.GetService<InternalLibraryManager>();
			var informationModelManager = application.GetService<Elteno.Dxp.Data.InformationModel.InternalInformationModelManager>();
			var preferenceManager = application.GetService<Elteno.Dxp.Framework.Preferences.PreferenceManager>();

			DialogResult dialogResult;
			using(var dialog = new LibraryOpenDialog(libraryManager, informationModelManager, preferenceManager, typeFilter))
			{
				dialog.OkButtonText = Elteno.Dxp.Forms.Properties.Resources.ButtonTitleOK;
				dialog.Text = this.dialogTitle;
				dialog.HelpKeyword = this.HelpKeyword;
                
                // A previous selection is preselected only when it has an assigned id. Otherwise
                // the dialog opens with its own default selection.
                if (this.selectedItem != null) 
                {
                    if (this.selectedItem.Id != Guid.Empty) 
                    {
                        dialog.SetSelectedEntry(this.selectedItem.Id);
                    }
                }

				dialogResult = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog(MainForm.Current);
				// On OK only the first selected entry is kept. On any other result SelectedItem
				// keeps its earlier value.
				if(dialogResult == DialogResult.OK)
				{
					this.selectedItem = new LibraryItem(dialog.SelectedEntries[0]);
				}
			}
			return dialogResult;
		}
	}
}
