/*
 * Lets the user edit a data source's settings and store them in the library, either over the
 * library item the builder already links to or as a new item. The settings control works on the
 * builder's settings builder. Save and SaveAs read the link and description from there, write them
 * to the library, then relink the builder to the stored item and refresh the display. ParentId
 * reports the folder id that the last save-as call returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Data source properties dialog
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class DataSourceInLibraryPropertiesDialog : SnapshotableForm
	{
		private readonly DataAdapterExecutionContext executionContext;
		private readonly DataAccessDataSourceBuilder dataSourceBuilder;
		private readonly List<string> keywords;
		/// <summary>
		/// Passed on, together with keywords, to every save-as call.
		/// </summary>
		private readonly LibraryEntry startFolder;

		/// <summary>
		/// Stays Guid.Empty until SaveAs runs. Because it is filled as an out argument, every
		/// SaveAs call that returns overwrites it, even one that saves no item.
		/// </summary>
		private Guid parentId = Guid.Empty;

		/// <summary>
		/// Constructs a new DataSourceInLibraryPropertiesDialog.
		/// </summary>
		public DataSourceInLibraryPropertiesDialog(DataAdapterExecutionContext executionContext, DataAccessDataSourceBuilder dataSourceBuilder, LibraryEntry startFolder, AdapterCredentials transientCredentials, List<string> keywords)
		{
			Contract.Requires(startFolder != null, "startFolder must not be null");
			Contract.Requires(keywords != null, "keywords must not be null");
			// InitializeComponent must run before Init and UpdateControl touch the designer
			// controls.
			InitializeComponent();
			this.keywords = keywords;
			this.startFolder = startFolder;
			this.executionContext = executionContext;
			this.dataSourceBuilder = dataSourceBuilder;
			var credentialsBuilder = new TransientCredentialsBuilder(transientCredentials);
			dataSourceSettingsControl.Init(executionContext, dataSourceBuilder.SettingsBuilder, credentialsBuilder, helpProvider, true);
			UpdateControl();
		}

		private DataSourceInLibraryPropertiesDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Id of the active folder if save to library was invoked
		/// </summary>
		public Guid ParentId
		{
			get { return parentId; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void UpdateControl()
		{
			DataAccessLibraryItem linkedItem = dataSourceBuilder.LibraryItem;
			// With no linked item, the path box keeps whatever text it already has.
			if (linkedItem != null)
			{
				connectionDataSourceTextBox.Text = linkedItem.Path;
			}
			// Here the settings stay editable whether or not the source is linked to a library
			// item.
			dataSourceSettingsControl.ReadOnly = false;
			dataSourceSettingsControl.UpdateControl();
		}

		private void SaveAs()
		{
			string title;
			DataAccessLibraryItem linkedItem = dataSourceBuilder.LibraryItem;
			DataAccessDataSourceLink link = dataSourceBuilder.SettingsBuilder.DataSourceLink;
			if (linkedItem != null)
			{
				// For the title prefill, a linked item keeps its library title, and an unsaved
				// source falls back to the connector display name from the adapter registry.
				title = linkedItem.Title;
			}
			else
			{
				GlobalDataAdapterRegistry registry = executionContext.GetService<GlobalDataAdapterRegistry>();
				title = link.GetDisplayName(registry);
			}
			DataAccessLibraryItem saveDataSourceResult = DataAdapterUtilities.SaveDataSourceAs(this, executionContext, title, startFolder, out parentId, dataSourceBuilder.SettingsBuilder.Description, keywords, link);
			if (saveDataSourceResult != null)
			{
                DataAccessLogging.LogCreateDataSource(executionContext, link, saveDataSourceResult);
				// Relinking the builder means a later Save writes over this new item instead of
				// creating another one.
				dataSourceBuilder.LibraryItem = saveDataSourceResult;
				UpdateControl();
			}
			else
			{
				// Both save buttons carry DialogResult.OK, so without this reset a null result
				// (nothing saved) would still close the dialog; None keeps it open.
				DialogResult = DialogResult.None;
			}
		}

		/// <summary>
		/// Opens up the help document.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}


		/// <summary>
		/// Brings up the dialog for choosing save options when saving to library or file.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void SaveAsButtonClick(object sender, EventArgs e)
		{
			SaveAs();
		}

		/// <summary>
		/// Saves the current data source.
		/// </summary>
		private void Save()
		{
            InternalLibraryManager libraryManager = executionContext.GetService<LibraryManager>().InternalLibraryManager;
			// This needs a linked item, which SaveButtonClick checks before calling Save. The
			// entry is loaded with its versions field before the new description is set on it.
			LibraryEntry item = libraryManager.GetEntry(dataSourceBuilder.LibraryItem.Id, LibraryEntry.Fields.Versions);
			item.Description = dataSourceBuilder.SettingsBuilder.Description;
			DataAccessDataSourceLink link = dataSourceBuilder.SettingsBuilder.DataSourceLink;
			// The entry that SaveToLibrary returns becomes the builder's item, so the path display
			// and later saves use it.
			DataAccessLibraryItem linkedItem = new DataAccessLibraryItem(link.SaveToLibrary(libraryManager, item));

			DataAccessLogging.LogModifyDataSource(executionContext, link, linkedItem);
			dataSourceBuilder.LibraryItem = linkedItem;
			UpdateControl();
		}

		private void SaveButtonClick(object sender, EventArgs e)
		{
			// With no library item there is nothing to overwrite, so the save button falls back to
			// SaveAs and its prompt.
			if (dataSourceBuilder.LibraryItem == null)
			{
				SaveAs();
			}
			else
			{
				Save();
			}
		}
	}
}
