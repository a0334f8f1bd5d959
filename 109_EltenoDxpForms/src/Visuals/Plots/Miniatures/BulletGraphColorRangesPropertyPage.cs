/*
 * Edits a bullet graph's color ranges with a checkbox that toggles the model's ShowColorRanges, a
 * button that appends a range, and a panel holding one child control per range. The constructor
 * hooks UpdateControls to triggers on the range collection's Items and on ShowColorRanges, so
 * model changes re-sync the page. OnUpdateControls reconciles the panel by keeping controls whose
 * range still exists, disposing those whose range is gone, creating controls for new ranges, and
 * restacking them in collection order. The two handlers only write to the model and return early
 * while IsUpdating, so the panel is rebuilt through the triggers rather than directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {
	[DoNotUseOutsideAssembly]
	class BulletGraphColorRangesPropertyPage : PropertyPage {
		readonly BulletGraphMiniatureVisualization model;

		System.ComponentModel.IContainer components;
		CheckBox enableRangesCheckBox;
		Panel rangesPanel;
		Button addButton;
		Label label1;

		public BulletGraphColorRangesPropertyPage(BulletGraphMiniatureVisualization model, string topicId)
			: base(topicId) {

			InitializeComponent();
			this.model = model;

			Trigger colorRangesTrigger = Trigger.CreatePropertyTrigger(this.model.ColorRanges, new[] {
				BulletGraphColorRangeCollection.PropertyNames.Items,
			});

			Trigger showColorRangesTrigger = Trigger.CreatePropertyTrigger(this.model, new[] {
				BulletGraphMiniatureVisualization.PropertyNames.ShowColorRanges
			});

			// A single handler serves both triggers, so an added or removed range and a toggled
			// flag cause the same full refresh.
			EventManager.AddEventHandler(UpdateControls, colorRangesTrigger, showColorRangesTrigger);

			// Initial sync, so the page shows the model's state before any trigger fires.
			UpdateControls();
		}

		// Don't delete. Needed by WindowsFormsDesigner.
		BulletGraphColorRangesPropertyPage() {
			InitializeComponent();
		}

		protected override void OnUpdateControls() {

			base.OnUpdateControls();

			bool showColorRanges = this.model.ShowColorRanges;

			this.enableRangesCheckBox.Checked = showColorRanges;
			this.rangesPanel.Enabled = showColorRanges;
			this.addButton.Enabled = showColorRanges;

			UpdateRangesPanel();
		}

		void UpdateRangesPanel() {

			this.rangesPanel.SuspendLayout();
			// Maps each range to the control already showing it; Add throws on a duplicate key, so
			// each range may back at most one control in the panel.
			var oldRangeControls = new Dictionary<BulletGraphColorRange, BulletGraphColorRangeControl>();

			foreach (var control in this.rangesPanel.Controls) {
				var rangeControl = control as BulletGraphColorRangeControl;
				if (rangeControl != null) {
					oldRangeControls.Add(rangeControl.Model, rangeControl);
				}
			}

			var removedRangeControls = new List<BulletGraphColorRangeControl>();

			// Stale controls are collected first and removed in a separate loop, because removing
			// from the dictionary while enumerating its Values would break the enumeration.
			foreach (var rangeControl in oldRangeControls.Values) {
				if ( ! this.model.ColorRanges.Contains(rangeControl.Model)) {
					removedRangeControls.Add(rangeControl);
				}
			}

			foreach (var removedRangeControl in removedRangeControls) {
				oldRangeControls.Remove(removedRangeControl.Model);
				this.rangesPanel.Controls.Remove(removedRangeControl);
				removedRangeControl.Dispose();
			}

			foreach (var colorRange in this.model.ColorRanges) {
				if ( ! oldRangeControls.ContainsKey(colorRange)) {
					var rangeControl = new BulletGraphColorRangeControl(colorRange, this.model.ColorRanges);
					// Fills the panel's width minus its margin and padding; the Top, Left and
					// Right anchor then keeps the control stretching with the panel.
					rangeControl.Width = this.rangesPanel.Width - this.rangesPanel.Margin.Horizontal -
						this.rangesPanel.Padding.Horizontal;
					rangeControl.Anchor = (AnchorStyles) ((int) AnchorStyles.Top | (int) AnchorStyles.Left | (int) AnchorStyles.Right);
					this.rangesPanel.Controls.Add(rangeControl);
					oldRangeControls.Add(colorRange, rangeControl);
				}
			}

			// Because the BulletGraphRangeControls don't anchor to the bottom,
			// we need to re-flow the layout when we add and remove them to keep them aligned.
			Point nextLocation = new Point(0, 6);
			// Stacks the controls in collection order from y = 6, each starting at the previous
			// one's Bottom; three controls 30 high land at 6, 36 and 66.
			foreach (var colorRange in this.model.ColorRanges) {
				// This lookup cannot miss, since every range in the collection got a control in
				// the loop above.
				var control = oldRangeControls[colorRange];
				control.Location = nextLocation;
				nextLocation = new Point(0, control.Bottom);
			}
			this.rangesPanel.ResumeLayout();
		}

		void AddButtonClick(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			// start with last range color
			var newColor = BulletGraphColorRangeCollection.InitialRangeColor;
			// With no ranges the initial range color is used; otherwise the new color is derived
			// from the last range's color.
			if (this.model.ColorRanges.Count > 0) {
				newColor = this.model.ColorRanges[this.model.ColorRanges.Count - 1].Color;

				// find closest color in palette
				var closestDistance = double.MaxValue;
				var closestIndex = 0;
				// The last nine palette entries are left out of the search, and the strict
				// less-than keeps the earliest index on ties.
				for (var i = 0; i < ColorPalette.PaletteColors.Length - 9; ++i) {
					var color = ColorPalette.PaletteColors[i];
					var distance = Elteno.Dxp.Framework.Drawing.ColorPalette.ColorDistance(newColor, color);
					if (distance < closestDistance) {
						closestDistance = distance;
						closestIndex = i;
					}
				}

				// Steps nine places back in the palette: a closest index of 12 yields entry 3,
				// while an index of 9 or less keeps the last range's color as it is.
				if (closestIndex > 9) {
					newColor = ColorPalette.PaletteColors[closestIndex - 9];
				}
			}

			// The new control is not added here; it appears once the Items trigger runs
			// UpdateRangesPanel.
			this.model.ColorRanges.AddNew(newColor, string.Empty);
		}

		void EnableRangesCheckBoxCheckedChanged(object sender, EventArgs e) {

			if (IsUpdating) {
				return;
			}

			// The panel and the add button are enabled or disabled afterwards, when the
			// ShowColorRanges trigger refreshes the page.
			this.model.ShowColorRanges = this.enableRangesCheckBox.Checked;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulletGraphColorRangesPropertyPage));
			this.enableRangesCheckBox = new CheckBox();
			this.rangesPanel = new Panel();
			this.addButton = new Button();
			this.label1 = new Label();
			this.SuspendLayout();
			// 
			// enableRangesCheckBox
			// 
			resources.ApplyResources(this.enableRangesCheckBox, "enableRangesCheckBox");
			this.enableRangesCheckBox.Name = "enableRangesCheckBox";
			this.enableRangesCheckBox.UseVisualStyleBackColor = true;
			this.enableRangesCheckBox.CheckedChanged += new EventHandler(this.EnableRangesCheckBoxCheckedChanged);
			// 
			// rangesPanel
			// 
			resources.ApplyResources(this.rangesPanel, "rangesPanel");
			this.rangesPanel.BackColor = SystemColors.Control;
			this.rangesPanel.Name = "rangesPanel";
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new EventHandler(this.AddButtonClick);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// BulletGraphColorRangesPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.rangesPanel);
			this.Controls.Add(this.enableRangesCheckBox);
			this.Name = "BulletGraphColorRangesPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
