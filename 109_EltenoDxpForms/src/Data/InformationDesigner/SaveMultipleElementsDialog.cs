/*
 * Asks the user for one folder in which several elements are saved. The tree shows folders and
 * columns. The constructor starts from the folder recorded in SavePreferences when the cache
 * returns exactly one element for its id, and otherwise from the cache root. It keeps that folder
 * in a cached reference that Folder reads. Save is enabled only while a folder is selected;
 * clicking it stores that folder in the reference, records it as last used and closes with OK.
 */
using Elteno.Dxp.Application.Extension;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Dialog for choosing the folder in which several elements are saved
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SaveMultipleElementsDialog : Form
	{
		/// <summary>
		/// Holds the starting folder until Save replaces it. Folder returns whatever the reference
		/// holds, so a canceled dialog still reports the starting folder.
		/// </summary>
		private CachedItemReference<CachedFolderElement> folder;
		private readonly PreferenceManager preferenceManager;
		private IContainer components;
		private InfoTreeControl infoTree;
		private ErrorProvider generalErrorProvider;
		private Button cancelButton;
		private Button saveButton;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		private Label placeColumnsInLabel;

        /// <summary>
        /// Constructor
        /// </summary>
		public SaveMultipleElementsDialog(DesignerForm controller) : this()
		{
            var view = new SearchView(controller.Cache, new[] { ElementType.Folder, ElementType.Column });
			infoTree.Initiate(controller, view, true);
			infoTree.ShowInfoTreeBorder = true;
			CachedFolderElement selectFolder = null;

            preferenceManager = controller.Manager.GetService<PreferenceManager>();
            SavePreferences savePreference = preferenceManager.GetPreference<SavePreferences>();
			// Guid.Empty means nothing has been recorded. An id that does not resolve to exactly
			// one cached element falls back to the root.
			if (savePreference.LastSavedToFolderId != Guid.Empty)
			{
				var folders = controller.Cache.GetCachedElements(new[] { savePreference.LastSavedToFolderId });
				if (folders.Count == 1)
				{
					selectFolder = (CachedFolderElement)folders[0];
				}
			}
			if (selectFolder == null)
			{
				selectFolder = controller.Cache.Root;
			}
			folder = new CachedItemReference<CachedFolderElement>(selectFolder);

			infoTree.ExpandTo(selectFolder);
			UpdateOnSelectedNodeChanged();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (folder != null)
				{
					((IDisposable)folder).Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private SaveMultipleElementsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The selected folder
		/// </summary>
		public CachedFolderElement Folder
		{
			get { return folder.Value; }
		}

		private void saveButton_Click(object sender, System.EventArgs e)
		{
			// SelectedNode is not null here, because UpdateOnSelectedNodeChanged disables Save
			// whenever no folder is selected.
			folder.Value = SelectedNode;
            SavePreferences prefs = preferenceManager.GetPreference<SavePreferences>();
			prefs.LastSavedToFolderId = Folder.Id;
			prefs.Save();
			DialogResult = DialogResult.OK;
			Close();
		}

		private void helpButton_Click(object sender, System.EventArgs e) 
		{
			// The window title decides the help topic: when it equals the import dialog title, a
			// fixed keyword is used; otherwise the provider's keyword is used.
			if (Text.CompareTo(Elteno.Dxp.Forms.Properties.Resources.ImportIMFolderDialogTitle) == 0)
			{
				Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this),  "401008");
			}
			else
			{
				Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this),  helpProvider.GetHelpKeyword(this));			
			}
		}

		private CachedFolderElement SelectedNode
		{
			get
			{
				// Only the first selected item counts. The as cast gives null when that item is
				// not a folder, and UpdateOnSelectedNodeChanged treats null as having no valid
				// selection.
				foreach (CachedItem item in infoTree.SelectedNodes)
				{
					return item as CachedFolderElement;
				}
				return null;
			}
		}

		private void UpdateOnSelectedNodeChanged()
		{
			// Without a folder, the error icon is shown at the tree's top-right and Save is
			// disabled. An empty message clears the icon again.
			if (SelectedNode == null || SelectedNode.ElementType == ElementType.Column)
			{
				generalErrorProvider.SetIconAlignment(infoTree, ErrorIconAlignment.TopRight);
				generalErrorProvider.SetError(this.infoTree, Elteno.Dxp.Forms.Properties.Resources.IsMultipleColumnsSelectedWrongType);
				
				saveButton.Enabled = false;
			}
			else
			{
				generalErrorProvider.SetError(this.infoTree, "");
				saveButton.Enabled = true;
			}
		}

		private void infoTree_SelectedNodeChanged(object sender, EventArgs e)
		{
			UpdateOnSelectedNodeChanged();
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SaveMultipleElementsDialog));
			this.cancelButton = new Button();
			this.generalErrorProvider = new ErrorProvider(this.components);
			this.saveButton = new Button();
			this.helpButton = new Button();
			this.helpProvider = new DxpHelpProvider();
			this.infoTree = new InfoTreeControl();
			this.placeColumnsInLabel = new Label();
			((ISupportInitialize)this.generalErrorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// generalErrorProvider
			// 
			this.generalErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.generalErrorProvider.ContainerControl = this;
			this.generalErrorProvider.SetIconAlignment(this.infoTree, (ErrorIconAlignment)resources.GetObject("infoTree.IconAlignment"));
			// 
			// infoTree
			// 
			resources.ApplyResources(this.infoTree, "infoTree");
			this.infoTree.Name = "infoTree";
			this.infoTree.IsInSaveDialog = true;
			this.infoTree.SelectedNodesChanged += new EventHandler(this.infoTree_SelectedNodeChanged);
			// 
			// saveButton
			// 
			resources.ApplyResources(this.saveButton, "saveButton");
			this.saveButton.DialogResult = DialogResult.OK;
			this.saveButton.Name = "saveButton";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new EventHandler(this.saveButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.helpButton_Click);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// placeColumnsInLabel
			// 
			resources.ApplyResources(this.placeColumnsInLabel, "placeColumnsInLabel");
			this.placeColumnsInLabel.Name = "placeColumnsInLabel";
			// 
			// SaveMultipleElementsDialog
			// 
			this.AcceptButton = this.saveButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.placeColumnsInLabel);
			this.Controls.Add(this.infoTree);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.helpButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SaveMultipleElementsDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			((ISupportInitialize)this.generalErrorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
