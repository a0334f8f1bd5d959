/*
 * Builds and lays out a grid of drop targets for a plot configuration dialog. Columns stack rows
 * from top to bottom, and rows place targets from left to right. Each element's Layout returns the
 * bounds it fills, and its caller merges that into its own box. The fluent AddTarget overloads
 * turn an axis, an expression column or a raw callback into a DropTarget whose drop action
 * performs a data drop. Separators are vertical lines whose height the caller must set after
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Represents a "column" of drop targets in the plot configuration dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DropTargetColumn : DropTargetVerticalElement
	{
		#region Private fields
		/// <summary>
		/// Kept exactly as passed to the constructor; nothing in this class changes it.
		/// </summary>
		private readonly Rectangle affectedArea;
		/// <summary>
		/// Empty until Layout runs, then the union of all row bounds.
		/// </summary>
		private Rectangle bounds;
		private readonly List<DropTargetRow> rows;
		#endregion

		#region Constructor
		public DropTargetColumn(Rectangle affectedArea)
		{
			this.affectedArea = affectedArea;
			this.rows = new List<DropTargetRow>();
		}
		#endregion

		#region Properties
		public Rectangle AffectedArea
		{
			get { return this.affectedArea; }
		}

		public Rectangle Bounds
		{
			get { return this.bounds; }
		}
		#endregion

		#region Public methods
		public DropTargetRow AddRow()
		{
			DropTargetRow row = new DropTargetRow();
			this.rows.Add(row);
			return row;
		}

		/// <summary>
		/// Each column-level AddTarget adds a new row holding one target and returns the column, so
		/// calls chain into a vertical list.
		/// </summary>
		public DropTargetColumn AddTarget(Image image, string description, IDataAxis axis)
		{
			this.AddRow().AddTarget(image, description, axis);
			return this;
		}

		public DropTargetColumn AddTarget(Image image, string description, IDataAxis axis, Func<bool> enabledCallback)
		{
			this.AddRow().AddTarget(image, description, axis, enabledCallback);
			return this;
		}

		public DropTargetColumn AddTarget(Image image, string description, ExpressionColumn expressionColumn)
		{
			this.AddRow().AddTarget(image, description, expressionColumn);
			return this;
		}

		public DropTargetColumn AddTarget(Image image, string description, Action<DragEventArgs> onDropCallback)
		{
			this.AddRow().AddTarget(image, description, onDropCallback);
			return this;
		}

		public override IEnumerable<DropTarget> GetTargets()
		{
			// Copies targets in row order, so the result follows the top-to-bottom, left-to-right
			// layout.
			List<DropTarget> targets = new List<DropTarget>();

			foreach (DropTargetRow row in this.rows)
			{
				targets.AddRange(row.GetTargets());
			}

			return targets;
		}

		public override System.Drawing.Rectangle Layout(Point location)
		{
			// Starts as an empty rectangle at location. Each row goes at the current bottom edge.
			// For example, at (10,20) with rows 30 and 40 high, the second row starts at (10,50)
			// and the bounds end up 70 high.
			this.bounds = new Rectangle(location, Size.Empty);

			foreach (DropTargetRow row in this.rows)
			{
				Rectangle rowBounds = row.Layout(new Point(this.bounds.Left, this.bounds.Bottom));
				this.bounds = Rectangle.Union(this.bounds, rowBounds);
			}

			return this.bounds;
		}
		#endregion
	}

	/// <summary>
	/// Represents a "row" of drop targets in the plot configuration dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DropTargetRow
	{
		#region Private fields
		/// <summary>
		/// Targets stay in the order they were added, and that order is their left-to-right layout
		/// order.
		/// </summary>
		private readonly List<DropTarget> dropTargets = new List<DropTarget>();
		#endregion

		#region Public methods
		public DropTargetRow AddTarget(Image image, string description, IDataAxis axis, Func<bool> enabledCallback = null)
		{
			return this.AddTarget(image, description, new PlotAxisExpressionAdapter(axis), enabledCallback);
		}
		public DropTargetRow AddTarget(Image image, string description, ExpressionColumn expressionColumn)
		{
			// The expression column adapter is built with both flags false.
			return this.AddTarget(image, description, new PlotColumnExpressionAdapter(expressionColumn, false, false), null);
		}

		public DropTargetRow AddTarget(Image image, string description, Action<DragEventArgs> onDropCallback)
		{
			return this.AddTarget(image, description, onDropCallback, null);
		}

		public DropTargetRow AddTarget(Image image, string description, Action<DragEventArgs> onDropCallback, Func<bool> enabledCallback)
		{
			return this.AddTarget(image, description, onDropCallback, enabledCallback, null);
		}

		public DropTargetRow AddTarget(Image image, string description, Action<DragEventArgs> onDropCallback, Func<bool> enabledCallback, Action<DragEventArgs> onMouseOverCallback)
		{
			this.dropTargets.Add(new DropTarget(image, description, onDropCallback, enabledCallback, onMouseOverCallback));
			return this;
		}

		public IEnumerable<DropTarget> GetTargets()
		{
			// Returns the live list, not a copy.
			return this.dropTargets;
		}

		public Rectangle Layout(Point rowLocation)
		{
			// Each target goes at the right edge of the bounds so far. The union grows the row to
			// the tallest target.
			Rectangle bounds = new Rectangle(rowLocation, Size.Empty);

			foreach (DropTarget dropTarget in this.dropTargets)
			{
				dropTarget.Layout(new Point(bounds.Right, bounds.Top));
				bounds = Rectangle.Union(bounds, dropTarget.Bounds);
			}

			return bounds;
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Wraps the adapter in a drop callback that merges the dropped data at index -1.
		/// </summary>
		private DropTargetRow AddTarget(Image image, string description, IExpressionAdapter expressionAdapter, Func<bool> enabledCallback = null)
		{
			return this.AddTarget(
				image,
				description,
				dragEventArgs => DataDragDropHelper.PerformDrop(expressionAdapter, -1, DropAction.Merge, dragEventArgs),
				enabledCallback);
		}
		#endregion
	}

	/// <summary>
	/// Represents a vertical separator element in the plot configuration dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DropTargetSeparator : DropTargetVerticalElement
	{
		#region Private fields
		/// <summary>
		/// The separator is 1 + 1 + 1 = 3 pixels wide: a one-pixel line with one pixel of margin on
		/// each side.
		/// </summary>
		private const int LineWidth = 1;
		private const int HorizontalMargin = 1;
		private const int SeparatorVerticalMargin = 6;
		private const int SmallSeparatorVerticalMargin = 12;
		private readonly bool fullHeight;
		private Rectangle bounds;
		#endregion

		#region Constructor
		public DropTargetSeparator(bool fullHeight)
		{
			this.fullHeight = fullHeight;
		}
		#endregion

		#region Public methods
		public Rectangle Bounds
		{
			get { return this.bounds; }
		}

		public override IEnumerable<DropTarget> GetTargets()
		{
			return new List<DropTarget>();
		}

		public override Rectangle Layout(Point location)
		{
			// Height is 0 here, so it takes no vertical space in layout until SetHeight is called.
			this.bounds = new Rectangle(location, new Size(HorizontalMargin + HorizontalMargin + LineWidth, 0));
			return this.Bounds;
		}

		public void SetHeight(int height)
		{
			// Keeps the location and width from Layout and changes only the height.
			this.bounds = new Rectangle(this.bounds.Location, new Size(this.bounds.Width, height));
		}

		public void Render(Graphics graphics)
		{
			// Draws the line just past the left margin. With a top of 0 and a height of 100, the
			// line runs from 6 to 94 in gray when fullHeight is set, and otherwise from 12 to 88
			// in dark gray.
			int x = this.Bounds.X + HorizontalMargin;

			int separatorVerticalMargin = this.fullHeight ? SeparatorVerticalMargin : SmallSeparatorVerticalMargin;

			Pen pen = this.fullHeight ? Pens.Gray : Pens.DarkGray;

			graphics.DrawLine(pen, x, this.Bounds.Top + separatorVerticalMargin, x, this.Bounds.Bottom - separatorVerticalMargin);
		}
		#endregion
	}

	/// <summary>
	/// Represents a vertical element in the plot configuration dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class DropTargetVerticalElement
	{
		#region Public methods
		public abstract IEnumerable<DropTarget> GetTargets();
		/// <summary>
		/// Positions the element with its top-left corner at location and returns the area it
		/// fills, which containers merge into their own bounds.
		/// </summary>
		public abstract Rectangle Layout(Point location);
		#endregion
	}
}
