/*
 * Edits an existing ActionControl through a modal dialog. The user picks one of four action kinds
 * in a list view, and each kind is tied to an editor control that sits in a shared panel. The user
 * also sets a label, a view mode and an optional image. The constructor builds the editors, fills
 * the list and then loads the control's current settings. Every change event goes to
 * UpdateUserInterface, which enables OK only when the visible editor is valid and the label or
 * image the view mode needs is present. On OK, all four action references are cleared and then
 * only the one for the selected kind is assigned.
 */
namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.ActionLinks;
	using Elteno.Dxp.Application.Export.PreparedExportReport;
	using Elteno.Dxp.Application.HtmlTextAreaControls;
	using Elteno.Dxp.Application.Scripting;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Data.DataFunctions;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	using Elteno.Dxp.Forms.Data.ExternalFunctions;
	using Elteno.Dxp.Forms.Framework.Scripting;
	using Elteno.Dxp.Forms.Visuals.ActionLinks;

	/// <summary>
	/// A user interface for inserting an action control.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class ActionControlDialog : Form
    {
		#region Inner type: ListItem
		/// <summary>
		/// Ties one list view entry's text, tooltip and image key to its action kind and to the
		/// editor control shown while that entry is selected; an instance is stored in the
		/// ListViewItem.Tag.
		/// </summary>
		private class ListItem
		{
			private readonly string imageKey;
			private readonly Control implementationControl;
			private readonly string text;
			private readonly string tooltip;
			private readonly InsertType type;

			public ListItem(string text, string tooltip, string imageKey, InsertType type , Control implementationControl)
			{
				this.text = text;
				this.tooltip = tooltip;
				this.imageKey = imageKey;
				this.type = type;
				this.implementationControl = implementationControl;
			}

			public string ImageKey
			{
				get { return this.imageKey; }
			}

			public Control ImplementationControl
			{
				get { return this.implementationControl; }
			}

			public string Text
			{
				get { return this.text; }
			}

			public string Tooltip
			{
				get { return this.tooltip; }
			}

			public InsertType Type
			{
				get { return this.type; }
			}
		}
		#endregion

		#region Inner type: InsertType
		/// <summary>
		/// The list order does not come from this enum; it follows the order of the items list
		/// built in the constructor.
		/// </summary>
		private enum InsertType
		{
			ActionLink,
			Script,
			DataFunction,
			Report,
		}
		#endregion

		private readonly ActionLinksControl actionLinkControl;
		private readonly ActionControl control;
		private readonly DataFunctionSelectorControl dataFunctionSelectorControl;
		private readonly ScriptSelectorControl scriptSelectorControl;
		private readonly ReportSelectorControl reportSelectorControl;
		/// <summary>
		/// Set once in the constructor from the license check; when false, the script entry shows a
		/// message label, and UpdateUserInterface keeps OK disabled for scripts.
		/// </summary>
		private readonly bool scriptSupportEnabled;
		/// <summary>
		/// Starts as the control's existing image, is replaced by a successful browse, is written
		/// back only in Image view mode, and is disposed in Dispose.
		/// </summary>
		private SfImage selectedImage;
		private ImageList typeListImageList;

		public ActionControlDialog(ActionControl control) : this() 
		{
			this.control = control;

			// These fresh GUID strings serve only as distinct image keys that link each ListItem
			// to its icon in typeListImageList; they are never shown.
			string actionLinks = Guid.NewGuid().ToString();
			string script = Guid.NewGuid().ToString();
			string dataFunction = Guid.NewGuid().ToString();
			string reports = Guid.NewGuid().ToString();

			this.typeListImageList = new ImageList
			{
				ImageSize = new System.Drawing.Size(32, 32),
				TransparentColor = System.Drawing.Color.Transparent,
				ColorDepth = ColorDepth.Depth32Bit
			};
			this.typeListImageList.Images.Add(actionLinks, Properties.Resources.Actions);
			this.typeListImageList.Images.Add(script, Properties.Resources.ActionControlDialogScript);
			this.typeListImageList.Images.Add(dataFunction, Properties.Resources.DataFunction);
			this.typeListImageList.Images.Add(reports, Properties.Resources.ExportToPDFLarge);

			this.typeListView.LargeImageList = this.typeListImageList;

			// Set up the different controls that get shown depending on the type chosen
			this.actionLinkControl = new ActionLinksControl(this.control.Context.GetAncestor<HtmlTextArea>().ActionLinks);
			this.actionLinkControl.ContentChanged += ActionLinkControlContentChanged;
			this.actionLinkControl.SubscribeAccept += ActionLinkControlSubscribeAccept;
			this.actionLinkControl.UnsubscribeAccept += ActionLinkControlUnsubscribeAccept;

			// The script, data function and report editors draw on the owning Document, while the
			// action link editor above works on the enclosing HtmlTextArea's ActionLinks
			// collection.
			Document document = this.control.Context.GetAncestor<Document>();
			this.scriptSelectorControl = new ScriptSelectorControl(document.ScriptManager, ScriptLanguage.DefaultIronPythonVersion);
			this.scriptSelectorControl.ConfigurationChanged += ScriptSelectorControlConfigurationChanged;

			this.dataFunctionSelectorControl = new DataFunctionSelectorControl(document.Data);
			this.dataFunctionSelectorControl.ConfigurationChanged += DataFunctionSelectorControlConfigurationChanged;

			this.reportSelectorControl = new ReportSelectorControl(document.PreparedExportReports);
			this.reportSelectorControl.ReportChanged += (sender, args) => this.UpdateUserInterface();

			this.viewPanel.Controls.Add(this.actionLinkControl);
			this.viewPanel.Controls.Add(this.scriptSelectorControl);
			this.viewPanel.Controls.Add(this.dataFunctionSelectorControl);
			this.viewPanel.Controls.Add(this.reportSelectorControl);
	     
			// Hides the four editors added so far; TypeListViewSelectedIndexChanged later shows
			// only the one whose entry is selected.
			foreach (Control child in this.viewPanel.Controls)
			{
				child.Visible = false;
			}

			// Now set up the various choices of actions:
			var items = new List<ListItem>();

			// Entries are listed as action link, report, script, data function, so index 0, which
			// is selected further down, is the action link entry.
			var actionLinkItem = new ListItem(
			Properties.Resources.InsertLinkTypeActionLink, Properties.Resources.InsertLinkTypeActionLinkTooltip, actionLinks,
			InsertType.ActionLink, this.actionLinkControl);
			items.Add(actionLinkItem);

			var reportItem = new ListItem(
			Properties.Resources.ActionControlDialogReportTitle, Properties.Resources.ActionControlDialogReportTooltip, reports, 
			InsertType.Report, this.reportSelectorControl);
			items.Add(reportItem);

			LicenseManager licenseManager = this.control.Context.GetService<LicenseManager>();
			ScriptService scriptService = this.control.Context.GetService<ScriptService>();
            this.scriptSupportEnabled = scriptService.MayAuthorPython(licenseManager);
			Control scriptControl;
			if (this.scriptSupportEnabled)
			{
				scriptControl = this.scriptSelectorControl;
			}
			else
			{
				// When scripting may not be authored, this centered message label stands in as the
				// script entry's panel content instead of the script editor.
				var disabledLabel = new Label();
				disabledLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
				disabledLabel.Text = Properties.Resources.ScriptSupportDisabledMessage;

				this.viewPanel.Controls.Add(disabledLabel);
				scriptControl = disabledLabel;
			}

			var scriptItem = new ListItem(Properties.Resources.ActionControlDialogScriptTitle,
				Properties.Resources.ActionControlDialogScriptTooltip, 
				script, InsertType.Script, scriptControl);
			items.Add(scriptItem);	

			var dataFunctionItem = new ListItem(
				Elteno.Dxp.Framework.Properties.Resources.DataFunction ,
				Properties.Resources.ActionControlDialogDataFunctionTooltip,
				dataFunction,
			InsertType.DataFunction, this.dataFunctionSelectorControl);
			items.Add(dataFunctionItem);

			// Fill docking makes each editor take the whole viewPanel, and the Tag lets
			// SelectedItem recover the ListItem from the selected ListViewItem.
			foreach (ListItem listItem in items)
			{
				// Adjust size of child control when it is added to the surrounding panel.
				listItem.ImplementationControl.Dock = DockStyle.Fill;

				ListViewItem item = this.typeListView.Items.Add(listItem.Text);
				item.ToolTipText = listItem.Tooltip;
				item.ImageKey = listItem.ImageKey;
				item.Tag = listItem;
			}

			// Action link is the default kind; the block at the end of the constructor moves the
			// selection if the control already has an action.
			this.typeListView.SelectedIndices.Add(0);

			this.descriptionTextBox.Text = this.control.Label;

			// An existing image has no file path, so the box shows a fixed resource text in place
			// of one.
			this.selectedImage = this.control.Image;
            if (this.selectedImage != null)
                this.imageTextBox.Text = Properties.Resources.ActionControlDialogEmbeddedImage;

			// Fill in the drop-down menu showing the available view modes and preselect
			// the current one.
			this.viewModeComboBox.DisplayMember = "DisplayName";
			// Preselects the mode equal to the control's current ViewMode; if none matches,
			// SelectedIndex stays -1 and the fallback below applies.
			foreach (ActionControlViewMode viewMode in ActionControlViewMode.GetViewModes())
			{
				int itemIndex = this.viewModeComboBox.Items.Add(viewMode);
				if (this.control.ViewMode == viewMode)
				{
					this.viewModeComboBox.SelectedIndex = itemIndex;
				}
			}

			// If the view mode is somehow invalid, make sure we have *some* view mode selected.
			if (this.viewModeComboBox.SelectedIndex == -1)
			{
				this.viewModeComboBox.SelectedIndex = 0;
			}

			// Finally, select the type of the existing action and show its settings.
			if (this.control.ScriptApplication != null)
			{
				// The checks run in the order script, action link, data function, report, so if
				// several references are set, only the first one found is shown.
				this.SelectLinkType(InsertType.Script);
				if (this.control.ScriptApplication.ManagedScriptReference != null)
				{
					// Restores both the chosen script and its saved argument values into the
					// script editor.
					this.scriptSelectorControl.SetActiveManagedScript(
						this.control.ScriptApplication.ManagedScriptReference,
						this.control.ScriptApplication.GetArguments());
				}
			}
			else if (this.control.ActionLinkReference != null)
			{
				this.SelectLinkType(InsertType.ActionLink);
				this.actionLinkControl.ActionLink = this.control.ActionLinkReference;
			}
			else if (this.control.DataFunctionReference != null)
			{
				this.SelectLinkType(InsertType.DataFunction);
				this.dataFunctionSelectorControl.DataFunction = this.control.DataFunctionReference;
			}
			else if (this.control.ReportReference != null)
			{
				this.SelectLinkType(InsertType.Report);
				this.reportSelectorControl.Report = this.control.ReportReference;
			}
		}

		/// <summary>
		/// Runs only through this() in the public constructor, so the designer controls exist
		/// before the constructor body uses them.
		/// </summary>
		private ActionControlDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Returns the type of action to insert.
		/// </summary>
		private ListItem SelectedItem
		{
			// Returns null while nothing is selected, for example right after SelectLinkType
			// clears the selection, so callers check for null first.
			get
			{
				if (this.typeListView.SelectedItems.Count > 0)
				{
					return (ListItem) this.typeListView.SelectedItems[0].Tag;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the currently selected view mode.
		/// </summary>
		private ActionControlViewMode SelectedViewMode
		{
			// Returns null when no item is selected in the combo box.
			get { return this.viewModeComboBox.SelectedItem as ActionControlViewMode; }
		}

		/// <summary>
		/// Detaches the handlers added in the constructor and disposes the chosen image and the
		/// icon list before the designer components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.actionLinkControl != null)
				{
					this.actionLinkControl.ContentChanged -= ActionLinkControlContentChanged;
					this.actionLinkControl.SubscribeAccept -= ActionLinkControlSubscribeAccept;
					this.actionLinkControl.UnsubscribeAccept -= ActionLinkControlUnsubscribeAccept;
				}

				if (this.scriptSelectorControl != null)
				{
					this.scriptSelectorControl.ConfigurationChanged -= ScriptSelectorControlConfigurationChanged;
				}

				if (this.selectedImage != null)
				{
					this.selectedImage.Dispose();
					this.selectedImage = null;
				}

				if (this.typeListImageList != null)
				{
					this.typeListImageList.Dispose();
					this.typeListImageList = null;
				}

				if (this.components != null)
				{
					this.components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		private void ActionLinkControlContentChanged(object sender, EventArgs e)
		{
			this.UpdateUserInterface();
		}

		/// <summary>
		/// While the action link editor asks for it, Enter no longer triggers OK; the handler below
		/// restores okButton as the accept button.
		/// </summary>
		private void ActionLinkControlSubscribeAccept(object sender, EventArgs e)
		{
			this.AcceptButton = null;
		}

		private void ActionLinkControlUnsubscribeAccept(object sender, EventArgs e)
		{
			this.AcceptButton = this.okButton;
		}

		private void BrowseImageButtonClick(object sender, EventArgs e)
		{			
			// A cancelled dialog or a file that cannot be loaded as an image leaves the previous
			// image and path text as they were.
			if (this.openFileDialog.ShowDialog(MainForm.Current) != DialogResult.OK) return;
			string filePath = this.openFileDialog.FileName;
			SfImage img;
			Exception ex;
			if (!SfImage.TryCreateFromFile(filePath, out img, out ex)) return;				
			this.selectedImage = img;
			this.imageTextBox.Text = filePath;				
			this.UpdateUserInterface();
		}

		private void DataFunctionSelectorControlConfigurationChanged(object sender, EventArgs e)
		{
			this.UpdateUserInterface();
		}

		private void DescriptionTextBoxTextChanged(object sender, EventArgs e)
		{
			this.UpdateUserInterface();
		}

		/// <summary>
		/// Uses the help namespace, navigator and keyword that the designer loaded from resources
		/// into helpProvider1.
		/// </summary>
		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider1.HelpNamespace, this.helpProvider1.GetHelpNavigator(this), this.helpProvider1.GetHelpKeyword(this));
		}

		private void InsertLinkFormLoad(object sender, EventArgs e)
		{
			this.UpdateUserInterface();
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			if (this.SelectedItem == null)
			{
				return;
			}

			// A control that is no longer attached is left untouched, and the dialog returns
			// Ignore instead of OK.
			if (!this.control.IsAttached)
			{
				this.DialogResult = DialogResult.Ignore;
				return;
			}

			this.control.Label = this.descriptionTextBox.Text;
			this.control.ViewMode = this.SelectedViewMode;

			// In other view modes the control keeps whatever image it had before.
			if (this.control.ViewMode == ActionControlViewMode.Image)
			{
				this.control.Image = this.selectedImage;
			}

			// Clearing all four references first ensures that only the one assigned below remains
			// set.
			this.control.ScriptApplication = null;
			this.control.ActionLinkReference = null;
			this.control.ReportReference = null;
			this.control.DataFunctionReference = null;
			switch (this.SelectedItem.Type)
			{
				case InsertType.ActionLink:
					this.control.ActionLinkReference = this.actionLinkControl.ActionLink;
				break;
				case InsertType.Script:
					// With no script chosen, ScriptApplication stays null after the clearing
					// above.
					ManagedScriptDefinition script = this.scriptSelectorControl.ManagedScript;
					if (script != null)
					{
						var application = new ManagedScript();
						// Builds one argument per parameter of the script definition, with its
						// value taken from the editor's current input.
						foreach (ScriptParameter parameter in script.ScriptDefinition.Parameters)
						{
							application.AddArgument(parameter.Name, this.scriptSelectorControl.CreateManagedScriptArgumentValue(parameter));
						}
						application.ManagedScriptReference = script;
						this.control.ScriptApplication = application;
					}
				break;
				case InsertType.DataFunction:
					this.control.DataFunctionReference = this.dataFunctionSelectorControl.DataFunction;
				break;
				case InsertType.Report:
					this.control.ReportReference = this.reportSelectorControl.Report;
				break;
			}
		}

		private void ScriptSelectorControlConfigurationChanged(object sender, EventArgs e)
		{
			this.UpdateUserInterface();
		}

		/// <summary>
		/// Clears the selection and then selects each entry of the given kind; when the list raises
		/// SelectedIndexChanged, the editors are swapped.
		/// </summary>
		private void SelectLinkType(InsertType insertType)
		{
			this.typeListView.SelectedIndices.Clear();
			foreach (ListViewItem listItem in this.typeListView.Items)
			{
				if (((ListItem)listItem.Tag).Type == insertType)
				{
					this.typeListView.SelectedIndices.Add(listItem.Index);
				}
			}
		}

		private void TypeListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.SelectedItem == null)
			{
				return;
			}

			// Each editor is visible and enabled only when its entry's kind matches the selected
			// one, so only one editor in viewPanel is active at a time.
			foreach (ListViewItem item in this.typeListView.Items)
			{
				var itemData = (ListItem) item.Tag;
				itemData.ImplementationControl.Visible = this.SelectedItem.Type == itemData.Type;
				itemData.ImplementationControl.Enabled = itemData.ImplementationControl.Visible;
			}

			this.UpdateUserInterface();
		}

		/// <summary>
		/// Recomputes whether OK is enabled from the selected kind, its editor's IsValid, and the
		/// label or image that the view mode needs.
		/// </summary>
		private void UpdateUserInterface()
		{
			this.textTooltipPanel.Enabled = this.SelectedItem != null;
			this.viewPanel.Enabled = this.SelectedItem != null;
			if (this.SelectedItem == null)
			{
				this.okButton.Enabled = false;
				return;
			}

			ActionControlViewMode viewMode = this.SelectedViewMode;
			if (viewMode == null)
			{
				this.okButton.Enabled = false;
				return;
			}

			switch (this.SelectedItem.Type)
			{
				case InsertType.ActionLink:
					// Selecting the action link kind with no link yet adds a new ActionLink to the
					// text area's collection at that moment and gives it to the editor.
					if (this.actionLinkControl.ActionLink == null)
					{
						ActionLink actionLink = this.control.Context.GetAncestor<HtmlTextArea>().ActionLinks.AddNew();
						this.actionLinkControl.ActionLink = actionLink;
					}
					this.okButton.Enabled = this.actionLinkControl.IsValid;
				break;
				case InsertType.Script:
					this.okButton.Enabled = this.scriptSupportEnabled && this.scriptSelectorControl.IsValid;
				break;
				case InsertType.DataFunction:
					this.okButton.Enabled = this.dataFunctionSelectorControl.IsValid;
				break;
				case InsertType.Report:
					this.okButton.Enabled = this.reportSelectorControl.IsValid;
				break;		
				default:
					throw new EnumNotImplementedException<InsertType>(this.SelectedItem.Type);
			}

			// For example, Image mode with no image chosen, or any other mode with a label of only
			// spaces (trimmed to ""), leaves OK disabled.
			if (viewMode == ActionControlViewMode.Image)
			{
				this.okButton.Enabled &= this.selectedImage != null;
			}
			else
			{
				this.okButton.Enabled &= !string.IsNullOrEmpty(this.descriptionTextBox.Text.Trim());
			}
		}

		private void ViewModeComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			ActionControlViewMode viewMode = this.SelectedViewMode;
			// Only the Image view mode can use a browsed file, so the browse button is enabled for
			// that mode alone.
			if ( viewMode != null && viewMode == ActionControlViewMode.Image)
			{
				this.browseImageButton.Enabled = true;
			}
			else
			{
				this.browseImageButton.Enabled = false;
			}
			this.UpdateUserInterface();
		}
	}
}
