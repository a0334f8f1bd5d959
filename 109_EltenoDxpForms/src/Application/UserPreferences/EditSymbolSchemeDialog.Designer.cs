namespace Elteno.Dxp.Forms.Application.UserPreferences {
	partial class EditSymbolSchemeDialog {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditSymbolSchemeDialog));
            this.labelSymbolSet = new System.Windows.Forms.Label();
            this.symbolSchemesComboBox = new System.Windows.Forms.ComboBox();
            this.addSchemeButton = new System.Windows.Forms.Button();
            this.removeSchemeButton = new System.Windows.Forms.Button();
            this.labelName = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.labelDefinedSymbols = new System.Windows.Forms.Label();
            this.symbolsSchemeView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.addSymbolButton = new System.Windows.Forms.Button();
            this.editSymbolButton = new System.Windows.Forms.Button();
            this.removeSymbolButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.renameSchemeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelSymbolSet
            // 
            resources.ApplyResources(this.labelSymbolSet, "labelSymbolSet");
            this.labelSymbolSet.Name = "labelSymbolSet";
            // 
            // symbolSchemesComboBox
            // 
            resources.ApplyResources(this.symbolSchemesComboBox, "symbolSchemesComboBox");
            this.symbolSchemesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.symbolSchemesComboBox.FormattingEnabled = true;
            this.symbolSchemesComboBox.Name = "symbolSchemesComboBox";
            this.symbolSchemesComboBox.SelectedIndexChanged += new System.EventHandler(this.symbolSetsComboBox_SelectedIndexChanged);
            // 
            // addSchemeButton
            // 
            resources.ApplyResources(this.addSchemeButton, "addSchemeButton");
            this.addSchemeButton.Name = "addSchemeButton";
            this.addSchemeButton.UseVisualStyleBackColor = true;
            this.addSchemeButton.Click += new System.EventHandler(this.addSchemeButton_Click);
            // 
            // removeSchemeButton
            // 
            resources.ApplyResources(this.removeSchemeButton, "removeSchemeButton");
            this.removeSchemeButton.Name = "removeSchemeButton";
            this.removeSchemeButton.UseVisualStyleBackColor = true;
            this.removeSchemeButton.Click += new System.EventHandler(this.removeSchemeButton_Click);
            // 
            // labelName
            // 
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            // 
            // nameTextBox
            // 
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            // 
            // labelDefinedSymbols
            // 
            resources.ApplyResources(this.labelDefinedSymbols, "labelDefinedSymbols");
            this.labelDefinedSymbols.Name = "labelDefinedSymbols";
            // 
            // symbolsSchemeView
            // 
            resources.ApplyResources(this.symbolsSchemeView, "symbolsSchemeView");
            this.symbolsSchemeView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.symbolsSchemeView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.symbolsSchemeView.Name = "symbolsSchemeView";
            this.symbolsSchemeView.ShowItemToolTips = true;
            this.symbolsSchemeView.UseCompatibleStateImageBehavior = false;
            this.symbolsSchemeView.View = System.Windows.Forms.View.Details;
            this.symbolsSchemeView.SelectedIndexChanged += new System.EventHandler(this.symbolsSchemeView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // addSymbolButton
            // 
            resources.ApplyResources(this.addSymbolButton, "addSymbolButton");
            this.addSymbolButton.Name = "addSymbolButton";
            this.addSymbolButton.UseVisualStyleBackColor = true;
            this.addSymbolButton.Click += new System.EventHandler(this.addSymbolButton_Click);
            // 
            // editSymbolButton
            // 
            resources.ApplyResources(this.editSymbolButton, "editSymbolButton");
            this.editSymbolButton.Name = "editSymbolButton";
            this.editSymbolButton.UseVisualStyleBackColor = true;
            this.editSymbolButton.Click += new System.EventHandler(this.editSymbolButton_Click);
            // 
            // removeSymbolButton
            // 
            resources.ApplyResources(this.removeSymbolButton, "removeSymbolButton");
            this.removeSymbolButton.Name = "removeSymbolButton";
            this.removeSymbolButton.UseVisualStyleBackColor = true;
            this.removeSymbolButton.Click += new System.EventHandler(this.removeSymbolButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // renameSchemeButton
            // 
            resources.ApplyResources(this.renameSchemeButton, "renameSchemeButton");
            this.renameSchemeButton.Name = "renameSchemeButton";
            this.renameSchemeButton.UseVisualStyleBackColor = true;
            this.renameSchemeButton.Click += new System.EventHandler(this.renameSchemeButton_Click);
            // 
            // EditSymbolSchemeDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.renameSchemeButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.removeSymbolButton);
            this.Controls.Add(this.editSymbolButton);
            this.Controls.Add(this.addSymbolButton);
            this.Controls.Add(this.symbolsSchemeView);
            this.Controls.Add(this.labelDefinedSymbols);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.removeSchemeButton);
            this.Controls.Add(this.addSchemeButton);
            this.Controls.Add(this.symbolSchemesComboBox);
            this.Controls.Add(this.labelSymbolSet);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditSymbolSchemeDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.Label labelSymbolSet;
		private System.Windows.Forms.ComboBox symbolSchemesComboBox;
		private System.Windows.Forms.Button addSchemeButton;
		private System.Windows.Forms.Button removeSchemeButton;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.Label labelDefinedSymbols;
        private System.Windows.Forms.ListView symbolsSchemeView;
		private System.Windows.Forms.Button addSymbolButton;
		private System.Windows.Forms.Button editSymbolButton;
		private System.Windows.Forms.Button removeSymbolButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.Button renameSchemeButton;
	}
}
