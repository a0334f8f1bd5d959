/*
 * Lets the user edit a plot action as one of three kinds: an action link, a managed script or a
 * data function. The constructor builds one panel control per kind and stores each, with its list
 * text and image, in a ListItem held in the Tag of a list view entry. It then selects the kind the
 * model already holds. Choosing an entry shows only that entry's control, and UpdateUserInterface
 * enables OK from that control's validity. OkButtonClick writes the chosen kind and the
 * description into the model and clears the other two kinds, so at most one of them stays set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Elteno.Dxp.Forms.Framework.Scripting;
using Elteno.Dxp.Forms.Visuals.ActionLinks;
using Elteno.Dxp.Internal.Utilities;
using ActionLink = Elteno.Dxp.Application.ActionLinks.ActionLink;
using ManagedScript = Elteno.Dxp.Application.Scripting.ManagedScript;
using ManagedScriptDefinition = Elteno.Dxp.Application.Scripting.ManagedScriptDefinition;
using ScriptLanguage = Elteno.Dxp.Application.Scripting.ScriptLanguage;
using ScriptParameter = Elteno.Dxp.Application.Scripting.ScriptParameter;
using ScriptService = Elteno.Dxp.Application.Scripting.ScriptService;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
	/// <summary>
	/// A dialog to insert action links.
	/// </summary>
	internal partial class PlotActionDialog : Form
	{
		/// <summary>
		/// Each value has one ListItem and one case in both switches; a value without a case in
		/// UpdateUserInterface throws.
		/// </summary>
		private enum InsertType
		{ 
			ActionLink,
			Script,
            DataFunction
		}

        private readonly ActionLinksControl actionLinkControl;
		private readonly PlotAction model;
        private readonly DataFunctionSelectorControl dataFunctionSelectorControl;
        private readonly ScriptSelectorControl scriptSelectorControl;
		/// <summary>
		/// Set once from the license check in the constructor and checked again when OK is enabled
		/// for the script kind.
		/// </summary>
		private readonly bool scriptSupportEnabled;
		/// <summary>
		/// Keys are the per-instance GUID strings made in the constructor; the same strings become
		/// the ListItem image keys.
		/// </summary>
		private readonly ImageList typeListImageList;

		private Image selectedImage;

        /// <summary>
        /// Only builds the designer controls; the public constructor chains here so they exist
        /// before it uses them.
        /// </summary>
        private PlotActionDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Displays the dialog.
		/// </summary>
		/// <param name="model">The plot action to edit.</param>
        public PlotActionDialog(PlotAction model) : this()
		{
			this.model = model;

			// Fresh GUIDs serve only as image keys, so they cannot collide with other keys; each
			// is passed to both the image list and its ListItem.
			string actionLinksId = Guid.NewGuid().ToString();
			string scriptId = Guid.NewGuid().ToString();
			string dataFunctionId = Guid.NewGuid().ToString();

			typeListImageList = new ImageList();
			typeListImageList.ImageSize = new Size(32, 32);
			typeListImageList.TransparentColor = Color.Transparent;
			typeListImageList.ColorDepth = ColorDepth.Depth32Bit;

			// Extract the images from the resource file to use as they are needed
			typeListImageList.Images.Add(actionLinksId, Resources.Actions);
			typeListImageList.Images.Add(scriptId, Resources.ActionControlDialogScript);
			typeListImageList.Images.Add(dataFunctionId, Resources.DataFunction);

			// Assigned before any items are added, so each item's ImageKey resolves against this
			// list.
			typeListView.LargeImageList = typeListImageList;
			
			// Create the insert link
            actionLinkControl = new ActionLinksControl(model);
            // ContentChanged re-runs the OK check; the accept events let the link control take
            // over the Enter key while it needs it.
            actionLinkControl.ContentChanged += ActionLinkControlContentChanged;
            actionLinkControl.SubscribeAccept += ActionLinkControlSubscribeAccept;
            actionLinkControl.UnsubscribeAccept += ActionLinkControlUnsubscribeAccept;

			// Create the script control
            scriptSelectorControl = new ScriptSelectorControl(model.Context.GetService<Elteno.Dxp.Application.Document>().ScriptManager, ScriptLanguage.DefaultIronPythonVersion);
			scriptSelectorControl.ConfigurationChanged += ScriptSelectorControlConfigurationChanged;

            dataFunctionSelectorControl = new DataFunctionSelectorControl(model.Context.GetService<DataManager>());
            dataFunctionSelectorControl.ConfigurationChanged += DataFunctionSelectorControlConfigurationChanged;

            viewPanel.Controls.Add(actionLinkControl);
			viewPanel.Controls.Add(scriptSelectorControl);
            viewPanel.Controls.Add(dataFunctionSelectorControl);

			// Starts with every kind hidden; TypeListViewSelectedIndexChanged shows only the
			// selected one.
			foreach (Control control in viewPanel.Controls)
			{
				control.Visible = false;
			}

			List<ListItem> listItems = new List<ListItem>();

			// Add the 'Insert Link' type
			ListItem actionLinkItem = new ListItem(Resources.InsertLinkTypeActionLink, Resources.InsertLinkTypeActionLinkTooltip, actionLinksId, InsertType.ActionLink, actionLinkControl);
			listItems.Add(actionLinkItem);

			LicenseManager licenseManager = model.Context.GetService<LicenseManager>();
			ScriptService scriptService = model.Context.GetService<ScriptService>();

			// If the license does not allow Python authoring, a centered message label replaces
			// the selector as the script kind's control, and OK stays disabled for that kind.
			scriptSupportEnabled = scriptService.MayAuthorPython(licenseManager);
			Control scriptControl;
			if (scriptSupportEnabled)
			{
                scriptControl = scriptSelectorControl;
			}
			else
			{
				Label label = new Label();
				label.TextAlign = ContentAlignment.MiddleCenter;
				label.Text = Resources.ScriptSupportDisabledMessage;
				// Added after the hiding loop above, so its visibility is set only by the
				// selection handler.
				this.viewPanel.Controls.Add(label);

                scriptControl = label;
			}

			// Add the 'Insert Script' type 
            ListItem scriptItem = new ListItem(Resources.ActionControlDialogScriptTitle, Resources.ActionControlDialogScriptTooltip, scriptId, InsertType.Script, scriptControl);
			listItems.Add(scriptItem);

            ListItem dataFunctionItem = new ListItem(Elteno.Dxp.Framework.Properties.Resources.DataFunction, Resources.ActionControlDialogDataFunctionTooltip, dataFunctionId, InsertType.DataFunction, dataFunctionSelectorControl);
            listItems.Add(dataFunctionItem);

			// Add all to the list view
			foreach (ListItem item in listItems)
			{
				// Fill docking makes every kind's control take the whole view panel; only one is
				// visible at a time.
				item.ImplementationControl.Dock = DockStyle.Fill;
				ListViewItem listItem = typeListView.Items.Add(item.Text);
				listItem.ToolTipText = item.Tooltip;
				listItem.ImageKey = item.ImageKey;
				listItem.Tag = item;
			}

			// Select the first type
            typeListView.SelectedIndices.Add(0);

            descriptionTextBox.Text = this.model.Description;

			if (this.model.ScriptApplication != null)
			{
				SelectLinkType(InsertType.Script);

				if (this.model.ScriptApplication.ManagedScriptReference != null)
				{
					// Restores the chosen script together with its saved argument values.
					scriptSelectorControl.SetActiveManagedScript(this.model.ScriptApplication.ManagedScriptReference, this.model.ScriptApplication.GetArguments());
				}
			}
			else if (this.model.ActionLink != null)
			{
				SelectLinkType(InsertType.ActionLink);
				// Assigned after the type is selected, so the model's link replaces any empty link
				// the control may hold.
				actionLinkControl.ActionLink = this.model.ActionLink;
			}
			else if (this.model.DataFunctionReference != null)
			{
				SelectLinkType(InsertType.DataFunction);
                dataFunctionSelectorControl.DataFunction = this.model.DataFunctionReference;
			}
		}

		/// <summary>
		/// Immutable record tying a list entry to its kind and to the control shown for it.
		/// </summary>
		private class ListItem
		{
			private readonly string imageKey;
			private readonly Control implementationControl;
			private readonly string text;
			private readonly string tooltip;
			private readonly InsertType type;

			public ListItem(string text, string tooltip, string imageKey, InsertType type, Control implementationControl)
			{
				this.text = text;
				this.tooltip = tooltip;
				this.imageKey = imageKey;
				this.type = type;
				this.implementationControl = implementationControl;
			}

			public string ImageKey
			{
				get
				{
					return imageKey;
				}
			}

			public Control ImplementationControl
			{
				get
				{
					return implementationControl;
				}
			}

			public string Text
			{
				get
				{
					return text;
				}
			}

			public string Tooltip
			{
				get
				{
					return tooltip;
				}
			}

			public InsertType Type
			{
				get
				{
					return type;
				}
			}
		}

		/// <summary>
		/// Null when nothing is selected; MultiSelect is off, so there is at most one item.
		/// </summary>
		private ListItem SelectedItem
		{
			get
			{
				if (typeListView.SelectedItems.Count > 0)
				{
					return (ListItem)typeListView.SelectedItems[0].Tag;
				}
				return null;
			}
		}


		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">
		///		True if disposing managed resources.<para/>
		///		False if finalizing managed resources.
		///	</param>
		protected override void Dispose(bool disposing)
		{
			// Unhooks the handlers that the constructor attached to the action link and script
			// controls, then disposes the designer components.
			if (disposing)
			{
				if (actionLinkControl != null)
				{
					actionLinkControl.ContentChanged -= ActionLinkControlContentChanged;
                    actionLinkControl.SubscribeAccept -= ActionLinkControlSubscribeAccept;
                    actionLinkControl.UnsubscribeAccept -= ActionLinkControlUnsubscribeAccept;
				}

				if (scriptSelectorControl != null)
				{
					scriptSelectorControl.ConfigurationChanged -= ScriptSelectorControlConfigurationChanged;
				}

				if (selectedImage != null)
				{
					selectedImage.Dispose();
					selectedImage = null;
				}

				// Dispose of managed resources
				if (components != null)
				{
					components.Dispose();
				}
			}

			// Dispose of unmanaged resources
			base.Dispose(disposing);
		}

		private void ActionLinkControlContentChanged(object sender, EventArgs e)
		{
			UpdateUserInterface();
		}

        private void ActionLinkControlSubscribeAccept(object sender, EventArgs e)
		{
			// Clearing AcceptButton lets Enter reach the action link control instead of closing
			// the dialog; UnsubscribeAccept restores it.
			AcceptButton = null;
		}

        private void ActionLinkControlUnsubscribeAccept(object sender, EventArgs e)
		{
			AcceptButton = okButton;
		}

        private void DataFunctionSelectorControlConfigurationChanged(object sender, EventArgs e)
        {
            UpdateUserInterface();
        }

		private void HelpButtonClick(object sender, EventArgs e)
		{
			// Uses the namespace, navigator and keyword loaded into the help provider from the
			// form's resources.
			Help.ShowHelp(this, helpProvider1.HelpNamespace, helpProvider1.GetHelpNavigator(this), helpProvider1.GetHelpKeyword(this));
		}

		private void InsertLinkFormLoad(object sender, EventArgs e)
		{
			// Sets the initial enabled state of the view panel and the OK button once the form
			// loads.
			UpdateUserInterface();
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// With no selection the model is left untouched, although the button's DialogResult
			// still closes the dialog with OK.
			if (this.SelectedItem == null)
			{
				return;
			}

			if (!this.model.IsAttached)
			{
				// A detached model is not written; the Ignore result tells the caller that nothing
				// was applied.
				this.DialogResult = DialogResult.Ignore;
				return;
			}

			// The description is saved whatever kind is chosen.
			model.Description = descriptionTextBox.Text;

			switch (this.SelectedItem.Type)
			{
				// Each case nulls the other two kinds, so the model keeps only the chosen one.
				case InsertType.ActionLink:
					model.ScriptApplication = null;
                    model.DataFunctionReference = null;
					model.ActionLink = actionLinkControl.ActionLink;
					break;
				case InsertType.Script:
					model.ActionLink = null;
                    model.DataFunctionReference = null;

					ManagedScriptDefinition selectedScript = scriptSelectorControl.ManagedScript;

					// No script chosen: the script is cleared and the action is disabled instead
					// of keeping a stale script.
					if (selectedScript == null)
					{
						model.ScriptApplication = null;
						model.Enabled = false;
						break;
					}

					ManagedScript managedScript = new ManagedScript();

					// Builds one argument per parameter of the script definition, taking each
					// value from the selector control.
					foreach (ScriptParameter scriptParameter in selectedScript.ScriptDefinition.Parameters)
					{
						managedScript.AddArgument(scriptParameter.Name, this.scriptSelectorControl.CreateManagedScriptArgumentValue(scriptParameter));
					}
					managedScript.ManagedScriptReference = selectedScript;
					model.ScriptApplication = managedScript;

					break;
                case InsertType.DataFunction:
					model.ActionLink = null;
					model.ScriptApplication = null;
                    model.DataFunctionReference = this.dataFunctionSelectorControl.DataFunction;
                    break;
				default:
					break;
			}
		}

		private void ScriptSelectorControlConfigurationChanged(object sender, EventArgs e)
		{
			UpdateUserInterface();
		}

		private void SelectLinkType(InsertType insertType)
		{
			// Clears the selection first, so at most the one entry of the given kind ends up
			// selected.
			typeListView.SelectedIndices.Clear();

			foreach (ListViewItem listViewItem in typeListView.Items)
			{
				if (((ListItem)listViewItem.Tag).Type == insertType)
				{
					typeListView.SelectedIndices.Add(listViewItem.Index);
				}
			}
		}

		private void TypeListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignores the moment with no selection, such as the clear in SelectLinkType.
			if (SelectedItem == null)
			{
				return;
			}

			foreach (ListViewItem listViewItem in typeListView.Items)
			{
				ListItem listItem = (ListItem)listViewItem.Tag;
				listItem.ImplementationControl.Visible = SelectedItem.Type == listItem.Type;
				// Enabled follows Visible, so hidden controls cannot take input.
				listItem.ImplementationControl.Enabled = listItem.ImplementationControl.Visible;
			}
			UpdateUserInterface();
		}

		private void UpdateUserInterface()
		{
			// With nothing selected, both the view panel and OK are disabled.
			viewPanel.Enabled = SelectedItem != null;

			if (SelectedItem == null)
			{
				okButton.Enabled = false;
				return;
			}

			switch (SelectedItem.Type)
			{
				case InsertType.ActionLink:
					// The first time the action link type is shown without a link, a new empty
					// link is created in the control; it reaches the model only when OK is pressed.
					if (actionLinkControl.ActionLink == null)
					{
						ActionLink actionLink = new ActionLink();
                        actionLinkControl.ActionLink = actionLink;
					}

					okButton.Enabled = actionLinkControl.IsValid;
					break;
				case InsertType.Script:
					// Requires both the license and a valid selection; without the license the
					// script kind can never be confirmed.
					okButton.Enabled = this.scriptSupportEnabled && scriptSelectorControl.IsValid;
					break;
                case InsertType.DataFunction:
                    okButton.Enabled = dataFunctionSelectorControl.IsValid;
                    break;
				default:
                    // Reached only if a new InsertType value has no case above.
                    throw new EnumNotImplementedException<InsertType>(SelectedItem.Type);
			}
		}
    }
}
