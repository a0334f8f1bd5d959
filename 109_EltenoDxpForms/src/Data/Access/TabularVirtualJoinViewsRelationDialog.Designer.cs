using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access
{
	internal partial class TabularVirtualJoinViewsRelationDialog
	{
		private IContainer components;
		private Button saveButton;
		private Button cancelButton;
		private Label foreignKeyTableLabel;
		private Label primaryKeyTableLabel;
		private Label foreignKeyColumnsLabel;
		private Label primaryKeyColumnsLabel;
		private ComboBox foreignKeyColumn3ComboBox;
		private ComboBox primaryKeyTableComboBox;
		private ComboBox foreignKeyTableComboBox;
		private ComboBox foreignKeyColumn2ComboBox;
		private ComboBox primaryKeyColumn1ComboBox;
		private ComboBox primaryKeyColumn2ComboBox;
		private ComboBox foreignKeyColumn1ComboBox;
		private ComboBox primaryKeyColumn3ComboBox;
		private Panel foreignKeyPanel;
		private Panel primaryKeyPanel;
		private TableLayoutPanel splitPanel;
		private CheckBox thirdColumnPairCheckBox;
		private CheckBox secondColumnPairCheckBox;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		private Label joinTypeLabel;
		private ComboBox joinTypeComboBox;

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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TabularVirtualJoinViewsRelationDialog));
			saveButton = new Button();
			cancelButton = new Button();
			foreignKeyTableLabel = new Label();
			primaryKeyTableLabel = new Label();
			foreignKeyColumnsLabel = new Label();
			primaryKeyColumnsLabel = new Label();
			foreignKeyColumn3ComboBox = new ComboBox();
			primaryKeyTableComboBox = new ComboBox();
			foreignKeyTableComboBox = new ComboBox();
			foreignKeyColumn2ComboBox = new ComboBox();
			primaryKeyColumn1ComboBox = new ComboBox();
			primaryKeyColumn2ComboBox = new ComboBox();
			foreignKeyColumn1ComboBox = new ComboBox();
			primaryKeyColumn3ComboBox = new ComboBox();
			foreignKeyPanel = new Panel();
			joinTypeLabel = new Label();
			joinTypeComboBox = new ComboBox();
			thirdColumnPairCheckBox = new CheckBox();
			secondColumnPairCheckBox = new CheckBox();
			primaryKeyPanel = new Panel();
			splitPanel = new TableLayoutPanel();
			helpButton = new Button();
			helpProvider = new DxpHelpProvider();
			foreignKeyPanel.SuspendLayout();
			primaryKeyPanel.SuspendLayout();
			splitPanel.SuspendLayout();
			SuspendLayout();
			// 
			// saveButton
			// 
			resources.ApplyResources(saveButton, "saveButton");
			saveButton.DialogResult = DialogResult.OK;
			saveButton.Name = "saveButton";
			saveButton.UseVisualStyleBackColor = true;
			saveButton.Click += SaveButtonClick;
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// foreignKeyTableLabel
			// 
			resources.ApplyResources(foreignKeyTableLabel, "foreignKeyTableLabel");
			foreignKeyTableLabel.Name = "foreignKeyTableLabel";
			// 
			// primaryKeyTableLabel
			// 
			resources.ApplyResources(primaryKeyTableLabel, "primaryKeyTableLabel");
			primaryKeyTableLabel.Name = "primaryKeyTableLabel";
			// 
			// foreignKeyColumnsLabel
			// 
			resources.ApplyResources(foreignKeyColumnsLabel, "foreignKeyColumnsLabel");
			foreignKeyColumnsLabel.Name = "foreignKeyColumnsLabel";
			// 
			// primaryKeyColumnsLabel
			// 
			resources.ApplyResources(primaryKeyColumnsLabel, "primaryKeyColumnsLabel");
			primaryKeyColumnsLabel.Name = "primaryKeyColumnsLabel";
			// 
			// foreignKeyColumn3ComboBox
			// 
			resources.ApplyResources(foreignKeyColumn3ComboBox, "foreignKeyColumn3ComboBox");
			foreignKeyColumn3ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			foreignKeyColumn3ComboBox.FormattingEnabled = true;
			foreignKeyColumn3ComboBox.Name = "foreignKeyColumn3ComboBox";
			foreignKeyColumn3ComboBox.SelectedIndexChanged += AnyColumnComboBoxSelectedIndexChanged;
			// 
			// primaryKeyTableComboBox
			// 
			resources.ApplyResources(primaryKeyTableComboBox, "primaryKeyTableComboBox");
			primaryKeyTableComboBox.DisplayMember = "DisplayName";
			primaryKeyTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			primaryKeyTableComboBox.FormattingEnabled = true;
			primaryKeyTableComboBox.Name = "primaryKeyTableComboBox";
			primaryKeyTableComboBox.Sorted = true;
			primaryKeyTableComboBox.SelectedIndexChanged += PrimaryKeyTableComboBoxSelectedIndexChanged;
			// 
			// foreignKeyTableComboBox
			// 
			resources.ApplyResources(foreignKeyTableComboBox, "foreignKeyTableComboBox");
			foreignKeyTableComboBox.DisplayMember = "DisplayName";
			foreignKeyTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			foreignKeyTableComboBox.FormattingEnabled = true;
			foreignKeyTableComboBox.Name = "foreignKeyTableComboBox";
			foreignKeyTableComboBox.Sorted = true;
			foreignKeyTableComboBox.SelectedIndexChanged += ForeignKeyTableComboBoxSelectedIndexChanged;
			// 
			// foreignKeyColumn2ComboBox
			// 
			resources.ApplyResources(foreignKeyColumn2ComboBox, "foreignKeyColumn2ComboBox");
			foreignKeyColumn2ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			foreignKeyColumn2ComboBox.FormattingEnabled = true;
			foreignKeyColumn2ComboBox.Name = "foreignKeyColumn2ComboBox";
			foreignKeyColumn2ComboBox.SelectedIndexChanged += AnyColumnComboBoxSelectedIndexChanged;
			// 
			// primaryKeyColumn1ComboBox
			// 
			resources.ApplyResources(primaryKeyColumn1ComboBox, "primaryKeyColumn1ComboBox");
			primaryKeyColumn1ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			primaryKeyColumn1ComboBox.FormattingEnabled = true;
			primaryKeyColumn1ComboBox.Name = "primaryKeyColumn1ComboBox";
			primaryKeyColumn1ComboBox.SelectedIndexChanged += AnyColumnComboBoxSelectedIndexChanged;
			// 
			// primaryKeyColumn2ComboBox
			// 
			resources.ApplyResources(primaryKeyColumn2ComboBox, "primaryKeyColumn2ComboBox");
			primaryKeyColumn2ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			primaryKeyColumn2ComboBox.FormattingEnabled = true;
			primaryKeyColumn2ComboBox.Name = "primaryKeyColumn2ComboBox";
			primaryKeyColumn2ComboBox.SelectedIndexChanged += AnyColumnComboBoxSelectedIndexChanged;
			// 
			// foreignKeyColumn1ComboBox
			// 
			resources.ApplyResources(foreignKeyColumn1ComboBox, "foreignKeyColumn1ComboBox");
			foreignKeyColumn1ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			foreignKeyColumn1ComboBox.FormattingEnabled = true;
			foreignKeyColumn1ComboBox.Name = "foreignKeyColumn1ComboBox";
			foreignKeyColumn1ComboBox.SelectedIndexChanged += AnyColumnComboBoxSelectedIndexChanged;
			// 
			// primaryKeyColumn3ComboBox
			// 
			resources.ApplyResources(primaryKeyColumn3ComboBox, "primaryKeyColumn3ComboBox");
			primaryKeyColumn3ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			primaryKeyColumn3ComboBox.FormattingEnabled = true;
			primaryKeyColumn3ComboBox.Name = "primaryKeyColumn3ComboBox";
			primaryKeyColumn3ComboBox.SelectedIndexChanged += AnyColumnComboBoxSelectedIndexChanged;
			// 
			// foreignKeyPanel
			// 
			resources.ApplyResources(foreignKeyPanel, "foreignKeyPanel");
			foreignKeyPanel.Controls.Add(joinTypeLabel);
			foreignKeyPanel.Controls.Add(joinTypeComboBox);
			foreignKeyPanel.Controls.Add(thirdColumnPairCheckBox);
			foreignKeyPanel.Controls.Add(secondColumnPairCheckBox);
			foreignKeyPanel.Controls.Add(foreignKeyTableLabel);
			foreignKeyPanel.Controls.Add(foreignKeyTableComboBox);
			foreignKeyPanel.Controls.Add(foreignKeyColumn3ComboBox);
			foreignKeyPanel.Controls.Add(foreignKeyColumnsLabel);
			foreignKeyPanel.Controls.Add(foreignKeyColumn1ComboBox);
			foreignKeyPanel.Controls.Add(foreignKeyColumn2ComboBox);
			foreignKeyPanel.Name = "foreignKeyPanel";
			// 
			// joinTypeLabel
			// 
			resources.ApplyResources(joinTypeLabel, "joinTypeLabel");
			joinTypeLabel.Name = "joinTypeLabel";
			// 
			// joinTypeComboBox
			// 
			resources.ApplyResources(joinTypeComboBox, "joinTypeComboBox");
			joinTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			joinTypeComboBox.FormattingEnabled = true;
			joinTypeComboBox.Name = "joinTypeComboBox";
			// 
			// thirdColumnPairCheckBox
			// 
			resources.ApplyResources(thirdColumnPairCheckBox, "thirdColumnPairCheckBox");
			thirdColumnPairCheckBox.Name = "thirdColumnPairCheckBox";
			thirdColumnPairCheckBox.UseVisualStyleBackColor = true;
			thirdColumnPairCheckBox.CheckedChanged += ThirdColumnPairCheckBoxCheckedChanged;
			// 
			// secondColumnPairCheckBox
			// 
			resources.ApplyResources(secondColumnPairCheckBox, "secondColumnPairCheckBox");
			secondColumnPairCheckBox.Name = "secondColumnPairCheckBox";
			secondColumnPairCheckBox.UseVisualStyleBackColor = true;
			secondColumnPairCheckBox.CheckedChanged += SecondColumnPairCheckBoxCheckedChanged;
			// 
			// primaryKeyPanel
			// 
			resources.ApplyResources(primaryKeyPanel, "primaryKeyPanel");
			primaryKeyPanel.Controls.Add(primaryKeyTableLabel);
			primaryKeyPanel.Controls.Add(primaryKeyColumnsLabel);
			primaryKeyPanel.Controls.Add(primaryKeyTableComboBox);
			primaryKeyPanel.Controls.Add(primaryKeyColumn1ComboBox);
			primaryKeyPanel.Controls.Add(primaryKeyColumn3ComboBox);
			primaryKeyPanel.Controls.Add(primaryKeyColumn2ComboBox);
			primaryKeyPanel.Name = "primaryKeyPanel";
			// 
			// splitPanel
			// 
			resources.ApplyResources(splitPanel, "splitPanel");
			splitPanel.Controls.Add(foreignKeyPanel, 0, 0);
			splitPanel.Controls.Add(primaryKeyPanel, 1, 0);
			splitPanel.Name = "splitPanel";
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += HelpButtonClick;
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// TabularVirtualJoinViewsRelationDialog
			// 
			AcceptButton = saveButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(helpButton);
			Controls.Add(splitPanel);
			Controls.Add(cancelButton);
			Controls.Add(saveButton);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "TabularVirtualJoinViewsRelationDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			Load += AddVirtualJoinViewsRelationDialogLoad;
			foreignKeyPanel.ResumeLayout(false);
			foreignKeyPanel.PerformLayout();
			primaryKeyPanel.ResumeLayout(false);
			primaryKeyPanel.PerformLayout();
			splitPanel.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
