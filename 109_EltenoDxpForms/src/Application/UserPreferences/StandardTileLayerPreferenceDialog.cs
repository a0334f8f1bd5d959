/*
 * A modal dialog that edits the service, style and title of a StandardTileLayerPreference. The
 * constructor fills the tree with the services of the given web map service URL, selecting the
 * layer's current service and style. OK stays disabled while the trimmed title is empty. Clicking
 * OK writes the selection and a unique title into the layer, and the button's DialogResult then
 * closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class StandardTileLayerPreferenceDialog : Form
	{
		private readonly StandardTileLayerPreference layer;
		/// <summary>
		/// Titles already in use, handed to NameString.CreateUniqueName; not checked for null here.
		/// </summary>
		private readonly IEnumerable<string> takenTitles;

		private System.ComponentModel.IContainer components;
		private TreeView servicesTreeView;
		private Label serviceLabel;
		private Button okButton;
		private Button cancelButton;
		private TextBox titleTextBox;
		private Label label1;
		private DxpHelpProvider helpProvider;
		private Button helpButton;

		/// <summary>
		/// Only layer is validated; the title box and tree are filled before UpdateButtons sets the
		/// OK state.
		/// </summary>
		public StandardTileLayerPreferenceDialog(string webMapServiceUrl, StandardTileLayerPreference layer, IEnumerable<string> takenTitles) : this()
		{
			Robustness.ValidateArgumentNotNull("layer", layer);

			this.layer = layer;
			this.takenTitles = takenTitles;

			titleTextBox.Text = this.layer.Title;
			StandardTileLayerPropertyPage.UpdateTreeViewWithCurrentServices(webMapServiceUrl, servicesTreeView, this.layer.ServiceName, this.layer.StyleName);
			UpdateButtons();
		}

		StandardTileLayerPreferenceDialog()
		{
			InitializeComponent();
		}

		private void OnHelpButtonClicked(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void TitleTextBoxTextChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			okButton.Enabled = titleTextBox.Text.Trim().Length > 0;
		}

		private void OnOkButtonClicked(object sender, EventArgs e)
		{
			// Null only when the form was built through the parameterless constructor.
			if (layer == null)
			{
				return;
			}

			// A root node is a service and a child node is a style of its parent service.
			// Selecting a child gives service = parent Tag and style = child Tag; selecting a root
			// gives style null; no selection gives both null. A Tag that is not a string also
			// becomes null.
			TreeNode selectedNode = servicesTreeView.SelectedNode;
			TreeNode parentNode = selectedNode == null ? null : selectedNode.Parent;
			TreeNode serviceNode = parentNode ?? selectedNode;
			TreeNode styleNode = parentNode == null ? null : selectedNode;

			string serviceId = serviceNode == null ? null : serviceNode.Tag as string;
			string styleId = styleNode == null ? null : styleNode.Tag as string;

			layer.ServiceName = serviceId;
			layer.StyleName = styleId;
			layer.Title = GenerateUniqueTitle(titleTextBox.Text);
		}

		private string GenerateUniqueTitle(string suggestedTitle)
		{
			return NameString.CreateUniqueName(suggestedTitle, takenTitles);
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StandardTileLayerPreferenceDialog));
			this.servicesTreeView = new System.Windows.Forms.TreeView();
			this.serviceLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.titleTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			// 
			// servicesTreeView
			// 
			resources.ApplyResources(this.servicesTreeView, "servicesTreeView");
			this.servicesTreeView.HideSelection = false;
			this.servicesTreeView.Name = "servicesTreeView";
			// 
			// serviceLabel
			// 
			resources.ApplyResources(this.serviceLabel, "serviceLabel");
			this.serviceLabel.Name = "serviceLabel";
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(OnOkButtonClicked);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// titleTextBox
			// 
			resources.ApplyResources(this.titleTextBox, "titleTextBox");
			this.titleTextBox.Name = "titleTextBox";
			this.titleTextBox.TextChanged += new System.EventHandler(this.TitleTextBoxTextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(OnHelpButtonClicked);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// StandardTileLayerPreferenceDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.titleTextBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.servicesTreeView);
			this.Controls.Add(this.serviceLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StandardTileLayerPreferenceDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
