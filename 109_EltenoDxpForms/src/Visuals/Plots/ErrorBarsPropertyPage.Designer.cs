namespace Elteno.Dxp.Forms.Visuals.Plots {
	partial class ErrorBarsPropertyPage {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorBarsPropertyPage));
			this.includeInRangeCheckBox = new System.Windows.Forms.CheckBox();
			this.showEndCapsCheckBox = new System.Windows.Forms.CheckBox();
			this.colorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.colorCustom = new System.Windows.Forms.RadioButton();
			this.colorSameAsMarker = new System.Windows.Forms.RadioButton();
			this.colorLabel = new System.Windows.Forms.Label();
			this.lowerAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.lowerLabel = new System.Windows.Forms.Label();
			this.upperAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.upperLabel = new System.Windows.Forms.Label();
			this.visibleErrorBarsLabel = new System.Windows.Forms.Label();
			this.settingsGroupBox = new System.Windows.Forms.GroupBox();
			this.errorBarsListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.settingsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// includeInRangeCheckBox
			// 
			resources.ApplyResources(this.includeInRangeCheckBox, "includeInRangeCheckBox");
			this.includeInRangeCheckBox.Name = "includeInRangeCheckBox";
			this.includeInRangeCheckBox.UseVisualStyleBackColor = true;
			this.includeInRangeCheckBox.CheckedChanged += new System.EventHandler(this.includeInRangeCheckBox_CheckedChanged);
			// 
			// showEndCapsCheckBox
			// 
			resources.ApplyResources(this.showEndCapsCheckBox, "showEndCapsCheckBox");
			this.showEndCapsCheckBox.Name = "showEndCapsCheckBox";
			this.showEndCapsCheckBox.UseVisualStyleBackColor = true;
			this.showEndCapsCheckBox.CheckedChanged += new System.EventHandler(this.showEndCapsCheckBox_CheckedChanged);
			// 
			// colorComboBox
			// 
			this.colorComboBox.Color = System.Drawing.Color.Empty;
			this.colorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.colorComboBox.DropDownHeight = 1;
			this.colorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.colorComboBox.DropDownWidth = 1;
			this.colorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.colorComboBox, "colorComboBox");
			this.colorComboBox.Name = "colorComboBox";
			this.colorComboBox.ColorChanged += new System.EventHandler(this.colorComboBox_ColorChanged);
			// 
			// colorCustom
			// 
			resources.ApplyResources(this.colorCustom, "colorCustom");
			this.colorCustom.Name = "colorCustom";
			this.colorCustom.TabStop = true;
			this.colorCustom.UseVisualStyleBackColor = true;
			this.colorCustom.CheckedChanged += new System.EventHandler(this.colorRadio_CheckedChanged);
			// 
			// colorSameAsMarker
			// 
			resources.ApplyResources(this.colorSameAsMarker, "colorSameAsMarker");
			this.colorSameAsMarker.Name = "colorSameAsMarker";
			this.colorSameAsMarker.TabStop = true;
			this.colorSameAsMarker.UseVisualStyleBackColor = true;
			this.colorSameAsMarker.CheckedChanged += new System.EventHandler(this.colorRadio_CheckedChanged);
			// 
			// colorLabel
			// 
			resources.ApplyResources(this.colorLabel, "colorLabel");
			this.colorLabel.Name = "colorLabel";
			// 
			// lowerAxisTrayControl
			// 
			this.lowerAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.lowerAxisTrayControl, "lowerAxisTrayControl");
			this.lowerAxisTrayControl.BackColor = System.Drawing.SystemColors.Window;
			this.lowerAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.lowerAxisTrayControl.Centered = false;
			this.lowerAxisTrayControl.Name = "lowerAxisTrayControl";
			this.lowerAxisTrayControl.ShowBorder = true;
			this.lowerAxisTrayControl.Vertical = false;
			// 
			// lowerLabel
			// 
			resources.ApplyResources(this.lowerLabel, "lowerLabel");
			this.lowerLabel.Name = "lowerLabel";
			// 
			// upperAxisTrayControl
			// 
			this.upperAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.upperAxisTrayControl, "upperAxisTrayControl");
			this.upperAxisTrayControl.BackColor = System.Drawing.SystemColors.Window;
			this.upperAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.upperAxisTrayControl.Centered = false;
			this.upperAxisTrayControl.Name = "upperAxisTrayControl";
			this.upperAxisTrayControl.ShowBorder = true;
			this.upperAxisTrayControl.Vertical = false;
			// 
			// upperLabel
			// 
			resources.ApplyResources(this.upperLabel, "upperLabel");
			this.upperLabel.Name = "upperLabel";
			// 
			// visibleErrorBarsLabel
			// 
			resources.ApplyResources(this.visibleErrorBarsLabel, "visibleErrorBarsLabel");
			this.visibleErrorBarsLabel.Name = "visibleErrorBarsLabel";
			// 
			// settingsGroupBox
			// 
			resources.ApplyResources(this.settingsGroupBox, "settingsGroupBox");
			this.settingsGroupBox.Controls.Add(this.lowerAxisTrayControl);
			this.settingsGroupBox.Controls.Add(this.lowerLabel);
			this.settingsGroupBox.Controls.Add(this.upperAxisTrayControl);
			this.settingsGroupBox.Controls.Add(this.upperLabel);
			this.settingsGroupBox.Controls.Add(this.includeInRangeCheckBox);
			this.settingsGroupBox.Controls.Add(this.showEndCapsCheckBox);
			this.settingsGroupBox.Controls.Add(this.colorComboBox);
			this.settingsGroupBox.Controls.Add(this.colorCustom);
			this.settingsGroupBox.Controls.Add(this.colorSameAsMarker);
			this.settingsGroupBox.Controls.Add(this.colorLabel);
			this.settingsGroupBox.Name = "settingsGroupBox";
			this.settingsGroupBox.TabStop = false;
			// 
			// errorBarsListView
			// 
			resources.ApplyResources(this.errorBarsListView, "errorBarsListView");
			this.errorBarsListView.CheckBoxes = true;
			this.errorBarsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.errorBarsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.errorBarsListView.HideSelection = false;
			this.errorBarsListView.MultiSelect = false;
			this.errorBarsListView.Name = "errorBarsListView";
			this.errorBarsListView.ShowGroups = false;
			this.errorBarsListView.ShowItemToolTips = true;
			this.errorBarsListView.UseCompatibleStateImageBehavior = false;
			this.errorBarsListView.View = System.Windows.Forms.View.Details;
			this.errorBarsListView.SelectedIndexChanged += new System.EventHandler(this.errorBarsListView_SelectedIndexChanged);
			this.errorBarsListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.errorBarsListView_ItemCheck);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// ErrorBarsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.errorBarsListView);
			this.Controls.Add(this.settingsGroupBox);
			this.Controls.Add(this.visibleErrorBarsLabel);
			this.Name = "ErrorBarsPropertyPage";
			this.settingsGroupBox.ResumeLayout(false);
			this.settingsGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.CheckBox includeInRangeCheckBox;
		private System.Windows.Forms.CheckBox showEndCapsCheckBox;
		private Elteno.Dxp.Forms.Visuals.ColorComboBox colorComboBox;
		private System.Windows.Forms.RadioButton colorCustom;
		private System.Windows.Forms.RadioButton colorSameAsMarker;
		private System.Windows.Forms.Label colorLabel;
		private Elteno.Dxp.Forms.Visuals.AxisTrayControl lowerAxisTrayControl;
		private System.Windows.Forms.Label lowerLabel;
		private Elteno.Dxp.Forms.Visuals.AxisTrayControl upperAxisTrayControl;
		private System.Windows.Forms.Label upperLabel;
		private System.Windows.Forms.Label visibleErrorBarsLabel;
		private System.Windows.Forms.GroupBox settingsGroupBox;
		private System.Windows.Forms.ListView errorBarsListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
	}
}
