/*
 * Shows the filter rules of a rule collection as a vertical list of row controls, one per rule
 * that is not a continuous or categorical color rule. Initialize binds the collection, and
 * UpdateControl rebuilds the rows on every appearance change of the collection, reusing existing
 * rows. A row is selected by clicking it or with the arrow keys, which an application-wide message
 * filter catches before the rows get them. Rules are edited through a modal rule builder dialog,
 * removed with the Delete key, toggled with Space, and reordered with the move methods or by drag
 * and drop; each of these changes the collection, not the rows. The Selection event tells
 * listeners when the selected row changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A control for displaying a list of filter rules.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FilterRulesControl : UserControl, IMessageFilter
	{
		/// <summary>
		/// Fixed pixel height of each row: row i sits at y = i*24, and drag positions are turned
		/// back into row positions by dividing by this value.
		/// </summary>
		private const int RuleControlHeight = 24;

		/// <summary>
		/// Rows in display order, only for rules that are neither continuous nor categorical color
		/// rules, so a position here can differ from the same rule's index in the rule collection.
		/// </summary>
		private readonly IList<FilterRuleControl> ruleControls;

		private ExternalEventManager eventManager;
		private IRuleCollection rules;
		private int lastY = 0;

		/// <summary>
		/// Non-null only while AddRule or EditSelectedRule has the dialog open; PreFilterMessage
		/// checks it so that key presses go to the dialog untouched.
		/// </summary>
		private Coloring.RuleBuilderDialog ruleBuilderDialog;

		/// <summary>
		/// Set by EditSelectedRule and used once by the next UpdateControl to reselect a row at
		/// that position, then cleared.
		/// </summary>
		private int? editedRuleControlIndex;

		private string helpKeyword;

		private FilterRuleControl selectedRuleControl;

		/// <summary>
		/// True while UpdateControl rebuilds the rows, so that the Select calls it makes raise
		/// Selection once at the end rather than once per row.
		/// </summary>
		private bool isUpdating;

		private IContainer components;

		private Panel dropMarkerPanel;

		public FilterRulesControl()
		{
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			ruleControls = new List<FilterRuleControl>();

			// Registers an application-wide message filter so key presses aimed at the rows are
			// seen here before the rows get them; Dispose removes it again.
			System.Windows.Forms.Application.AddMessageFilter(this);
		}

		internal FilterRuleControl SelectedRuleControl
		{
			get { return selectedRuleControl; }
		}

		// checks only Keys.Up, Keys.Down, Keys.Delete and Keys.Space
		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			const int keydown = 0x0100; // WM_KEYDOWN 
			if ((IsHandleCreated)&& (!IsDisposed))
			{
				// Only messages whose target window is one of this control's direct children are
				// handled; every other message passes through unchanged.
				if (CheckHandle(m.HWnd))
				{
					if (m.Msg == keydown)
					{
						// The key code is combined with the current modifier state, so Shift+Up
						// still has KeyCode Up and matches the cases below.
						KeyEventArgs keyEvent = new KeyEventArgs((Keys)((int)m.WParam | (int)ModifierKeys));

						// if the rule builder dialog is open we don't want to handle the key press here
						if (ruleBuilderDialog != null)
						{
							return false;
						}

						if (SelectedRuleControl == null) // no rule is selected
						{
							if (keyEvent.KeyCode == Keys.Up || keyEvent.KeyCode == Keys.Down)
							{
								if (ruleControls.Count > 0)
								{
									ruleControls[0].Select();
								}

								// Returning true consumes the message, so the child control never
								// receives the key.
								return true;
							}
						}
						else
						{
							// ruleIndex is a position in the rule collection while
							// ruleControlIndex is a position among the rows; the two differ when
							// hidden color rules come first.
							int ruleIndex = rules.IndexOf(SelectedRuleControl.Rule);
							int ruleControlIndex = ruleControls.IndexOf(SelectedRuleControl);
							switch (keyEvent.KeyCode)
							{
								case Keys.Up:
									if (ruleControlIndex > 0)
									{
										ruleControls[ruleControlIndex - 1].Select();
									}

									return true;
								case Keys.Down:
									if (ruleControlIndex < ruleControls.Count - 1)
									{
										ruleControls[ruleControlIndex + 1].Select();
									}

									return true;
								case Keys.Delete:
									// The row is not removed here; UpdateControl drops rows whose
									// rule is no longer in the collection.
									rules.Remove(SelectedRuleControl.Rule);
									return true;
								case Keys.Space:
									// Toggles the Enabled flag of the selected rule in the
									// collection.
									rules[ruleIndex].Enabled = !rules[ruleIndex].Enabled;
									return true;
							}
						}
					}
				}
			}

			return false;
		}

		internal void Initialize(IRuleCollection rules)
		{
			this.rules = rules;

			// When focus enters the list, the selected row is drawn as focused and given focus;
			// when focus leaves, it is drawn as merely selected.
			Enter += (sender, args) =>
			{
				if (selectedRuleControl != null)
				{
					selectedRuleControl.ShowFocused();
					selectedRuleControl.Focus();
				}
			};

			Leave += (sender, args) =>
			{
				if (selectedRuleControl != null)
				{
					selectedRuleControl.ShowSelected();
				}
			};

			// Drops the subscription to any earlier collection before subscribing to the new one,
			// so only the current collection's changes rebuild the rows.
			if (eventManager != null) // unregister external event manager
			{
				eventManager.Dispose();
				eventManager = null;
			}

			if (this.rules != null) // register external event manager for the sent in rules
			{
				eventManager = new ExternalEventManager();
				eventManager.AddEventHandler(UpdateControl, this.rules.AppearanceTrigger);
			}

			// Builds the rows for the new collection at once instead of waiting for its first
			// change.
			UpdateControl();
		}

		internal void SetHelpKeyword(string helpKeyword)
		{
			this.helpKeyword = helpKeyword;
		}

		// Adds a rule to the rules collection through the rule builder dialog
		internal void AddRule()
		{
			// The dialog works on the whole collection; after OK, rules[0] is treated as the new
			// rule and its row is selected.
			ruleBuilderDialog = new Coloring.RuleBuilderDialog(rules, 0, true, false, false, false, true, true);
			if (!string.IsNullOrEmpty(helpKeyword))
			{
				ruleBuilderDialog.SetHelpKeyword(helpKeyword);
			}

			// The previous selection is kept so it can be restored if the dialog is cancelled, and
			// it is drawn unselected while the dialog is open.
			var currentSelectedRuleControl = selectedRuleControl;
			if (currentSelectedRuleControl != null)
			{
				currentSelectedRuleControl.ShowUnSelect();
			}

			if (ruleBuilderDialog.ShowDialog(this) == DialogResult.OK)
			{
				// selecte the first rule (the created rule)
				GetRuleControlForRule(rules[0]).Select();
			}
			else
			{
				// selecte the previous rule (the rule before adding rule)
				if (currentSelectedRuleControl != null)
				{
					currentSelectedRuleControl.Select();
				}
			}

			// Clearing the field lets PreFilterMessage handle keys again.
			ruleBuilderDialog.Dispose();
			ruleBuilderDialog = null;
		}

		internal void EditSelectedRule(FilterRuleControl ruleControl)
		{
			if (ruleControl != null)
			{
				int ruleIndex = rules.IndexOf(ruleControl.Rule);
				// UpdateControl uses this value as a row position to reselect a row once the
				// dialog has changed the collection.
				editedRuleControlIndex = ruleIndex;

				ruleBuilderDialog = new Coloring.RuleBuilderDialog(rules, ruleIndex, false, false, false, false, true, true);
				if (!string.IsNullOrEmpty(helpKeyword))
				{
					ruleBuilderDialog.SetHelpKeyword(helpKeyword);
				}

				ruleBuilderDialog.ShowDialog(this);
				ruleBuilderDialog.Dispose();
				ruleBuilderDialog = null;
			}
		}

		internal void RemoveSelectedRule(FilterRuleControl ruleControl)
		{
			if (ruleControl != null)
			{
				rules.Remove(ruleControl.Rule);
			}
		}
		internal void MoveUpSelectedRule(FilterRuleControl ruleControl)
		{
			if (ruleControl != null)
			{
				// The point we want to insert -1
				int targetIndex = ruleControls.IndexOf(ruleControl) - 1;
				// targetIndex is an insertion point among rows, just before the previous row.
				// Example: the row at position 2 gives target 1, and with rows and rules in step
				// MoveRule performs rules.Move(2, 1).
				int sourceIndex = rules.IndexOf(ruleControl.Rule);

				// A rule already first in the collection is not moved.
				if (targetIndex >= 0 && sourceIndex != 0)
				{
					MoveRule(targetIndex, sourceIndex);
				}
			}
		}
		internal void MoveDownSelectedRule(FilterRuleControl ruleControl)
		{
			if (ruleControl != null)
			{
				// The point we want to insert + 2
				int targetIndex = ruleControls.IndexOf(ruleControl) + 2;
				int sourceIndex = rules.IndexOf(ruleControl.Rule);

				// targetIndex may equal the row count, which means after the last row; a rule
				// already last in the collection is not moved. Example: row 1 of 4 gives target 3,
				// which MoveRule turns into rules.Move(1, 2).
				if (targetIndex <= ruleControls.Count && sourceIndex != rules.Count - 1)
				{
					MoveRule(targetIndex, sourceIndex);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Removes the application-wide message filter added in the constructor.
				System.Windows.Forms.Application.RemoveMessageFilter(this);
				if (components != null)
				{
					components.Dispose();
				}

				// the control takes care of diposing the event manager
				if (eventManager != null)
				{
					eventManager.Dispose();
					eventManager = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Reconciles the rows with the collection, keeping existing row controls, then sets the
		/// height, the tab order and the reselection, and raises Selection once.
		/// </summary>
		private void UpdateControl()
		{
			isUpdating = true;
			if (rules == null)
			{
				return;
			}

			int index = 0;

			SuspendLayout();

			var filterRules = rules as FilterRuleCollection;
			// Finds the owning visualization to ask which filter rules are active for its data
			// configuration; without one, activeFilterRules stays null.
			var viz = ((DocumentNode)filterRules).Context.GetAncestor<Visualization>();

			List<FilterRule> activeFilterRules = null;

			if (viz != null && viz.DataConfiguration != null)
			{
				activeFilterRules = new List<FilterRule>(filterRules.GetActiveFilterRules(viz.DataConfiguration));
			}

			foreach (IRule rule in rules)
			{
				// Continuous and categorical color rules get no row.
				if (!(rule is ContinuousColorRule) && !(rule is CategoricalColorRule))
				{
					bool select = false;

					FilterRuleControl ruleControl = GetRuleControlForRule(rule);
					if (ruleControl != null)
					{
						// A reused row is taken out of the list and reinserted at the current
						// index below, so rows gather in collection order at the front and rows
						// whose rule is gone end up after position index.
						ruleControls.Remove(ruleControl);

						if (ruleControl == SelectedRuleControl)
						{
							select = true;
						}
					}
					else
					{
						ruleControl = new FilterRuleControl();
						ruleControl.Initialize(rule);
						ruleControl.Remove += FilterRuleControl_Remove;
						ruleControl.Edit += FilterRuleControl_Edit;
						ruleControl.SelectEvent += FilterRuleControl_Selected;
						ruleControl.PerformLayout();

						Controls.Add(ruleControl);
					}

					var filterRule = rule as FilterRule;
					// The row is flagged only for a filter rule that is enabled and valid yet not
					// among the active rules; when no active list was built the flag is false.
					ruleControl.UpdateRule(filterRule != null && filterRule.Enabled && filterRule.IsValid && activeFilterRules != null && !activeFilterRules.Contains(filterRule));
					// Example: the third row, index 2, is placed at y = 48.
					ruleControl.Location = new Point(0, index*RuleControlHeight);
					ruleControl.Width = Width;
					ruleControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

					ruleControls.Insert(index, ruleControl);
					index++;

					if (select)
					{
						ruleControl.Select();
					}
				}
			}

			// Removes the stale rows left at the end, clearing the selection when it was one of
			// them.
			while (ruleControls.Count > index)
			{
				if (ruleControls[ruleControls.Count - 1] == SelectedRuleControl)
				{
					selectedRuleControl = null;
				}

				Controls.Remove(ruleControls[ruleControls.Count - 1]);
				ruleControls.RemoveAt(ruleControls.Count - 1);
			}

			// With HasContinuousRuleMode set, the formula is kept even with no rows, which gives 2
			// pixels; for example 3 rows give 3*24 + 2 = 74.
			if (ruleControls.Count > 0 || rules.HasContinuousRuleMode)
			{
				Height = ruleControls.Count*RuleControlHeight + 2; // account for the border originated from the inner table panel
			}
			else
			{
				Height = 0;
			}

			int i = 0;

			foreach (FilterRuleControl filterRuleControl in ruleControls)
			{
				filterRuleControl.TabIndex = i++;
			}

			// Only a position that still exists after the rebuild is reselected.
			if (editedRuleControlIndex.HasValue && editedRuleControlIndex.Value < ruleControls.Count)
			{
				ruleControls[editedRuleControlIndex.Value].Select();
			}

			editedRuleControlIndex = null;

			ResumeLayout();

			isUpdating = false;
			// Raised after isUpdating is cleared, so listeners hear once about the final
			// selection.
			SelectionEvent();
		}

		private void SelectionEvent()
		{
			if (isUpdating)
			{
				return;
			}

			// The delegate is copied to a local variable before the null check and the call.
			EventHandler handler = Selection;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Finds the row by rule reference; returns null when the rule has no row, for example a
		/// color rule.
		/// </summary>
		private FilterRuleControl GetRuleControlForRule(IRule rule)
		{
			foreach (FilterRuleControl ruleControl in ruleControls)
			{
				if (ruleControl.Rule == rule)
				{
					return ruleControl;
				}
			}

			return null;
		}

		/// <summary>
		/// Tells whether a window handle belongs to a direct child, which covers the rows and the
		/// drop marker panel.
		/// </summary>
		private bool CheckHandle(IntPtr intPtr)
		{
			foreach (Control control in Controls)
			{
				if (intPtr == control.Handle)
				{
					return true;
				}
			}

			return false;
		}

		public event EventHandler Selection;

		// Handlers for the rule control buttons
		private void FilterRuleControl_Remove(object sender, EventArgs e)
		{
			RemoveSelectedRule(sender as FilterRuleControl);
		}

		private void FilterRuleControl_Edit(object sender, EventArgs e)
		{
			EditSelectedRule(sender as FilterRuleControl);
		}

		private void FilterRuleControl_Selected(object sender, EventArgs e)
		{
			var newSelection = sender as FilterRuleControl;

			// The old row is drawn unselected unless the same row was selected again.
			if ((selectedRuleControl != null)
				&& (newSelection != selectedRuleControl))
			{
				selectedRuleControl.ShowUnSelect();
			}

			selectedRuleControl = newSelection;
			selectedRuleControl.ShowFocused();

			// Does nothing while UpdateControl is running, because of the isUpdating check.
			SelectionEvent();
		}

		private void FilterRulesControl_DragDrop(object sender, DragEventArgs e)
		{
			// The drop is acted on only when DragOver showed the marker; its y divided by the row
			// height gives the insertion point, for example y = 48 gives 2.
			if (dropMarkerPanel.Visible)
			{
				dropMarkerPanel.Visible = false;
				int currentRuleIndex = rules.IndexOf(SelectedRuleControl.Rule);
				int newRuleIndex = dropMarkerPanel.Location.Y/RuleControlHeight;
				MoveRule(newRuleIndex, currentRuleIndex);
			}
		}

		/// <summary>
		/// Moves the rule at collection index sourceIndex so that it lands just before the rule
		/// shown in row targetIndex, or at the end when targetIndex equals the row count.
		/// </summary>
		private void MoveRule(int targetIndex, int sourceIndex)
		{
			// Inserting just before or just after the rule's own position would leave the order
			// unchanged, so nothing is done.
			if (targetIndex != sourceIndex && targetIndex != sourceIndex + 1)
			{
				// calculate the target index of the rule in the collection 
				if (targetIndex < ruleControls.Count)
				{
					// Converts the row position into the position of that row's rule in the
					// collection.
					IRule ruleInTargetIndex = ruleControls[targetIndex].Rule;
					targetIndex = rules.IndexOf(ruleInTargetIndex);
				}

				bool insertItem = false;
				if (targetIndex < sourceIndex)
				{
					insertItem = true;
				}
				else if (targetIndex > sourceIndex)
				{
					// Taking the source out first shifts later items down by one, so a target
					// after the source is decremented. Example: source 1 and target 3 give
					// rules.Move(1, 2); source 1 and target 2 give no move.
					if (targetIndex - 1 != sourceIndex)
					{
						insertItem = true;
						targetIndex--;
					}
				}

				if (insertItem)
				{
					(rules as DocumentNode).Transactions.ExecuteTransaction(() => rules.Move(sourceIndex, targetIndex));
					// Reselects the moved rule at its new position.
					GetRuleControlForRule(rules[targetIndex]).Select();
				}
			}
		}

		private void FilterRulesControl_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.All;
			// Puts the marker first in the child order so it is drawn over the rows.
			Controls.SetChildIndex(dropMarkerPanel, 0);
		}

		private void FilterRulesControl_DragLeave(object sender, EventArgs e)
		{
			dropMarkerPanel.Visible = false;
		}

		private void FIlterRulesControl_DragOver(object sender, DragEventArgs e)
		{
			if (e.Y != lastY) // mediates flickering
			{
				lastY = e.Y;

				// Drag event coordinates are in screen space, hence the conversion to client
				// coordinates.
				Point clientPoint = PointToClient(new Point(e.X, e.Y));
				int currentY = clientPoint.Y;
				// Example: client y = 40 gives 40/24 = 1 with remainder 16 > 12, so the marker
				// goes to position 2 at y = 48; y = 30 leaves remainder 6 and keeps position 1 at
				// y = 24.
				int newIndex = currentY/RuleControlHeight;

				// the drop location will show below the rule if user hover over the lower part of the rule except for the last rule in the list. 
				if (currentY%RuleControlHeight > RuleControlHeight/2)
				{
					newIndex++;
				}

				dropMarkerPanel.Location = new Point(0, newIndex*RuleControlHeight);
				dropMarkerPanel.Visible = true;
			}
		}

		/// <summary>
		/// AllowDrop and the four drag handlers set up here are what make drag reordering work.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FilterRulesControl));
			dropMarkerPanel = new Panel();
			SuspendLayout();
			// 
			// dropMarkerPanel
			// 
			resources.ApplyResources(dropMarkerPanel, "dropMarkerPanel");
			dropMarkerPanel.BackColor = SystemColors.ControlDarkDark;
			dropMarkerPanel.Name = "dropMarkerPanel";
			// 
			// FilterRulesControl
			// 
			AllowDrop = true;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			BackColor = Color.White;
			Controls.Add(dropMarkerPanel);
			Name = "FilterRulesControl";
			DragDrop += FilterRulesControl_DragDrop;
			DragEnter += FilterRulesControl_DragEnter;
			DragOver += FIlterRulesControl_DragOver;
			DragLeave += FilterRulesControl_DragLeave;
			ResumeLayout(false);
		}
	}
}
