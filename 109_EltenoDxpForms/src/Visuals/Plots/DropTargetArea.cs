using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// This class represents a drop target area that allows dropping columns onto a set of drop targets.
	/// </summary>
	internal class DropTargetArea
	{
		/// <summary>
		/// Columns and separators, laid out left to right in the order they were added.
		/// </summary>
		private readonly List<DropTargetVerticalElement> verticalElements;

		private DragDropEffects dragDropEffect;

		/// <summary>
		/// Creates a new drop target area.
		/// </summary>
		public DropTargetArea()
		{
			this.verticalElements = new List<DropTargetVerticalElement>();
			this.dragDropEffect = DragDropEffects.None;
			// The area starts disabled: no target counts as enabled and the drop effect is None
			// until Enabled is set.
			this.Enabled = false;
		}

		/// <summary>
		/// Gets or sets the bounds of this area.
		/// </summary>
		public System.Drawing.Rectangle Bounds { get; set; }

		/// <summary>
		/// Gets or sets a value indicating if this target area is enabled.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets a value indicating if this drop target area is empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return this.verticalElements.Count == 0; }
		}

		/// <summary>
		/// Adds the column to this drop target area
		/// </summary>
		/// <returns>a drop target column representing the column</returns>
		public DropTargetColumn AddColumn()
		{
			return this.AddColumn(System.Drawing.Rectangle.Empty);
		}

		/// <summary>
		/// Adds the column to this drop target area
		/// </summary>
		/// <param name="affectedArea">the plot area rectangle this target will affect</param>
		/// <returns>a drop target column representing the column</returns>
		public DropTargetColumn AddColumn(System.Drawing.Rectangle affectedArea)
		{
			var column = new DropTargetColumn(affectedArea);
			this.verticalElements.Add(column);
			return column;
		}

		/// <summary>
		/// Adds a column separator to this drop target area.
		/// </summary>
		public void AddColumnSeparator()
		{
			var separator = new DropTargetSeparator(true);
			this.verticalElements.Add(separator);
		}

		/// <summary>
		/// Adds a small column separator to this drop target area.
		/// </summary>
		public void AddColumnSmallSeparator()
		{
			var separator = new DropTargetSeparator(false);
			this.verticalElements.Add(separator);
		}

		/// <summary>
		/// Gets the plot area rectangle that will be updated given the mouse position.
		/// </summary>
		/// <param name="mousePos">the mouse position</param>
		/// <returns>a plot area rectangle</returns>
		public System.Drawing.Rectangle GetAffectedPlotArea(System.Drawing.Point mousePos)
		{
			foreach (var element in this.verticalElements)
			{
				// Only columns carry an affected area. Separators are skipped, and the first
				// column containing the point wins.
				var column = element as DropTargetColumn;
				if (column != null && column.Bounds.Contains(mousePos))
				{
					return column.AffectedArea;
				}
			}
			return System.Drawing.Rectangle.Empty;
		}

		/// <summary>
		/// Gets a string describing the target of the area.
		/// </summary>
		/// <param name="dropTarget">The drop target that will be affected.</param>
		public string GetDescription(System.Drawing.Point mousePos, out DropTarget dropTarget)
		{
			// Looks at any target under the mouse, enabled or not, so a disabled target still gets
			// a description.
			dropTarget = this.GetTargetAtPoint(mousePos);
			return dropTarget == null ? string.Empty : dropTarget.Description;
		}

		/// <summary>
		/// Gets the drag-and-drop effect.
		/// </summary>
		public DragDropEffects GetDragDropEffect(System.Drawing.Point mousePos)
		{
			// The effect set by SetDropEffects applies only over an enabled target of an enabled
			// area. Everywhere else the effect is None.
			return this.GetEnabledTargetAtPoint(mousePos) == null ? DragDropEffects.None : this.dragDropEffect;
		}

		/// <summary>
		/// Get the callback for the target at the given position.
		/// </summary>
		/// <returns><see langword="null"/> if no target is found at the position, or the target callback has not been set</returns>
		public Action<DragEventArgs> GetMouseOverCallback(System.Drawing.Point mousePos)
		{
			var target = this.GetEnabledTargetAtPoint(mousePos);
			return target == null ? null : target.OnMouseOverCallback;
		}

		/// <summary>
		/// Lays out this area.
		/// </summary>
		/// <param name="plotBounds">the bounding rectangle of the plot area</param>
		public void Layout(System.Drawing.Rectangle plotBounds)
		{
			var bounds = System.Drawing.Rectangle.Empty;
			foreach (var targeetArea in this.verticalElements)
			{
				// Each element is placed at the right edge of the union so far, starting at (0,0).
				// With two 26 wide elements, the second lands at x=26.
				var b = targeetArea.Layout(new System.Drawing.Point(bounds.Right, 0));
				bounds = System.Drawing.Rectangle.Union(bounds, b);
			}

			// Separator height is known only after every element has been laid out, so it is set
			// in a second pass.
			foreach (var targetArea in this.verticalElements)
			{
				var separator = targetArea as DropTargetSeparator;
				if (separator != null)
				{
					separator.SetHeight(bounds.Height);
				}
			}

			// Only Bounds is placed relative to plotBounds. Element bounds stay local to the
			// area's top left, so mouse positions passed in must use the same local coordinates.
			this.Bounds = DropTargetsPopup.GetCenterBounds(plotBounds, bounds.Size);
		}

		/// <summary>
		/// Performs a drop with the drop event args
		/// </summary>
		public void PerformDrop(System.Drawing.Point mousePos, DragEventArgs dragEventArgs)
		{
			var target = this.GetEnabledTargetAtPoint(mousePos);
			if (target != null)
			{
				target.PerformDrop(dragEventArgs);
				// The operation is marked completed only when an enabled target took the drop.
				DataDragDropHelper.SetOperationCompleted(dragEventArgs, true);
			}
		}

		/// <summary>
		/// Renders the popup area into the given graphics.
		/// </summary>
		/// <param name="graphics">the graphics to render in</param>
		/// <param name="mousePos">the mouse position</param>
		public void Render(System.Drawing.Graphics graphics, System.Drawing.Point mousePos)
		{
			// Render frame
			var bounds = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), this.Bounds.Size);
			graphics.FillRectangle(System.Drawing.Brushes.White, bounds.X, bounds.Y, bounds.Width, bounds.Height);
			// Width and height are reduced by 1 because DrawRectangle covers one extra pixel, and
			// the border must stay inside the area.
			graphics.DrawRectangle(System.Drawing.Pens.Gray, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);

			// Render targets
			foreach (var target in this.GetTargets())
			{
				target.Render(graphics, mousePos, this.Enabled);
			}

			// Separators are drawn after the targets, so they lie on top of any hover box.
			foreach (var separator in Enumerable.Where(this.verticalElements, e => e is DropTargetSeparator).Cast<DropTargetSeparator>())
			{
				separator.Render(graphics);
			}
		}

		/// <summary>
		/// Sets the drop effects for when the mouse hovers targets.
		/// </summary>
		public void SetDropEffects(DragDropEffects effects)
		{
			this.dragDropEffect = effects;
		}

		private DropTarget GetTargetAtPoint(System.Drawing.Point mousePos)
		{
			return this.GetTargets().FirstOrDefault(target => target.Bounds.Contains(mousePos));
		}

		private DropTarget GetEnabledTargetAtPoint(System.Drawing.Point mousePos)
		{
			// A disabled area reports no enabled target, so the drop, the effect and the
			// mouse-over callback all come back empty.
			return this.GetTargets().FirstOrDefault(target =>
			{
				if (this.Enabled)
				{
					if (target.Bounds.Contains(mousePos))
					{
						return target.Enabled;
					}
				}
				return false;
			});
		}

		private IEnumerable<DropTarget> GetTargets()
		{
			// Targets are flattened in element order, so where bounds overlap the earlier target
			// wins.
			var result = new List<DropTarget>();
			foreach (var column in this.verticalElements)
			{
				result.AddRange(column.GetTargets());
			}
			return result;
		}
	}
}
