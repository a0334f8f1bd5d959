namespace Elteno.Dxp.Forms.Visuals.Plots {
	partial class CrossTableTotalsPropertyPage {
	
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListView totalsListView;
		private System.Windows.Forms.Label showSubtotalsForLabel;
		private System.Windows.Forms.RadioButton beforeRadioButton;
		private System.Windows.Forms.RadioButton afterRadioButton;
		private System.Windows.Forms.Label showSubtotalsLabel;
		private LabelWithDivider calculationsLabel;
		private System.Windows.Forms.RadioButton underlyingRowValues;
		private System.Windows.Forms.RadioButton sumOfCellValues;
		private System.Windows.Forms.GroupBox calculateTotalsGroupBox;
		private System.Windows.Forms.ListView calculationsListView;
		private System.Windows.Forms.ColumnHeader expressionHeader;
		private System.Windows.Forms.ColumnHeader calculationHeader;
		private System.Windows.Forms.ColumnHeader column;

		/// <summary>
		/// Initializes the control.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrossTableTotalsPropertyPage));
			this.totalsListView = new System.Windows.Forms.ListView();
			this.column = new System.Windows.Forms.ColumnHeader();
			this.showSubtotalsForLabel = new System.Windows.Forms.Label();
			this.beforeRadioButton = new System.Windows.Forms.RadioButton();
			this.afterRadioButton = new System.Windows.Forms.RadioButton();
			this.showSubtotalsLabel = new System.Windows.Forms.Label();
			this.calculationsLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.underlyingRowValues = new System.Windows.Forms.RadioButton();
			this.sumOfCellValues = new System.Windows.Forms.RadioButton();
			this.calculateTotalsGroupBox = new System.Windows.Forms.GroupBox();
			this.calculationsListView = new System.Windows.Forms.ListView();
			this.expressionHeader = new System.Windows.Forms.ColumnHeader();
			this.calculationHeader = new System.Windows.Forms.ColumnHeader();
			this.calculateTotalsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// totalsListView
			// 
			resources.ApplyResources(this.totalsListView, "totalsListView");
			this.totalsListView.CheckBoxes = true;
			this.totalsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.column});
			this.totalsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.totalsListView.HideSelection = false;
			this.totalsListView.MultiSelect = false;
			this.totalsListView.Name = "totalsListView";
			this.totalsListView.ShowGroups = false;
			this.totalsListView.ShowItemToolTips = true;
			this.totalsListView.UseCompatibleStateImageBehavior = false;
			this.totalsListView.View = System.Windows.Forms.View.Details;
			// 
			// showSubtotalsForLabel
			// 
			resources.ApplyResources(this.showSubtotalsForLabel, "showSubtotalsForLabel");
			this.showSubtotalsForLabel.Name = "showSubtotalsForLabel";
			// 
			// beforeRadioButton
			// 
			resources.ApplyResources(this.beforeRadioButton, "beforeRadioButton");
			this.beforeRadioButton.Name = "beforeRadioButton";
			this.beforeRadioButton.TabStop = true;
			this.beforeRadioButton.UseVisualStyleBackColor = true;
			this.beforeRadioButton.CheckedChanged += new System.EventHandler(this.AlignmentRadioButtonsCheckedChanged);
			// 
			// afterRadioButton
			// 
			resources.ApplyResources(this.afterRadioButton, "afterRadioButton");
			this.afterRadioButton.Name = "afterRadioButton";
			this.afterRadioButton.TabStop = true;
			this.afterRadioButton.UseVisualStyleBackColor = true;
			this.afterRadioButton.CheckedChanged += new System.EventHandler(this.AlignmentRadioButtonsCheckedChanged);
			// 
			// showSubtotalsLabel
			// 
			resources.ApplyResources(this.showSubtotalsLabel, "showSubtotalsLabel");
			this.showSubtotalsLabel.Name = "showSubtotalsLabel";
			// 
			// calculationsLabel
			// 
			resources.ApplyResources(this.calculationsLabel, "calculationsLabel");
			this.calculationsLabel.Name = "calculationsLabel";
			// 
			// underlyingRowValues
			// 
			resources.ApplyResources(this.underlyingRowValues, "underlyingRowValues");
			this.underlyingRowValues.Name = "underlyingRowValues";
			this.underlyingRowValues.TabStop = true;
			this.underlyingRowValues.UseVisualStyleBackColor = true;
			this.underlyingRowValues.CheckedChanged += new System.EventHandler(this.UnderlyingRowValuesCheckedChanged);
			// 
			// sumOfCellValues
			// 
			resources.ApplyResources(this.sumOfCellValues, "sumOfCellValues");
			this.sumOfCellValues.Name = "sumOfCellValues";
			this.sumOfCellValues.TabStop = true;
			this.sumOfCellValues.UseVisualStyleBackColor = true;
			this.sumOfCellValues.CheckedChanged += new System.EventHandler(this.SumOfCellValuesCheckedChanged);
			// 
			// calculateTotalsGroupBox
			// 
			resources.ApplyResources(this.calculateTotalsGroupBox, "calculateTotalsGroupBox");
			this.calculateTotalsGroupBox.Controls.Add(this.underlyingRowValues);
			this.calculateTotalsGroupBox.Controls.Add(this.sumOfCellValues);
			this.calculateTotalsGroupBox.Name = "calculateTotalsGroupBox";
			this.calculateTotalsGroupBox.TabStop = false;
			// 
			// calculationsListView
			// 
			resources.ApplyResources(this.calculationsListView, "calculationsListView");
			this.calculationsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.expressionHeader,
			this.calculationHeader});
			this.calculationsListView.FullRowSelect = true;
			this.calculationsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.calculationsListView.HideSelection = false;
			this.calculationsListView.MultiSelect = false;
			this.calculationsListView.Name = "calculationsListView";
			this.calculationsListView.UseCompatibleStateImageBehavior = false;
			this.calculationsListView.View = System.Windows.Forms.View.Details;
			this.calculationsListView.SelectedIndexChanged += new System.EventHandler(this.CalculationsListViewSelectedIndexChanged);
			// 
			// expressionHeader
			// 
			resources.ApplyResources(this.expressionHeader, "expressionHeader");
			// 
			// calculationHeader
			// 
			resources.ApplyResources(this.calculationHeader, "calculationHeader");
			// 
			// CrossTableTotalsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.calculationsListView);
			this.Controls.Add(this.calculateTotalsGroupBox);
			this.Controls.Add(this.calculationsLabel);
			this.Controls.Add(this.showSubtotalsLabel);
			this.Controls.Add(this.afterRadioButton);
			this.Controls.Add(this.beforeRadioButton);
			this.Controls.Add(this.showSubtotalsForLabel);
			this.Controls.Add(this.totalsListView);
			this.Name = "CrossTableTotalsPropertyPage";
			this.calculateTotalsGroupBox.ResumeLayout(false);
			this.calculateTotalsGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
