namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	partial class ActionControlDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActionControlDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.typeListView = new System.Windows.Forms.ListView();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new System.Windows.Forms.TextBox();
			this.textTooltipPanel = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.browseImageButton = new System.Windows.Forms.Button();
			this.imageTextBox = new System.Windows.Forms.TextBox();
			this.viewModeComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.viewPanel = new System.Windows.Forms.Panel();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.helpButton = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.helpProvider1 = new DxpHelpProvider();
			this.textTooltipPanel.SuspendLayout();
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
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.TextChanged += new System.EventHandler(this.DescriptionTextBoxTextChanged);
			// 
			// textTooltipPanel
			// 
			resources.ApplyResources(this.textTooltipPanel, "textTooltipPanel");
			this.textTooltipPanel.Controls.Add(this.label2);
			this.textTooltipPanel.Controls.Add(this.browseImageButton);
			this.textTooltipPanel.Controls.Add(this.imageTextBox);
			this.textTooltipPanel.Controls.Add(this.viewModeComboBox);
			this.textTooltipPanel.Controls.Add(this.label1);
			this.textTooltipPanel.Controls.Add(this.descriptionTextBox);
			this.textTooltipPanel.Controls.Add(this.descriptionLabel);
			this.textTooltipPanel.Name = "textTooltipPanel";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// browseImageButton
			// 
			resources.ApplyResources(this.browseImageButton, "browseImageButton");
			this.browseImageButton.Name = "browseImageButton";
			this.browseImageButton.UseVisualStyleBackColor = true;
			this.browseImageButton.Click += new System.EventHandler(this.BrowseImageButtonClick);
			// 
			// imageTextBox
			// 
			resources.ApplyResources(this.imageTextBox, "imageTextBox");
			this.imageTextBox.Name = "imageTextBox";
			// 
			// viewModeComboBox
			// 
			resources.ApplyResources(this.viewModeComboBox, "viewModeComboBox");
			this.viewModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.viewModeComboBox.FormattingEnabled = true;
			this.viewModeComboBox.Name = "viewModeComboBox";
			this.viewModeComboBox.SelectedIndexChanged += new System.EventHandler(this.ViewModeComboBoxSelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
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
			// ActionControlDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.viewPanel);
			this.Controls.Add(this.textTooltipPanel);
			this.Controls.Add(this.typeListView);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ActionControlDialog";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.InsertLinkFormLoad);
			this.textTooltipPanel.ResumeLayout(false);
			this.textTooltipPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.ListView typeListView;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.Panel textTooltipPanel;
		private System.Windows.Forms.Panel viewPanel;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox viewModeComboBox;
		private System.Windows.Forms.Button browseImageButton;
		private System.Windows.Forms.TextBox imageTextBox;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.Label label2;
		private DxpHelpProvider helpProvider1;
	}
}
