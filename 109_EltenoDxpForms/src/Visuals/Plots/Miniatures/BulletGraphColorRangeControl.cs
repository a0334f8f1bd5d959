/*
 * Edits one entry of a bullet graph color range collection: its color, its display name and,
 * through a tray, its expression. It holds both the range and the collection because which
 * controls show and how removal works depend on the range's position. It refreshes when the
 * range's Color or DisplayName changes or the collection's Items change, and the updatingcontrols
 * flag stops handlers from writing back during a refresh.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
	[DoNotUseOutsideAssembly]
	internal class BulletGraphColorRangeControl : UserControl
	{
		private readonly BulletGraphColorRange model;
		private readonly BulletGraphColorRangeCollection ranges;
		private bool updatingcontrols;
		private System.ComponentModel.IContainer components = null;
		private ColorComboBox colorComboBox;
		private Elteno.Dxp.Forms.Components.TextBoxWithUserInstruction nameTextBox;
		private AxisTrayControl expressionTrayControl;
		private System.Windows.Forms.Button removeButton;

		public BulletGraphColorRangeControl(BulletGraphColorRange model, BulletGraphColorRangeCollection ranges)
			: this()
		{
			this.ranges = ranges;
			this.model = model;
			expressionTrayControl.AutoSize = false;
			var expressionAdapter = new PlotColumnExpressionAdapter(model.ExpressionColumn, true, false);
			expressionTrayControl.Init(expressionAdapter);
			colorComboBox.Palette = ColorPalette.PaletteColors;
			nameTextBox.SetInstruction(Resources.BulletGraphColorRangeEmptyNameInstruction);
			// The designer code does not create a container, so one is made here. It is handed to
			// the event manager and is disposed in Dispose.
			if (this.components == null)
			{
				this.components = new System.ComponentModel.Container();
			}
			var eventManager = new ExternalEventManager(this.components);
			eventManager.AddEventHandler(new ExternalEventHandler(UpdateControls),
				Trigger.CreatePropertyTrigger(this.model,
					BulletGraphColorRange.PropertyNames.Color,
					BulletGraphColorRange.PropertyNames.DisplayName), Trigger.CreatePropertyTrigger(this.ranges, BulletGraphColorRangeCollection.PropertyNames.Items));
			UpdateControls();
		}

		private BulletGraphColorRangeControl()
		{
			this.InitializeComponent();
		}

		internal BulletGraphColorRange Model
		{
			get
			{
				return this.model;
			}
		}

		private void UpdateControls()
		{
			updatingcontrols = true;
			// True for every range except the last one. With ranges A, B, C, only A and B show the
			// expression tray and the remove button. The collection must hold at least one item.
			var lastProperty = this.model != this.ranges[this.ranges.Count - 1];
			this.expressionTrayControl.Visible = lastProperty;
			this.removeButton.Visible = lastProperty;
			this.nameTextBox.Text = this.model.DisplayName;
			this.colorComboBox.Color = this.model.Color;
			updatingcontrols = false;
		}

		private void ColorComboBoxColorChanged(object sender, EventArgs e)
		{
			if (updatingcontrols)
			{
				return;
			}
			this.model.Color = this.colorComboBox.Color;
		}

		private void NameTextBoxLeave(object sender, EventArgs e)
		{
			if (updatingcontrols)
			{
				return;
			}
			// The name is trimmed and stored only when focus leaves the box, not on each
			// keystroke.
			this.model.DisplayName = this.nameTextBox.Text.Trim();
		}

		private void RemoveButtonClick(object sender, EventArgs e)
		{
			if (updatingcontrols)
			{
				return;
			}
			// For a range that is not last, removal keeps this range and drops the next one: with
			// A, B, C, removing A gives A B's expression and deletes B, leaving A, C.
			var index = this.ranges.IndexOf(model);
			if (index < this.ranges.Count - 1)
			{
				var next = this.ranges[index + 1];
				// Both changes run in one transaction so they are applied as a single step.
				this.model.Transactions.ExecuteTransaction(delegate()
				{
					this.model.Expression = next.Expression;
					this.ranges.Remove(next);
				});
			}
			else
			{
				// Reached for the last range, which is removed itself.
				this.ranges.Remove(model);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Also disposes the container created in the constructor, which holds the event
			// manager.
			if (disposing && components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulletGraphColorRangeControl));
			this.removeButton = new System.Windows.Forms.Button();
			this.expressionTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.nameTextBox = new Elteno.Dxp.Forms.Components.TextBoxWithUserInstruction();
			this.colorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.SuspendLayout();
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.BackColor = System.Drawing.SystemColors.Control;
			this.removeButton.FlatAppearance.BorderSize = 0;
			this.removeButton.Image = Elteno.Dxp.Forms.Properties.Resources.ColorRemoveRule;
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = false;
			this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
			// 
			// expressionTrayControl
			// 
			this.expressionTrayControl.AllowDrop = true;
			resources.ApplyResources(this.expressionTrayControl, "expressionTrayControl");
			this.expressionTrayControl.BackColor = System.Drawing.Color.White;
			this.expressionTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.expressionTrayControl.Centered = false;
			this.expressionTrayControl.ExcludeExpressionAlias = false;
			this.expressionTrayControl.Name = "expressionTrayControl";
			this.expressionTrayControl.ShowBorder = true;
			this.expressionTrayControl.ShowCumulativeSum = false;
			this.expressionTrayControl.Vertical = false;
			// 
			// nameTextBox
			// 
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.ForeColor = System.Drawing.Color.Black;
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Leave += new System.EventHandler(this.NameTextBoxLeave);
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
			this.colorComboBox.ColorChanged += new System.EventHandler(this.ColorComboBoxColorChanged);
			// 
			// BulletGraphColorRangeControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.expressionTrayControl);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.colorComboBox);
			this.Name = "BulletGraphColorRangeControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
