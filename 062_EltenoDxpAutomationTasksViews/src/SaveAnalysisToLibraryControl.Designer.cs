using System.ComponentModel;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	internal partial class SaveAnalysisToLibraryControl
	{
		#region Variables

		private readonly SaveAnalysisToLibrary model;

		private IContainer components;
		private Label label1;
		private TextBox LibraryPathtextBox;
		private Label label2;
		private TextBox AnalysisDescriptionTextBox;
		private Label KeywordsLabel;
		private TextBox KeywordsTextBox;
		private CheckBox EmbedDataCheckBox;
		private Button btnGet;
		private CheckBox deleteExistingBookmarksCheckBox;
		private InformationErrorProvider errorProvider;
		private Button browsButton;

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SaveAnalysisToLibraryControl));
			this.label1 = new Label();
			this.LibraryPathtextBox = new TextBox();
			this.label2 = new Label();
			this.AnalysisDescriptionTextBox = new TextBox();
			this.KeywordsLabel = new Label();
			this.KeywordsTextBox = new TextBox();
			this.EmbedDataCheckBox = new CheckBox();
			this.btnGet = new Button();
			this.deleteExistingBookmarksCheckBox = new CheckBox();
			this.errorProvider = new InformationErrorProvider(this.components);
			this.browsButton = new Button();
			((ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// LibraryPathtextBox
			// 
			resources.ApplyResources(this.LibraryPathtextBox, "LibraryPathtextBox");
			this.LibraryPathtextBox.Name = "LibraryPathtextBox";
			this.TooltipControl.SetToolTip(this.LibraryPathtextBox, resources.GetString("LibraryPathtextBox.ToolTip"));
			this.LibraryPathtextBox.TextChanged += new System.EventHandler(this.LibraryPathtextBoxTextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// AnalysisDescriptionTextBox
			// 
			resources.ApplyResources(this.AnalysisDescriptionTextBox, "AnalysisDescriptionTextBox");
			this.AnalysisDescriptionTextBox.Name = "AnalysisDescriptionTextBox";
			this.TooltipControl.SetToolTip(this.AnalysisDescriptionTextBox, resources.GetString("AnalysisDescriptionTextBox.ToolTip"));
			this.AnalysisDescriptionTextBox.TextChanged += new System.EventHandler(this.AnalysisDescriptionTextBoxTextChanged);
			// 
			// KeywordsLabel
			// 
			resources.ApplyResources(this.KeywordsLabel, "KeywordsLabel");
			this.KeywordsLabel.Name = "KeywordsLabel";
			// 
			// KeywordsTextBox
			// 
			resources.ApplyResources(this.KeywordsTextBox, "KeywordsTextBox");
			this.KeywordsTextBox.Name = "KeywordsTextBox";
			this.TooltipControl.SetToolTip(this.KeywordsTextBox, resources.GetString("KeywordsTextBox.ToolTip"));
			this.KeywordsTextBox.TextChanged += new System.EventHandler(this.KeywordsTextBoxTextChanged);
			// 
			// EmbedDataCheckBox
			// 
			resources.ApplyResources(this.EmbedDataCheckBox, "EmbedDataCheckBox");
			this.EmbedDataCheckBox.Name = "EmbedDataCheckBox";
			this.EmbedDataCheckBox.UseVisualStyleBackColor = true;
			this.EmbedDataCheckBox.CheckedChanged += new System.EventHandler(this.EmbedDataCheckBoxCheckedChanged);
			// 
			// btnGet
			// 
			resources.ApplyResources(this.btnGet, "btnGet");
			this.btnGet.Name = "btnGet";
			this.TooltipControl.SetToolTip(this.btnGet, resources.GetString("btnGet.ToolTip"));
			this.btnGet.UseVisualStyleBackColor = true;
			this.btnGet.Click += new System.EventHandler(this.BtnGetClick);
			// 
			// deleteExistingBookmarksCheckBox
			// 
			resources.ApplyResources(this.deleteExistingBookmarksCheckBox, "deleteExistingBookmarksCheckBox");
			this.deleteExistingBookmarksCheckBox.Name = "deleteExistingBookmarksCheckBox";
			this.deleteExistingBookmarksCheckBox.UseVisualStyleBackColor = true;
			this.deleteExistingBookmarksCheckBox.CheckedChanged += new System.EventHandler(this.DeleteExistingBookmarksCheckBoxCheckedChanged);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// browsButton
			// 
			resources.ApplyResources(this.browsButton, "browsButton");
			this.browsButton.Name = "browsButton";
			this.browsButton.UseVisualStyleBackColor = true;
			this.browsButton.Click += new System.EventHandler(this.BrowsButtonClick);
			// 
			// SaveAnalysisToLibraryControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.browsButton);
			this.Controls.Add(this.deleteExistingBookmarksCheckBox);
			this.Controls.Add(this.btnGet);
			this.Controls.Add(this.EmbedDataCheckBox);
			this.Controls.Add(this.KeywordsTextBox);
			this.Controls.Add(this.KeywordsLabel);
			this.Controls.Add(this.AnalysisDescriptionTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.LibraryPathtextBox);
			this.Controls.Add(this.label1);
			this.Name = "SaveAnalysisToLibraryControl";
			((ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
