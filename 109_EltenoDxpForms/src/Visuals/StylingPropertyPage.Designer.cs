namespace Elteno.Dxp.Forms.Visuals
{
	partial class StylingPropertyPage
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label resultingClassesLabel;
		private System.Windows.Forms.Label userDefinedClassesLabel;
		private System.Windows.Forms.TextBox resultingClassesTextBox;
		private System.Windows.Forms.TextBox userDefinedClassesTextBox;
		private System.Windows.Forms.Label styleSheetLabel;
		private Elteno.Dxp.Forms.Scintilla.ScintillaTextBox styleTextBox;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Button applyButton;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StylingPropertyPage));
			this.resultingClassesLabel = new System.Windows.Forms.Label();
			this.userDefinedClassesLabel = new System.Windows.Forms.Label();
			this.resultingClassesTextBox = new System.Windows.Forms.TextBox();
			this.userDefinedClassesTextBox = new System.Windows.Forms.TextBox();
			this.styleSheetLabel = new System.Windows.Forms.Label();
			this.styleTextBox = new Elteno.Dxp.Forms.Scintilla.ScintillaTextBox();
			this.statusLabel = new System.Windows.Forms.Label();
			this.applyButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// resultingClassesLabel
			// 
			resources.ApplyResources(this.resultingClassesLabel, "resultingClassesLabel");
			this.resultingClassesLabel.Name = "resultingClassesLabel";
			// 
			// userDefinedClassesLabel
			// 
			resources.ApplyResources(this.userDefinedClassesLabel, "userDefinedClassesLabel");
			this.userDefinedClassesLabel.Name = "userDefinedClassesLabel";
			// 
			// resultingClassesTextBox
			// 
			resources.ApplyResources(this.resultingClassesTextBox, "resultingClassesTextBox");
			this.resultingClassesTextBox.Name = "resultingClassesTextBox";
			this.resultingClassesTextBox.ReadOnly = true;
			// 
			// userDefinedClassesTextBox
			// 
			resources.ApplyResources(this.userDefinedClassesTextBox, "userDefinedClassesTextBox");
			this.userDefinedClassesTextBox.Name = "userDefinedClassesTextBox";
			this.userDefinedClassesTextBox.TextChanged += new System.EventHandler(this.UserDefinedClassesTextBoxTextChanged);
			// 
			// styleSheetLabel
			// 
			resources.ApplyResources(this.styleSheetLabel, "styleSheetLabel");
			this.styleSheetLabel.Name = "styleSheetLabel";
			// 
			// styleTextBox
			// 
			this.styleTextBox.AcceptsReturn = true;
			this.styleTextBox.AcceptsTab = true;
			resources.ApplyResources(this.styleTextBox, "styleTextBox");
			this.styleTextBox.BackColor = System.Drawing.Color.White;
			this.styleTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.styleTextBox.CurrentPos = 0;
			this.styleTextBox.HideSelection = false;
			this.styleTextBox.Name = "styleTextBox";
			this.styleTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.styleTextBox.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			this.styleTextBox.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			this.styleTextBox.SelectionLength = 0;
			this.styleTextBox.SelectionStart = 0;
			this.styleTextBox.ShowFoldMargin = false;
			this.styleTextBox.ShowLineNumbers = false;
			this.styleTextBox.ShowMarkerMargin = false;
			this.styleTextBox.SyntaxHighlightLanguage = Elteno.Dxp.Forms.Scintilla.ScintillaTextBox.Language.None;
			this.styleTextBox.WordWrap = false;
			// 
			// statusLabel
			// 
			resources.ApplyResources(this.statusLabel, "statusLabel");
			this.statusLabel.Name = "statusLabel";
			// 
			// applyButton
			// 
			resources.ApplyResources(this.applyButton, "applyButton");
			this.applyButton.Name = "applyButton";
			this.applyButton.UseVisualStyleBackColor = true;
			this.applyButton.Click += new System.EventHandler(this.ApplyButtonClick);
			// 
			// StylingPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.applyButton);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.styleTextBox);
			this.Controls.Add(this.styleSheetLabel);
			this.Controls.Add(this.userDefinedClassesTextBox);
			this.Controls.Add(this.resultingClassesTextBox);
			this.Controls.Add(this.userDefinedClassesLabel);
			this.Controls.Add(this.resultingClassesLabel);
			this.Name = "StylingPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
