using System.Windows.Forms;

namespace Elteno.Dxp.Automation.Tasks.Views.Dialogs
{
	partial class SelectEmailAddressDialog
	{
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectEmailAddressDialog));
			this.availableListBox = new System.Windows.Forms.ListBox();
			this.searchPanel = new System.Windows.Forms.Panel();
			this.searchButton = new System.Windows.Forms.Button();
			this.searchTextTextBox = new System.Windows.Forms.TextBox();
			this.addRemovePanel = new System.Windows.Forms.Panel();
			this.addButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.selectedListBox = new System.Windows.Forms.ListBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.availableLabel = new System.Windows.Forms.Label();
			this.selectedLabel = new System.Windows.Forms.Label();
			this.searchResultCountLabel = new System.Windows.Forms.Label();
			this.searchPanel.SuspendLayout();
			this.addRemovePanel.SuspendLayout();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// availableListBox
			// 
			resources.ApplyResources(this.availableListBox, "availableListBox");
			this.availableListBox.FormattingEnabled = true;
			this.availableListBox.Name = "availableListBox";
			this.availableListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.availableListBox.Sorted = true;
			this.availableListBox.SelectedIndexChanged += new System.EventHandler(this.OnUpdateGui);
			this.availableListBox.DoubleClick += new System.EventHandler(this.AddButtonOnClick);
			// 
			// searchPanel
			// 
			resources.ApplyResources(this.searchPanel, "searchPanel");
			this.searchPanel.Controls.Add(this.searchButton);
			this.searchPanel.Controls.Add(this.searchTextTextBox);
			this.searchPanel.Name = "searchPanel";
			// 
			// searchButton
			// 
			resources.ApplyResources(this.searchButton, "searchButton");
			this.searchButton.Name = "searchButton";
			this.searchButton.UseVisualStyleBackColor = true;
			this.searchButton.Click += new System.EventHandler(this.SearchButtonOnClick);
			// 
			// searchTextTextBox
			// 
			resources.ApplyResources(this.searchTextTextBox, "searchTextTextBox");
			this.searchTextTextBox.Name = "searchTextTextBox";
			this.searchTextTextBox.TextChanged += new System.EventHandler(this.OnUpdateGui);
			this.searchTextTextBox.Enter += new System.EventHandler(this.SearchTextTextBoxOnEnter);
			this.searchTextTextBox.Leave += new System.EventHandler(this.SearchTextTextBoxOnLeave);
			// 
			// addRemovePanel
			// 
			resources.ApplyResources(this.addRemovePanel, "addRemovePanel");
			this.addRemovePanel.Controls.Add(this.addButton);
			this.addRemovePanel.Controls.Add(this.removeButton);
			this.addRemovePanel.Name = "addRemovePanel";
			this.tableLayoutPanel.SetRowSpan(this.addRemovePanel, 3);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.AddButtonOnClick);
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.RemoveButtonOnClick);
			// 
			// selectedListBox
			// 
			resources.ApplyResources(this.selectedListBox, "selectedListBox");
			this.selectedListBox.FormattingEnabled = true;
			this.selectedListBox.Name = "selectedListBox";
			this.selectedListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.selectedListBox.Sorted = true;
			this.selectedListBox.SelectedIndexChanged += new System.EventHandler(this.OnUpdateGui);
			this.selectedListBox.DoubleClick += new System.EventHandler(this.RemoveButtonOnClick);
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
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.selectedListBox, 2, 2);
			this.tableLayoutPanel.Controls.Add(this.availableListBox, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.searchPanel, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.addRemovePanel, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.availableLabel, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.selectedLabel, 2, 1);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// availableLabel
			// 
			resources.ApplyResources(this.availableLabel, "availableLabel");
			this.availableLabel.Name = "availableLabel";
			// 
			// selectedLabel
			// 
			resources.ApplyResources(this.selectedLabel, "selectedLabel");
			this.selectedLabel.Name = "selectedLabel";
			// 
			// searchResultCountLabel
			// 
			resources.ApplyResources(this.searchResultCountLabel, "searchResultCountLabel");
			this.searchResultCountLabel.Name = "searchResultCountLabel";
			// 
			// SelectEmailAddressDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.searchResultCountLabel);
			this.Controls.Add(this.tableLayoutPanel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectEmailAddressDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.SelectEmailAddressDialogOnLoad);
			this.searchPanel.ResumeLayout(false);
			this.searchPanel.PerformLayout();
			this.addRemovePanel.ResumeLayout(false);
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private TextBox searchTextTextBox;
		private Button searchButton;
		private ListBox availableListBox;
		private Button cancelButton;
		private Button okButton;
		private ListBox selectedListBox;
		private Button addButton;
		private Button removeButton;
		private Panel addRemovePanel;
		private Panel searchPanel;
		private TableLayoutPanel tableLayoutPanel;
		private Label searchResultCountLabel;
		private Label availableLabel;
		private Label selectedLabel;
	}
}
