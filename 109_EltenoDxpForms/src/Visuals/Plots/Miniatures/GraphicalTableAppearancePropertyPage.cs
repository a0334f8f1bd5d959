/*
 * Edits a graphical table's header visibility, top-N row limit, hidden-row indicator, cell
 * borders, marked-item coloring and extra value-row height. The constructor hooks UpdateControls
 * to the model's AppearanceTrigger, so each appearance change re-runs OnUpdateControls to copy
 * model values into the controls. Each control handler writes one model property and returns while
 * IsUpdating, so values set during that refresh are not written back. The hidden-rows checkbox is
 * enabled only when the top-N checkbox is checked.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {

	/// <summary>
	/// Property page for the appearance of a graphical table view.
	/// </summary>
	class GraphicalTableAppearancePropertyPage : PropertyPage {
		readonly GraphicalTable model;

		System.ComponentModel.IContainer components;
		CheckBox showHeaderColumnHeaderCheckBox;
		CheckBox showHeaderRowCheckBox;
		Label visibilityLabel;
		Label additionalValueRowHeightLabel;
		NumericUpDown additionalValueRowHeightUpDown;
		CheckBox showFirstNrowsCheckBox;
		NumericUpDown showOnlyFirstNrowsUpDown;
		CheckBox showCellBordersCheckBox;
		CheckBox indicateHiddenRowsCheckBox;
		CheckBox useSeparateColorForMarkedItems;

		/// <summary>
		/// Creates a new instance of GraphicalTableAppearancePage
		/// </summary>
		/// <param name="model">the model to set properties on</param>
		/// <param name="topicId">index to the online help</param>
		public GraphicalTableAppearancePropertyPage(GraphicalTable model, string topicId)
			: base(topicId) {

			InitializeComponent();

			// Set after InitializeComponent, so it overrides any maximum applied from resources;
			// the designer constructor applies the same cap.
			this.additionalValueRowHeightUpDown.Maximum = 200; // See IZ 23857 for discussion

			// InitializeComponent never creates a container, so one is made here and Dispose
			// always has components to dispose for instances built this way.
			if (components == null) {
				components = new System.ComponentModel.Container();
			}
			this.model = model;
			
			EventManager.AddEventHandler(UpdateControls, this.model.AppearanceTrigger);

			UpdateControls();
		}

		// Don't delete. Needed by WindowsFormsDesigner.
		GraphicalTableAppearancePropertyPage() {
			InitializeComponent();

			this.additionalValueRowHeightUpDown.Maximum = 200; // See IZ 23857 for discussion
		}

		/// <summary>
		/// updates the controls on this property page
		/// </summary>
		protected override void OnUpdateControls() {

			base.OnUpdateControls();
			
			showHeaderColumnHeaderCheckBox.Checked = model.ShowHeaderColumnHeader;
			showHeaderRowCheckBox.Checked = model.ShowHeaderRow;
			showFirstNrowsCheckBox.Checked = model.ShowTopNRows;
			// NumericUpDown.Value throws when given a value outside Minimum..Maximum, so
			// TopNRowCount must fit the up-down's range, whose Maximum is 1000.
			showOnlyFirstNrowsUpDown.Value = model.TopNRowCount;
			indicateHiddenRowsCheckBox.Checked = model.IndicateHiddenRows;
			showCellBordersCheckBox.Checked = model.ShowCellBorders;
			// The same rule applies here with the Maximum of 200 set in the constructor.
			additionalValueRowHeightUpDown.Value = model.AdditionalValueRowHeight;
			// Follows the state just copied from ShowTopNRows, so the enabled state changes only
			// when this refresh runs.
			if (showFirstNrowsCheckBox.Checked) {
				indicateHiddenRowsCheckBox.Enabled = true;
			} else {
				indicateHiddenRowsCheckBox.Enabled = false;
			}

			useSeparateColorForMarkedItems.Checked = this.model.UseSeparateColorForMarkedItems;
		}


		/// <summary>
		/// up down value changed event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		void AdditionalValueRowHeightUpDownValueChanged(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			// Casting the decimal Value to int drops any fractional part.
			model.AdditionalValueRowHeight = (int)additionalValueRowHeightUpDown.Value;
		}

		/// <summary>
		/// show first n rows checkbox checked changed event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		void ShowFirstNrowsCheckBoxCheckedChanged(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			// The hidden-rows checkbox is enabled or disabled only later, when AppearanceTrigger
			// re-runs OnUpdateControls.
			model.ShowTopNRows = this.showFirstNrowsCheckBox.Checked;
		}

		/// <summary>
		/// show header checkbox checked changed event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		void ShowHeaderCheckBoxCheckedChanged(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			model.ShowHeaderColumnHeader = this.showHeaderColumnHeaderCheckBox.Checked;
		}

		/// <summary>
		/// show header row checkbox checked changed event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		void ShowHeaderRowCheckBoxCheckedChanged(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			model.ShowHeaderRow = this.showHeaderRowCheckBox.Checked;
		}

		/// <summary>
		/// show cell borders checkbox checked changed event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		void ShowCellBordersCheckBox_CheckedChanged(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			model.ShowCellBorders = this.showCellBordersCheckBox.Checked;
		}

		/// <summary>
		/// show only first n rows up dow value changed event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		void ShowOnlyFirstNrowsUpDownValueChanged(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			// Truncated to int in the same way as the row height.
			model.TopNRowCount = (int)showOnlyFirstNrowsUpDown.Value;
		}

		/// <summary>
		/// indicate hidden rows checkbox checked changed event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		void IndicateHiddenRowsCheckBoxCheckedChanged(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			model.IndicateHiddenRows = this.indicateHiddenRowsCheckBox.Checked;
		}

		/// <summary>
		/// Use separate color for marked items checkbox checked changed event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event arguments</param>
		void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}

			this.model.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
		}

		protected override void Dispose(bool disposing) {
			// After the public constructor, components is never null, so this branch runs whenever
			// disposing is true.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-built layout that creates and wires every control to its handler. The BeginInit
		/// and EndInit pairs on the two up-downs defer their value checks until all properties are
		/// set. The top-N up-down gets its Maximum of 1000 here, while the row-height cap of 200 is
		/// set later by the constructors.
		/// </summary>
		void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphicalTableAppearancePropertyPage));
			this.showHeaderColumnHeaderCheckBox = new CheckBox();
			this.showHeaderRowCheckBox = new CheckBox();
			this.visibilityLabel = new Label();
			this.additionalValueRowHeightLabel = new Label();
			this.additionalValueRowHeightUpDown = new NumericUpDown();
			this.showFirstNrowsCheckBox = new CheckBox();
			this.showOnlyFirstNrowsUpDown = new NumericUpDown();
			this.showCellBordersCheckBox = new CheckBox();
			this.indicateHiddenRowsCheckBox = new CheckBox();
			this.useSeparateColorForMarkedItems = new CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.additionalValueRowHeightUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.showOnlyFirstNrowsUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// showHeaderColumnHeaderCheckBox
			// 
			resources.ApplyResources(this.showHeaderColumnHeaderCheckBox, "showHeaderColumnHeaderCheckBox");
			this.showHeaderColumnHeaderCheckBox.Name = "showHeaderColumnHeaderCheckBox";
			this.showHeaderColumnHeaderCheckBox.UseVisualStyleBackColor = true;
			this.showHeaderColumnHeaderCheckBox.CheckedChanged += new EventHandler(this.ShowHeaderCheckBoxCheckedChanged);
			// 
			// showHeaderRowCheckBox
			// 
			resources.ApplyResources(this.showHeaderRowCheckBox, "showHeaderRowCheckBox");
			this.showHeaderRowCheckBox.Name = "showHeaderRowCheckBox";
			this.showHeaderRowCheckBox.UseVisualStyleBackColor = true;
			this.showHeaderRowCheckBox.CheckedChanged += new EventHandler(this.ShowHeaderRowCheckBoxCheckedChanged);
			// 
			// visibilityLabel
			// 
			resources.ApplyResources(this.visibilityLabel, "visibilityLabel");
			this.visibilityLabel.Name = "visibilityLabel";
			// 
			// additionalValueRowHeightLabel
			// 
			resources.ApplyResources(this.additionalValueRowHeightLabel, "additionalValueRowHeightLabel");
			this.additionalValueRowHeightLabel.Name = "additionalValueRowHeightLabel";
			// 
			// additionalValueRowHeightUpDown
			// 
			resources.ApplyResources(this.additionalValueRowHeightUpDown, "additionalValueRowHeightUpDown");
			this.additionalValueRowHeightUpDown.Name = "additionalValueRowHeightUpDown";
			this.additionalValueRowHeightUpDown.ValueChanged += new EventHandler(this.AdditionalValueRowHeightUpDownValueChanged);
			// 
			// showFirstNrowsCheckBox
			// 
			resources.ApplyResources(this.showFirstNrowsCheckBox, "showFirstNrowsCheckBox");
			this.showFirstNrowsCheckBox.Name = "showFirstNrowsCheckBox";
			this.showFirstNrowsCheckBox.UseVisualStyleBackColor = true;
			this.showFirstNrowsCheckBox.CheckedChanged += new EventHandler(this.ShowFirstNrowsCheckBoxCheckedChanged);
			// 
			// showOnlyFirstNrowsUpDown
			// 
			resources.ApplyResources(this.showOnlyFirstNrowsUpDown, "showOnlyFirstNrowsUpDown");
			this.showOnlyFirstNrowsUpDown.Maximum = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			this.showOnlyFirstNrowsUpDown.Name = "showOnlyFirstNrowsUpDown";
			this.showOnlyFirstNrowsUpDown.ValueChanged += new EventHandler(this.ShowOnlyFirstNrowsUpDownValueChanged);
			// 
			// showCellBordersCheckBox
			// 
			resources.ApplyResources(this.showCellBordersCheckBox, "showCellBordersCheckBox");
			this.showCellBordersCheckBox.Name = "showCellBordersCheckBox";
			this.showCellBordersCheckBox.UseVisualStyleBackColor = true;
			this.showCellBordersCheckBox.CheckedChanged += new EventHandler(this.ShowCellBordersCheckBox_CheckedChanged);
			// 
			// indicateHiddenRowsCheckBox
			// 
			resources.ApplyResources(this.indicateHiddenRowsCheckBox, "indicateHiddenRowsCheckBox");
			this.indicateHiddenRowsCheckBox.Name = "indicateHiddenRowsCheckBox";
			this.indicateHiddenRowsCheckBox.UseVisualStyleBackColor = true;
			this.indicateHiddenRowsCheckBox.CheckedChanged += new EventHandler(this.IndicateHiddenRowsCheckBoxCheckedChanged);
			// 
			// useSeparateColorForMarkedItems
			// 
			resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			this.useSeparateColorForMarkedItems.CheckedChanged += new EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
			// 
			// GraphicalTableAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.indicateHiddenRowsCheckBox);
			this.Controls.Add(this.showCellBordersCheckBox);
			this.Controls.Add(this.showOnlyFirstNrowsUpDown);
			this.Controls.Add(this.showFirstNrowsCheckBox);
			this.Controls.Add(this.additionalValueRowHeightLabel);
			this.Controls.Add(this.additionalValueRowHeightUpDown);
			this.Controls.Add(this.visibilityLabel);
			this.Controls.Add(this.showHeaderRowCheckBox);
			this.Controls.Add(this.showHeaderColumnHeaderCheckBox);
			this.Name = "GraphicalTableAppearancePropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.additionalValueRowHeightUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.showOnlyFirstNrowsUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
