namespace Elteno.Dxp.Forms.Data.Access.Olap
{
	internal sealed partial class PromptSettingsControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Label filterTypeLabel;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PromptSettingsControl));
			this.promptCheckBox = new System.Windows.Forms.CheckBox();
			this.promptTypeComboBox = new System.Windows.Forms.ComboBox();
			this.orderOfPromptsButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.filterTypePanel = new System.Windows.Forms.Panel();
			this.minSelectionsPanel = new System.Windows.Forms.Panel();
			this.minSelectionsUpDown = new System.Windows.Forms.NumericUpDown();
			this.maxSelectionsPanel = new System.Windows.Forms.Panel();
			this.maxSelectionsUpDown = new ZeroAsEmptyStringNumericUpDown();
			this.bottomPanel = new System.Windows.Forms.Panel();
			this.promptDescriptionTextbox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.loadValuesAutomaticallyCheckBox = new System.Windows.Forms.CheckBox();
			filterTypeLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label descriptionLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label maxSelectionsLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label minSelectionsLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel.SuspendLayout();
			this.filterTypePanel.SuspendLayout();
			this.minSelectionsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.minSelectionsUpDown)).BeginInit();
			this.maxSelectionsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxSelectionsUpDown)).BeginInit();
			this.bottomPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// filterTypeLabel
			// 
			resources.ApplyResources(filterTypeLabel, "filterTypeLabel");
			filterTypeLabel.Name = "filterTypeLabel";
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(descriptionLabel, "descriptionLabel");
			descriptionLabel.Name = "descriptionLabel";
			// 
			// maxSelectionsLabel
			// 
			resources.ApplyResources(maxSelectionsLabel, "maxSelectionsLabel");
			maxSelectionsLabel.Name = "maxSelectionsLabel";
			// 
			// minSelectionsLabel
			// 
			resources.ApplyResources(minSelectionsLabel, "minSelectionsLabel");
			minSelectionsLabel.Name = "minSelectionsLabel";
			// 
			// promptCheckBox
			// 
			resources.ApplyResources(this.promptCheckBox, "promptCheckBox");
			this.promptCheckBox.Name = "promptCheckBox";
			this.promptCheckBox.UseVisualStyleBackColor = true;
			this.promptCheckBox.CheckedChanged += new System.EventHandler(this.PromptCheckBoxCheckedChanged);
			// 
			// promptTypeComboBox
			// 
			resources.ApplyResources(this.promptTypeComboBox, "promptTypeComboBox");
			this.promptTypeComboBox.DisplayMember = "DisplayName";
			this.promptTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.promptTypeComboBox.FormattingEnabled = true;
			this.promptTypeComboBox.Items.AddRange(new object[] {
			resources.GetString("promptTypeComboBox.Items"),
			resources.GetString("promptTypeComboBox.Items1"),
			resources.GetString("promptTypeComboBox.Items2"),
			resources.GetString("promptTypeComboBox.Items3")});
			this.promptTypeComboBox.Name = "promptTypeComboBox";
			this.promptTypeComboBox.ValueMember = "PromptType";
			this.promptTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.PromptTypeComboBoxChanged);
			// 
			// orderOfPromptsButton
			// 
			resources.ApplyResources(this.orderOfPromptsButton, "orderOfPromptsButton");
			this.orderOfPromptsButton.Name = "orderOfPromptsButton";
			this.orderOfPromptsButton.UseVisualStyleBackColor = true;
			this.orderOfPromptsButton.Click += new System.EventHandler(this.OrderOfPromptsButtonClick);
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.filterTypePanel, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.minSelectionsPanel, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.maxSelectionsPanel, 1, 1);
			this.tableLayoutPanel.Controls.Add(this.bottomPanel, 0, 3);
			this.tableLayoutPanel.Controls.Add(this.loadValuesAutomaticallyCheckBox, 0, 2);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// filterTypePanel
			// 
			this.tableLayoutPanel.SetColumnSpan(this.filterTypePanel, 2);
			this.filterTypePanel.Controls.Add(filterTypeLabel);
			this.filterTypePanel.Controls.Add(this.promptTypeComboBox);
			resources.ApplyResources(this.filterTypePanel, "filterTypePanel");
			this.filterTypePanel.Name = "filterTypePanel";
			// 
			// minSelectionsPanel
			// 
			this.minSelectionsPanel.Controls.Add(this.minSelectionsUpDown);
			this.minSelectionsPanel.Controls.Add(minSelectionsLabel);
			resources.ApplyResources(this.minSelectionsPanel, "minSelectionsPanel");
			this.minSelectionsPanel.Name = "minSelectionsPanel";
			// 
			// minSelectionsUpDown
			// 
			resources.ApplyResources(this.minSelectionsUpDown, "minSelectionsUpDown");
			this.minSelectionsUpDown.Maximum = new decimal(new int[] {
			999999,
			0,
			0,
			0});
			this.minSelectionsUpDown.Minimum = new decimal(new int[] {
			0,
			0,
			0,
			0});
			this.minSelectionsUpDown.Name = "minSelectionsUpDown";
			this.minSelectionsUpDown.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.minSelectionsUpDown.ValueChanged += new System.EventHandler(this.MinSelectionsValueChanged);
			// 
			// maxSelectionsPanel
			// 
			this.maxSelectionsPanel.Controls.Add(maxSelectionsLabel);
			this.maxSelectionsPanel.Controls.Add(this.maxSelectionsUpDown);
			resources.ApplyResources(this.maxSelectionsPanel, "maxSelectionsPanel");
			this.maxSelectionsPanel.Name = "maxSelectionsPanel";
			// 
			// maxSelectionsUpDown
			// 
			resources.ApplyResources(this.maxSelectionsUpDown, "maxSelectionsUpDown");
			this.maxSelectionsUpDown.Maximum = new decimal(new int[] {
			999999,
			0,
			0,
			0});
			this.maxSelectionsUpDown.Name = "maxSelectionsUpDown";
			this.maxSelectionsUpDown.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.maxSelectionsUpDown.ValueChanged += new System.EventHandler(this.MaxSelectionsValueChanged);
			// 
			// bottomPanel
			// 
			this.tableLayoutPanel.SetColumnSpan(this.bottomPanel, 2);
			this.bottomPanel.Controls.Add(descriptionLabel);
			this.bottomPanel.Controls.Add(this.promptDescriptionTextbox);
			this.bottomPanel.Controls.Add(this.orderOfPromptsButton);
			resources.ApplyResources(this.bottomPanel, "bottomPanel");
			this.bottomPanel.Name = "bottomPanel";
			// 
			// promptDescriptionTextbox
			// 
			this.promptDescriptionTextbox.AcceptsReturn = true;
			resources.ApplyResources(this.promptDescriptionTextbox, "promptDescriptionTextbox");
			this.promptDescriptionTextbox.Name = "promptDescriptionTextbox";
			this.promptDescriptionTextbox.TextChanged += new System.EventHandler(this.PromptDescriptionTextboxChanged);
			// 
			// loadValuesAutomaticallyCheckBox
			// 
			resources.ApplyResources(this.loadValuesAutomaticallyCheckBox, "loadValuesAutomaticallyCheckBox");
			this.tableLayoutPanel.SetColumnSpan(this.loadValuesAutomaticallyCheckBox, 2);
			this.loadValuesAutomaticallyCheckBox.Name = "loadValuesAutomaticallyCheckBox";
			this.loadValuesAutomaticallyCheckBox.UseVisualStyleBackColor = true;
			this.loadValuesAutomaticallyCheckBox.CheckedChanged += new System.EventHandler(this.LoadValuesAutomaticallyChanged);
			// 
			// PromptSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.promptCheckBox);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "PromptSettingsControl";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.filterTypePanel.ResumeLayout(false);
			this.filterTypePanel.PerformLayout();
			this.minSelectionsPanel.ResumeLayout(false);
			this.minSelectionsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.minSelectionsUpDown)).EndInit();
			this.maxSelectionsPanel.ResumeLayout(false);
			this.maxSelectionsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxSelectionsUpDown)).EndInit();
			this.bottomPanel.ResumeLayout(false);
			this.bottomPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.CheckBox promptCheckBox;
		private System.Windows.Forms.ComboBox promptTypeComboBox;
		private System.Windows.Forms.Button orderOfPromptsButton;
		private Elteno.Dxp.Forms.Application.MultilineTextbox promptDescriptionTextbox;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Panel filterTypePanel;
		private System.Windows.Forms.Panel minSelectionsPanel;
		private System.Windows.Forms.Panel bottomPanel;
		private ZeroAsEmptyStringNumericUpDown maxSelectionsUpDown;
		private System.Windows.Forms.NumericUpDown minSelectionsUpDown;
		private System.Windows.Forms.CheckBox loadValuesAutomaticallyCheckBox;
		private System.Windows.Forms.Panel maxSelectionsPanel;
	}
}
