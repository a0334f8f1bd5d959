/*
 * Shows the rules of an IRuleCollection, except continuous and categorical color rules, as a stack
 * of 24-pixel RuleControl rows. The rows are rebuilt whenever the collection's AppearanceTrigger
 * fires. Initialize must bind the collection first. The Up, Down and Delete keys (caught by an
 * application-wide message filter), the modal edit dialog and drag-and-drop reordering all act on
 * the focused row by changing the collection. The resulting changes return through UpdateControl.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System.Drawing;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    /// <exclude/>
	[DoNotUseOutsideAssembly]
    internal sealed partial class RuleBuilderControl : UserControl, IMessageFilter
	{
		/// <summary>
		/// Row pitch used by layout, the height calculation, drop-marker placement and drop-index
		/// math alike.
		/// </summary>
		private const int RuleControlHeight = 24;

		/// <summary>
		/// Rows in display order; a row's position here can differ from its rule's index in the
		/// collection because color rules get no row.
		/// </summary>
		private readonly IList<RuleControl> ruleControls;
		private ExternalEventManager eventManager;
		private IRuleCollection rules;
		private int lastY;
		private RuleBuilderDialog ruleBuilderDialog;
		private int? editedRuleControlIndex;
		private bool useForColor;
		private bool useForShape;
		private bool useForFontStyle;
		private string helpKeyword;

		public RuleBuilderControl()
		{
			this.InitializeComponent();
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			this.ruleControls = new List<RuleControl>();
			// Registered application-wide so arrow and Delete keys are seen before the focused row
			// handles them; Dispose unregisters it.
			System.Windows.Forms.Application.AddMessageFilter(this);
		}

		private RuleControl SelectedRuleControl
		{
			get
			{
				foreach (RuleControl ruleControl in this.ruleControls)
				{
					if (ruleControl.Focused)
					{
						return ruleControl;
					}
				}
				return null;
			}
		}

		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			// Only messages sent to a direct child are handled, so keys typed elsewhere in the
			// application pass through.
			if (!this.IsHandleCreated || this.IsDisposed || !this.CheckHandle(m.HWnd))
			{
				return false;
			}

			if (m.Msg != 256 /* WM_KEYDOWN*/)
			{
				return false;
			}

			// KeyCode drops the modifier bits, so Shift+Up still counts as Up.
			KeyEventArgs e = new KeyEventArgs((Keys)m.WParam.ToInt32() | ModifierKeys);

			// While a RuleBuilderDialog is open, keys are left to it.
			if (this.ruleBuilderDialog != null)
			{
				return false;
			}

			RuleControl ruleControl = this.SelectedRuleControl;
			if (ruleControl == null)
			{
				return false;
			}

			// Moves use the full collection index, so one step can swap with a hidden color rule
			// and leave the visible order unchanged; true is returned even when no move happens,
			// so the key is consumed at the ends.
			int targetIndex = this.rules.IndexOf(ruleControl.Rule);
			switch (e.KeyCode)
			{
				case Keys.Up:
					if (targetIndex > 0)
					{
						this.rules.Move(targetIndex, targetIndex - 1);
					}
					return true;
				case Keys.Down:
					if (targetIndex < this.ruleControls.Count - 1)
					{
						this.rules.Move(targetIndex, targetIndex + 1);
					}
					return true;
				case Keys.Delete:
					this.rules.Remove(ruleControl.Rule);
					return true;
			}

			return false;
		}

		internal void Initialize(IRuleCollection rules, bool useForColor, bool useForShape, bool useForFontStyle)
		{
			this.rules = rules;
			this.useForColor = useForColor;
			this.useForShape = useForShape;
			this.useForFontStyle = useForFontStyle;

			// The old subscription is dropped first so a previously bound collection no longer
			// drives UpdateControl; binding null leaves no subscription and UpdateControl returns
			// early, keeping the existing rows.
			if (this.eventManager != null)
			{
				this.eventManager.Dispose();
				this.eventManager = null;
			}

			if (this.rules != null)
			{
				this.eventManager = new ExternalEventManager();
				this.eventManager.AddEventHandler(this.UpdateControl, this.rules.AppearanceTrigger);
			}

			this.UpdateControl();
		}

		internal void SetHelpKeyword(string helpKeyword)
		{
			this.helpKeyword = helpKeyword;
		}

		internal void AddRule()
		{
			this.ruleBuilderDialog = new RuleBuilderDialog(this.rules, 0, true, this.useForColor, this.useForShape, this.useForFontStyle, false, false);
			// The field is non-null only while the modal dialog is shown, which makes
			// PreFilterMessage ignore keys.
			this.ruleBuilderDialog.ShowDialog(this);
			this.ruleBuilderDialog.Dispose();
			this.ruleBuilderDialog = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				System.Windows.Forms.Application.RemoveMessageFilter(this);

				if (this.components != null)
				{
					this.components.Dispose();
				}

				if (this.eventManager != null)
				{
					this.eventManager.Dispose();
					this.eventManager = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Reconciles rows with rules in order by reusing or creating a row per rule and trimming
		/// leftovers. Example: rows [A,B,C], rules [C,A]: C is moved to 0 giving [C,A,B], A stays
		/// at 1, and trailing B is removed.
		/// </summary>
		private void UpdateControl()
		{
			if (this.rules == null)
			{
				return;
			}

			int index = 0;
			this.SuspendLayout();
			foreach (IRule rule in this.rules)
			{
				// Skipped before index advances, so visible rows stay contiguous.
				if (rule is ContinuousColorRule || rule is CategoricalColorRule)
				{
					continue;
				}

				RuleControl ruleControl = this.GetRuleControlForRule(rule);
				if (ruleControl != null)
				{
					this.ruleControls.Remove(ruleControl);
				}
				else
				{
					ruleControl = new RuleControl();
					ruleControl.Initialize(rule, useForColor, useForShape, useForFontStyle);
					// Handlers are attached only on creation; reused rows keep theirs.
					ruleControl.Remove += this.RuleControl_Remove;
					ruleControl.Edit += this.RuleControl_Edit;

					ruleControl.PerformLayout();
					this.Controls.Add(ruleControl);
				}

				//Step 1. Update the rule controls display
				ruleControl.UpdateRule();
				ruleControl.Location = new Point(0, index * RuleControlHeight);
				ruleControl.Width = this.Width;
				ruleControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				this.ruleControls.Insert(index, ruleControl);
				index++;
			}

			//Step 2. Remove rule controls that have disappeared
			while (this.ruleControls.Count > index)
			{
				this.Controls.Remove(this.ruleControls[this.ruleControls.Count - 1]);
				this.ruleControls.RemoveAt(this.ruleControls.Count - 1);
			}

			// Three rows give 74 pixels; with no rows the height is 2 in continuous rule mode,
			// otherwise 0.
			if (this.ruleControls.Count > 0 || rules.HasContinuousRuleMode)
			{
				this.Height = this.ruleControls.Count * RuleControlHeight + 2;
			}
			else
			{
				this.Height = 0;
			}

			//Step 3. Update tab ordering
			int tabIndex = 0;
			foreach (RuleControl ruleControl in this.ruleControls)
			{
				ruleControl.TabStop = true;
				ruleControl.TabIndex = tabIndex;
				tabIndex ++;
			}

			//Select last edited rule (if it is still there)
			if (this.editedRuleControlIndex != null && this.editedRuleControlIndex.Value < this.ruleControls.Count)
			{
				this.ruleControls[this.editedRuleControlIndex.Value].Select();
			}
			this.editedRuleControlIndex = null;

			this.ResumeLayout();
		}

		private RuleControl GetRuleControlForRule(IRule rule)
		{
			foreach (RuleControl ruleControl in this.ruleControls)
			{
				if (ruleControl.Rule == rule)
				{
					return ruleControl;
				}
			}
			return null;
		}

		private bool CheckHandle(IntPtr intPtr)
		{
			// Only direct children are compared, so a control nested inside a row does not match.
			foreach (System.Windows.Forms.Control control in this.Controls)
			{
				if (intPtr == control.Handle)
				{
					return true;
				}
			}
			return false;
		}

		private void RuleControl_Remove(object sender, EventArgs e)
		{
			// Removes the focused row's rule, not necessarily the sender's.
			this.rules.Remove(this.SelectedRuleControl.Rule);
		}

		private void RuleControl_Edit(object sender, EventArgs e)
		{
			if (this.SelectedRuleControl != null)
			{
				int ruleIndex = this.rules.IndexOf(this.SelectedRuleControl.Rule);
				// Stored before the dialog opens so updates caused by the edit can reselect the
				// row.
				this.editedRuleControlIndex = ruleIndex;
				this.ruleBuilderDialog = new RuleBuilderDialog(this.rules, ruleIndex, false, this.useForColor, this.useForShape, this.useForFontStyle, false, false);
				if (!string.IsNullOrEmpty(this.helpKeyword))
				{
					this.ruleBuilderDialog.SetHelpKeyword(this.helpKeyword);
				}
				this.ruleBuilderDialog.ShowDialog(this);
				this.ruleBuilderDialog.Dispose();
				this.ruleBuilderDialog = null;
			}
		}

		private void RuleBuilderControl_DragDrop(object sender, DragEventArgs e)
		{
			// Acts only if DragOver showed the marker, and hides it before any early return.
			if (this.dropMarkerPanel.Visible == false)
			{
				return;
			}
			this.dropMarkerPanel.Visible = false;

			RuleControl selectedRuleControl = this.SelectedRuleControl;
			if (selectedRuleControl == null)
			{
				return;
			}
			int sourceRow = this.ruleControls.IndexOf(selectedRuleControl);
			int sourceIndex = this.rules.IndexOf(selectedRuleControl.Rule);
			// Gap g lies above row g; gaps sourceRow and sourceRow+1 border the dragged row, so
			// dropping there changes nothing.
			int targetIndex = this.dropMarkerPanel.Location.Y / RuleControlHeight;
			
			if (targetIndex != sourceRow && targetIndex != sourceRow + 1)
			{
				// The gap maps to a row, which is converted to its index in the full collection; a
				// gap past the last row maps to just after the last row's rule.
				if (targetIndex < this.ruleControls.Count)
				{
					IRule targetRule = this.ruleControls[targetIndex].Rule;
					targetIndex = this.rules.IndexOf(targetRule);
				}
				else
				{
					targetIndex = this.rules.IndexOf(this.ruleControls[this.ruleControls.Count - 1].Rule) + 1;
				}

				(this.rules as DocumentNode).Transactions.ExecuteTransaction(() =>
				{
					if (targetIndex < sourceIndex)
					{
						this.rules.Move(sourceIndex, targetIndex);
					}
					else if (targetIndex > sourceIndex && targetIndex - 1 != sourceIndex)
					{
						this.rules.Move(sourceIndex, targetIndex - 1);
					}
				});
			}
		}

		private void RuleBuilderControl_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.All;
			// Brings the marker to the front of the z-order so it draws over the rows.
			this.Controls.SetChildIndex(this.dropMarkerPanel, 0);
		}

		private void RuleBuilderControl_DragLeave(object sender, EventArgs e)
		{
			this.dropMarkerPanel.Visible = false;
		}

		private void RuleBuilderControl_DragOver(object sender, DragEventArgs e)
		{
			// lastY holds the screen Y, so work happens only when the pointer moves vertically.
			if (e.Y != this.lastY)
			{
				this.lastY = e.Y;
				Point pointInClientCoordinates = PointToClient(new Point(e.X, e.Y));
				int ruleIndex = pointInClientCoordinates.Y / RuleControlHeight;
				// Rounds to the nearest gap: client Y 40 is 16 pixels into row 1, past half of 24,
				// so gap 2 and marker Y 48.
				if (pointInClientCoordinates.Y % RuleControlHeight > RuleControlHeight >> 1)
				{
					ruleIndex++;
				}
				
				this.dropMarkerPanel.Location = new Point(0, ruleIndex * RuleControlHeight);
				this.dropMarkerPanel.Visible = true;
			}
		}
	}
}
