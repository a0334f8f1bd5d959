namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    internal sealed partial class ShareColoringDialog
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShareColoringDialog));
            this.availableVisualizationsTreeView = new System.Windows.Forms.TreeView();
            this.treeViewImageList = new System.Windows.Forms.ImageList(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.selectedVisualizationsTreeView = new System.Windows.Forms.TreeView();
            this.label2 = new System.Windows.Forms.Label();
            this.addButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.removeAllButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.applyLabel = new System.Windows.Forms.Label();
            this.colorsRadioButton = new System.Windows.Forms.RadioButton();
            this.valuesRadioButton = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // availableVisualizationsTreeView
            // 
            resources.ApplyResources(this.availableVisualizationsTreeView, "availableVisualizationsTreeView");
            this.availableVisualizationsTreeView.ImageList = this.treeViewImageList;
            this.availableVisualizationsTreeView.Name = "availableVisualizationsTreeView";
            this.helpProvider.SetShowHelp(this.availableVisualizationsTreeView, ((bool)(resources.GetObject("availableVisualizationsTreeView.ShowHelp"))));
            this.availableVisualizationsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.VisualizationsTreeView_AfterSelect);
            // 
            // treeViewImageList
            // 
            this.treeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeViewImageList.ImageStream")));
            this.treeViewImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeViewImageList.Images.SetKeyName(0, "ActionLinkSpecificPageImage.png");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // selectedVisualizationsTreeView
            // 
            resources.ApplyResources(this.selectedVisualizationsTreeView, "selectedVisualizationsTreeView");
            this.selectedVisualizationsTreeView.ImageList = this.treeViewImageList;
            this.selectedVisualizationsTreeView.Name = "selectedVisualizationsTreeView";
            this.helpProvider.SetShowHelp(this.selectedVisualizationsTreeView, ((bool)(resources.GetObject("selectedVisualizationsTreeView.ShowHelp"))));
            this.selectedVisualizationsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.VisualizationsTreeView_AfterSelect);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.helpProvider.SetShowHelp(this.addButton, ((bool)(resources.GetObject("addButton.ShowHelp"))));
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.helpProvider.SetShowHelp(this.removeButton, ((bool)(resources.GetObject("removeButton.ShowHelp"))));
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // removeAllButton
            // 
            resources.ApplyResources(this.removeAllButton, "removeAllButton");
            this.removeAllButton.Name = "removeAllButton";
            this.helpProvider.SetShowHelp(this.removeAllButton, ((bool)(resources.GetObject("removeAllButton.ShowHelp"))));
            this.removeAllButton.UseVisualStyleBackColor = true;
            this.removeAllButton.Click += new System.EventHandler(this.RemoveAllButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // applyLabel
            // 
            resources.ApplyResources(this.applyLabel, "applyLabel");
            this.applyLabel.Name = "applyLabel";
            // 
            // colorsRadioButton
            // 
            resources.ApplyResources(this.colorsRadioButton, "colorsRadioButton");
            this.colorsRadioButton.Checked = true;
            this.colorsRadioButton.Name = "colorsRadioButton";
            this.colorsRadioButton.TabStop = true;
            this.colorsRadioButton.UseVisualStyleBackColor = true;
            // 
            // valuesRadioButton
            // 
            resources.ApplyResources(this.valuesRadioButton, "valuesRadioButton");
            this.valuesRadioButton.Name = "valuesRadioButton";
            this.valuesRadioButton.UseVisualStyleBackColor = true;
            // 
            // ShareColoringDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.valuesRadioButton);
            this.Controls.Add(this.colorsRadioButton);
            this.Controls.Add(this.applyLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.removeAllButton);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.selectedVisualizationsTreeView);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.availableVisualizationsTreeView);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ShareColoringDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TreeView availableVisualizationsTreeView;
        private System.Windows.Forms.ImageList treeViewImageList;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TreeView selectedVisualizationsTreeView;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.Button removeAllButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
        private System.Windows.Forms.Label applyLabel;
        private System.Windows.Forms.RadioButton colorsRadioButton;
        private System.Windows.Forms.RadioButton valuesRadioButton;
    }
}
