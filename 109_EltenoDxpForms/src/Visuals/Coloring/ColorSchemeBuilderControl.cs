using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

	/// <summary>
	/// Edits the color scheme of a coloring: lists the points (breakpoints) of its gradient with
	/// their values and colors, adds and deletes points, and adds exception rules.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ColorSchemeBuilderControl : UserControl
	{
		private readonly ListView pointsListView;
		private Coloring coloring;

		/// <summary>
		/// Occurs when the marked point of the gradient changes.
		/// </summary>
		public event EventHandler GradientControlMarkingChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorSchemeBuilderControl"/> class.
		/// </summary>
		public ColorSchemeBuilderControl()
		{
			this.pointsListView = new ListView
			{
				Dock = DockStyle.Fill,
				View = View.Details,
				FullRowSelect = true,
				HideSelection = false,
				MultiSelect = false,
				HeaderStyle = ColumnHeaderStyle.None
			};
			this.pointsListView.Columns.Add(string.Empty, 140);
			this.pointsListView.Columns.Add(string.Empty, 60);
			this.pointsListView.SelectedIndexChanged += (sender, e) => GradientControlMarkingChanged?.Invoke(this, EventArgs.Empty);
			this.Controls.Add(this.pointsListView);
		}

		/// <summary>
		/// Gets the trigger that makes the computer recompute for the coloring.
		/// </summary>
		public static Trigger GetComputerTrigger(Coloring coloring)
		{
			return coloring == null ? Trigger.NeverTrigger : coloring.PropertyPageAppearanceTrigger;
		}

		/// <summary>
		/// Adds this control's part of the result for the node. The points are read from the live
		/// coloring when the result is shown, so the snapshot adds nothing here.
		/// </summary>
		public static void OnCompute(DocumentNode node, ColoringComputerResult result)
		{
		}

		/// <summary>
		/// Attaches the control to a coloring; null detaches it.
		/// </summary>
		public void Initialize(Coloring coloring)
		{
			this.coloring = coloring;
			UpdateControl();
		}

		/// <summary>
		/// Shows the new result.
		/// </summary>
		public void OnNewResult()
		{
			UpdateControl();
		}

		/// <summary>
		/// Disables the points while a result is being computed.
		/// </summary>
		public void OnEnterProgress()
		{
			this.pointsListView.Enabled = false;
		}

		/// <summary>
		/// Refills the list of points from the coloring, keeping the marked point.
		/// </summary>
		public void UpdateControl()
		{
			int marked = this.pointsListView.SelectedIndices.Count > 0 ? this.pointsListView.SelectedIndices[0] : -1;
			this.pointsListView.BeginUpdate();
			this.pointsListView.Items.Clear();
			ContinuousColorRule rule = this.coloring?.GetContinuousColorRule();
			if (rule != null)
			{
				foreach (ColorBreakpoint breakpoint in rule.Breakpoints)
				{
					ListViewItem item = new ListViewItem(breakpoint.DisplayName) { Tag = breakpoint, UseItemStyleForSubItems = false };
					item.SubItems.Add(string.Empty).BackColor = breakpoint.Color;
					this.pointsListView.Items.Add(item);
				}
			}

			if (marked >= 0 && marked < this.pointsListView.Items.Count)
			{
				this.pointsListView.Items[marked].Selected = true;
			}

			this.pointsListView.EndUpdate();
			this.pointsListView.Enabled = this.coloring != null;
		}

		/// <summary>
		/// True when a point is marked and the gradient keeps at least two points without it.
		/// </summary>
		public bool GradientBuilderHasDeletablePoints()
		{
			ContinuousColorRule rule = this.coloring?.GetContinuousColorRule();
			return rule != null && rule.Breakpoints.Count > 2 && MarkedBreakpoint != null;
		}

		/// <summary>
		/// Adds a point at the middle of the gradient, with the color of the marked point.
		/// </summary>
		public void AddPoint()
		{
			ContinuousColorRule rule = this.coloring?.GetContinuousColorRule();
			if (rule == null)
			{
				return;
			}

			ColorBreakpoint marked = MarkedBreakpoint;
			rule.Breakpoints.Add(ConditionValue.CreatePercentValue(50), marked != null ? marked.Color : Color.White);
			UpdateControl();
		}

		/// <summary>
		/// Deletes the marked point.
		/// </summary>
		public void DeletePoint()
		{
			ContinuousColorRule rule = this.coloring?.GetContinuousColorRule();
			ColorBreakpoint marked = MarkedBreakpoint;
			if (rule == null || marked == null)
			{
				return;
			}

			rule.Breakpoints.Remove(marked);
			UpdateControl();
		}

		/// <summary>
		/// Lets the user add a rule that colors some values apart from the scheme.
		/// </summary>
		public void AddException()
		{
			if (this.coloring == null)
			{
				return;
			}

			using (RuleBuilderDialog dialog = new RuleBuilderDialog(this.coloring, 0, true, true, false, false, false, false))
			{
				dialog.ShowDialog(this);
			}

			UpdateControl();
		}

		private ColorBreakpoint MarkedBreakpoint
		{
			get { return this.pointsListView.SelectedItems.Count > 0 ? this.pointsListView.SelectedItems[0].Tag as ColorBreakpoint : null; }
		}
	}
}
