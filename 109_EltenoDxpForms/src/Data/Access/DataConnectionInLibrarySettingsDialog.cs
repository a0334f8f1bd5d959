/*
 * Edits a data connection's settings and writes them to the library, either over the existing
 * entry or as a new one. The constructor passes the builder's settings and transient credentials
 * to the embedded settings control, and UpdateControl then shows the current library path. Both
 * save buttons close the dialog with OK by default. Each handler resets DialogResult to None when
 * SaveConnectionAs returns no item or publishing throws a LibraryException, so the dialog stays
 * open. Both save paths share dataConnectionBuilder, which carries the current library item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Forms.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal sealed partial class DataConnectionInLibrarySettingsDialog : SnapshotableForm
	{
		private readonly DataConnectionBuilder dataConnectionBuilder;
		private readonly DataAdapterExecutionContext executionContext;
		private readonly List<String> keywords;
		private readonly LibraryEntry startFolder;

		public DataConnectionInLibrarySettingsDialog(DataAdapterExecutionContext executionContext, DataConnectionBuilder dataConnectionBuilder, LibraryEntry startFolder, AdapterCredentials transientCredentials, List<string> keywords)
		{
			// InitializeComponent has to run first because it creates
			// dataConnectionSettingsControl, and the Init call below uses that control.
			InitializeComponent();
			this.keywords = keywords;
			this.startFolder = startFolder;

			this.dataConnectionBuilder = dataConnectionBuilder;
			this.executionContext = executionContext;

			TransientCredentialsBuilder transientCredentialsBuilder = new TransientCredentialsBuilder(transientCredentials);
			dataConnectionSettingsControl.Init(executionContext, dataConnectionBuilder.SettingsBuilder, transientCredentialsBuilder, helpProvider, true);
			
			this.UpdateControl();
		}
		
		/// <summary>
		/// This constructor initializes only the controls, so the readonly builder, context,
		/// keywords and start folder stay null.
		/// </summary>
		private DataConnectionInLibrarySettingsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the parentId of the created connection, if saved
		/// </summary>
		public Guid ParentId
		{
			get
			{
				// The value comes from the out argument of SaveConnectionAs and stays Guid.Empty
				// until Save As stores a new item.
				return parentId;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// If you change the connection here, you can save to a new file.
		/// </summary>
		private void SaveAsButtonClick(object sender, EventArgs e)
		{
			SaveAs();
		}

		private Guid parentId = Guid.Empty;

		private void SaveAs()
		{
			DataAccessLibraryItem oldLibraryItem = dataConnectionBuilder.LibraryItem;
			// An item that already has a title, for example "Sales", offers that title as the new
			// name. Otherwise the resource default name is offered.
			string suggestion = oldLibraryItem != null ? oldLibraryItem.Title : Resources.DataConnectionNameSuggestion;

			DataAccessLibraryItem newLibraryItem = DataAdapterUtilities.SaveConnectionAs(
				this, executionContext, suggestion, startFolder,
				out parentId, dataConnectionBuilder.SettingsBuilder.Description, keywords,
				dataConnectionBuilder.SettingsBuilder.DataConnectionLinkBuilder.Build());
			// A null item means nothing was stored, so the OK result set in the designer is
			// cancelled and the user can try again.
			if (newLibraryItem == null)
			{
				this.DialogResult = DialogResult.None;
			}
			else
			{
				this.dataConnectionBuilder.LibraryItem = newLibraryItem;
				UpdateControl();
			}
		}

		private void UpdateControl()
		{
			DataAccessLibraryItem libraryItem = dataConnectionBuilder.LibraryItem;
			// With no library item yet, the path text box keeps whatever text it already had.
			if (libraryItem != null)
			{
				dataConnectionTextBox.Text = libraryItem.Path;
			}
			dataConnectionSettingsControl.ReadOnly = false;
			dataConnectionSettingsControl.UpdateControl();
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			// The help call combines the provider's namespace with the navigator and keyword that
			// InitializeComponent loaded onto the form from resources.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void SaveButtonClick(object sender, EventArgs e)
		{
			// A connection that was never saved has no entry to overwrite, so Save falls back to
			// Save As.
			if (dataConnectionBuilder.LibraryItem == null)
			{
				SaveAs();
				return;
			}
			InternalLibraryManager libraryManager = this.executionContext.GetService<LibraryManager>().InternalLibraryManager;
			LibraryEntry libraryEntry = libraryManager.GetEntry(this.dataConnectionBuilder.LibraryItem.Id, LibraryEntry.Fields.Title);
			// The entry is loaded with its title, which the error message uses, and it takes the
			// edited description before the link is saved over it.
			libraryEntry.Description = this.dataConnectionBuilder.SettingsBuilder.Description;

			ScriptTrustService scriptTrustService = this.executionContext.GetService<ScriptTrustService>();
			try
			{
				DataConnectionLink dataConnectionLink = this.dataConnectionBuilder.SettingsBuilder.DataConnectionLinkBuilder.Build();
				LibraryEntry newLibraryEntry = dataConnectionLink.SaveToLibrary(libraryManager, scriptTrustService, libraryEntry);
				this.dataConnectionBuilder.LibraryItem = new DataAccessLibraryItem(newLibraryEntry);
				DataAccessLogging.LogModifyDataConnection(this.executionContext, dataConnectionLink.DataSource.DataSourceLink, dataConnectionLink.DataSource.LibraryItem, dataConnectionBuilder.LibraryItem);
			}
			catch (LibraryException exception)
			{
				ErrorDialog.ShowDialog(this, Text, Localization.Format(Resources.LibraryCouldNotPublish, libraryEntry.Title), exception);
				// This keeps the dialog open after a failed publish so the edits are not lost.
				this.DialogResult = DialogResult.None;
			}
			// UpdateControl runs after both success and failure, so the path shown follows the
			// builder's current item.
			UpdateControl();
		}
	}
}
