using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
    internal partial class PlotActionDialog : Form
	{
        private Button cancelButton;
        private Button okButton;
        private ListView typeListView;
		private Panel viewPanel;
		private Button helpButton;
		private ImageList imageList;
		private OpenFileDialog openFileDialog;
		private DxpHelpProvider helpProvider1;
		private Label descriptionLabel;
		private TextBox descriptionTextBox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotActionDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.typeListView = new System.Windows.Forms.ListView();
			this.viewPanel = new System.Windows.Forms.Panel();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.helpButton = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.helpProvider1 = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButtonClick);
			// 
			// typeListView
			// 
			this.typeListView.Activation = System.Windows.Forms.ItemActivation.OneClick;
			resources.ApplyResources(this.typeListView, "typeListView");
			this.typeListView.FullRowSelect = true;
			this.typeListView.GridLines = true;
			this.typeListView.HideSelection = false;
			this.typeListView.MultiSelect = false;
			this.typeListView.Name = "typeListView";
			this.typeListView.Scrollable = false;
			this.typeListView.ShowGroups = false;
			this.typeListView.ShowItemToolTips = true;
			this.typeListView.UseCompatibleStateImageBehavior = false;
			this.typeListView.SelectedIndexChanged += new System.EventHandler(this.TypeListViewSelectedIndexChanged);
			// 
			// viewPanel
			// 
			resources.ApplyResources(this.viewPanel, "viewPanel");
			this.viewPanel.Name = "viewPanel";
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imageList, "imageList");
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
			// 
			// openFileDialog
			// 
			resources.ApplyResources(this.openFileDialog, "openFileDialog");
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			// 
			// PlotActionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.viewPanel);
			this.Controls.Add(this.typeListView);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PlotActionDialog";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.InsertLinkFormLoad);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
