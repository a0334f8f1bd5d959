using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// UserControl for representing and interacting with an IRule instance.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class FilterRuleControl : UserControl {
		private IRule rule = null;
		private bool isDragging = false;
		private bool inSelect = false;

		/// <summary>
		/// Gets the rule represented by this control
		/// </summary>
		public IRule Rule { get { return rule; } }

		/// <summary>
		/// An event that is triggered when the user chooses to edit the current rule.
		/// </summary>
		public event EventHandler Edit;

		/// <summary>
		/// An event that is triggered when the user chooses to remove the current rule.
		/// </summary>
		public event EventHandler Remove;

		public event EventHandler SelectEvent;

		/// <summary>
		/// Default constructor
		/// </summary>
		public FilterRuleControl() {
			InitializeComponent();

			// Double buffering with all painting in WM_PAINT avoids flicker when BackColor changes
			// for focus or selection.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// Initializes the UI for the specified filter rule.
		/// </summary>
		/// <param name="rule">The filter rule to initialize the UI based on.</param>
		public void Initialize(IRule rule) {
			// Redrawing on resize keeps the highlight color over the whole area.
			ResizeRedraw = true;

			this.rule = rule;
			TabStop = false;
			toolTip.SetToolTip(ruleLabel, GetToolTip());

			// Reset and its separator are hidden together, so no separator is left on its own at
			// the end of the menu.
			if (!rule.ShowResetToolStrip) {
				this.toolStripMenuItemReset.Visible = false;
				this.toolStripSeparator1.Visible = false;
			}

			ruleEnabledCheckBox.Visible = true;
			ruleEnabledCheckBox.Checked = rule.Enabled;
			// The handler is attached after Checked is set from the rule, so that first assignment
			// does not write back. Calling Initialize again attaches it again.
			ruleEnabledCheckBox.CheckedChanged += RuleEnabledCheckBox_CheckedChange;
		}

		private void RuleEnabledCheckBox_CheckedChange(object sender, EventArgs e) {
			this.rule.Enabled = ruleEnabledCheckBox.Checked;
		}

		public void UpdateRule(bool errorMessage) {
			errorProvider1.Clear();
			// The edit label shows the error icon if the rule is invalid or if the caller asks for
			// it. The cast needs rule to be a FilterRule.
			if (!((FilterRule)(object)rule).IsValid || errorMessage) {
				errorProvider1.SetIconAlignment(editLabel, ErrorIconAlignment.MiddleLeft);
				errorProvider1.SetError(editLabel, Elteno.Dxp.Application.Properties.Resources.FilterRuleConfigError);
			}
			ruleLabel.Text = rule.DisplayName;
			this.ruleEnabledCheckBox.Checked = rule.Enabled;
			Invalidate();
		}

		private string GetToolTip() {
			return rule.DisplayName;
		}

		private void OnEdit(object sender, EventArgs e) {
			Select();
			EventHandler handler = Edit;
			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}

		private void OnRemove(object sender, EventArgs e) {
			Select();
			EventHandler handler = Remove;
			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Invoked when the user enters this control
		/// </summary>
		/// <param name="sender">Event source, ignored</param>
		/// <param name="e">Event arguments, ignored</param>
		private void Rule_Enter(object sender, EventArgs e) {
			ShowFocused();

			// Skipped while Select() is running, because Select() raises SelectEvent itself and
			// raising it here too would fire it twice.
			if (!inSelect) {
				EventHandler handler = this.SelectEvent;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Invoked when the user leaves this control
		/// </summary>
		/// <param name="sender">Event source, ignored</param>
		/// <param name="e">Event arguments, ignored</param>
		private void Rule_Leave(object sender, EventArgs e) {
			ShowSelected();
		}

		private void Rule_MouseDown(object sender, MouseEventArgs e) {
			// Dragging starts only after a left press on this control, and it ends when the mouse
			// is released or leaves.
			if (e.Button == MouseButtons.Left)
				isDragging = true;
			Select();
		}

		private void Rule_MouseLeave(object sender, EventArgs e) {
			isDragging = false;
		}

		private void Rule_MouseMove(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left && isDragging)
				DoDragDrop(this, DragDropEffects.Move);
		}

		private void Rule_MouseUp(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left)
				isDragging = false;
		}

		/// <summary>
		/// The inSelect guard stops re-entry: base.Select() fires Enter, and a SelectEvent handler
		/// may call Select again.
		/// </summary>
		internal void Select() {
			if (!inSelect) {
				inSelect = true;
				base.Select();
				EventHandler handler = SelectEvent;
				if (handler != null)
					handler(this, EventArgs.Empty);
				inSelect = false;
			}
		}

		internal void ShowFocused() {
			BackColor = System.Drawing.SystemColors.Highlight;
			ruleLabel.ForeColor = System.Drawing.SystemColors.HighlightText;
			Invalidate();
		}

		internal void ShowSelected() {
			BackColor = System.Drawing.SystemColors.Control;
			ruleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			Invalidate();
		}

		internal void ShowUnSelect() {
			BackColor = System.Drawing.SystemColors.Window;
			ruleLabel.ForeColor = System.Drawing.SystemColors.WindowText;
			Invalidate();
		}

		private void ToolStripMenuItemReset_Click(object sender, EventArgs e) {
			rule.Reset();
		}

		/// <summary>
		/// Lets a caller tell whether a window handle belongs to the enabled check box. Reading
		/// Handle creates it if it does not exist yet.
		/// </summary>
		internal bool CheckHandle(IntPtr intPtr) {
			return ruleEnabledCheckBox.Handle == intPtr;
		}
	}
}
