using System;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// A cross table layout.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CrossTableLayout : TableLayout
	{
		readonly DocumentNodeHandle<CrossTablePlot> plotHandle;
		ExternalEventManager eventManager;
		CrossTableLayoutInternal layoutInternal;

		/// <summary>
		/// Creates a cross table layout
		/// </summary>
		/// <param name="plot">The parent <see cref="CrossTablePlot"/>.</param>
		public CrossTableLayout(CrossTablePlot plot)
		{
			this.plotHandle = new DocumentNodeHandle<CrossTablePlot>(plot);

			// Only the live document node registers for render triggers. A handle to a non-live
			// node gets no event manager and keeps its first computed layout for its whole
			// lifetime.
			if (plotHandle.Node.Equals(plotHandle.LiveNode))
			{
				this.eventManager = new ExternalEventManager();
				// Dropping the cached layout is enough to invalidate it, because the next access
				// to LayoutInternal rebuilds it from the plot.
				this.eventManager.AddEventHandler(delegate { this.layoutInternal = null; }, plot.GetRenderTrigger());
			}
		}

		/// <summary>
		/// Returns the row count of this <see cref="CrossTableLayout"/>
		/// </summary>
		public override int RowCount
		{
			get { return this.LayoutInternal.RowCount; }
		}

		/// <summary>
		/// Returns the column count of this <see cref="CrossTableLayout"/>
		/// </summary>
		public override int ColumnCount
		{
			get { return this.LayoutInternal.ColumnCount; }
		}

		/// <summary>
		/// Returns the frozen row count of this <see cref="CrossTableLayout"/>
		/// </summary>
		public override int FrozenRowCount
		{
			get { return this.LayoutInternal.FrozenRowCount; }
		}

        /// <summary>
        ///Font associated with this cross table.
        /// </summary>
        internal override SfFont FontInternal
        {
            get
            {
                // A null font falls back to the global default font rather than failing.
                FontInfo? font = LayoutInternal.Font;
                return font.HasValue ? font.Value.ToCachedFont() : FontGlobals.DefaultFont;
            }
        }

		/// <summary>
		/// Returns the frozen column count of this <see cref="CrossTableLayout"/>
		/// </summary>
		public override int FrozenColumnCount
		{
			get { return this.LayoutInternal.FrozenColumnCount; }
		}

		/// <summary>
		/// Built on first access after creation or after a render trigger, so every public getter
		/// sees a layout for the current plot state; the cached instance is reused until then.
		/// </summary>
		internal override TableLayoutInternal LayoutInternal
		{
			get
			{
				if (this.layoutInternal == null)
				{
					// Reads the node through the handle at build time rather than keeping the plot
					// passed to the constructor.
					CrossTablePlot plot = this.plotHandle.Node;
					Box outerBox = Box.CreatePath(ContainmentModel.VisualContent, plot);
					// The outer box carries the plot's style classes so the computed layout uses
					// the same styling as the rendered table.
					foreach (string cssClass in plot.EnumerateClassesCore())
					{
						outerBox.AddClass(cssClass);
					}
					// A fresh TableBoxCache is created with each rebuild, so no cached boxes
					// survive an invalidation.
					this.layoutInternal = new CrossTableLayoutInternal(plot, outerBox, CrossTableLayoutInternal.CreateDefaultLayoutOptions(plot, true, true, 10000), new TableBoxCache());
				}
				return this.layoutInternal;
			}
		}

		/// <summary>
		/// Gets the column offset for the parsed index.
		/// <para>
		/// Column offset is defined as the distance
		/// between the left border of the table (taking into consideration frozing columns)
		/// and the left border of the column with the parsed index. 
		/// </para>
		/// <para>
		/// Example: Offset for columnIndex 0 is 0, offset for columnIndex 1 is the width of frozen column 0 and so on.
		/// </para>
		/// </summary>
		/// <param name="columnIndex">The column index. Valid interval: 0 to get/set column count - 1.</param>
		/// <returns>The column offset.</returns>
		public override int GetColumnOffset(int columnIndex)
		{
			return this.LayoutInternal.GetColumnOffset(columnIndex);
		}

		/// <summary>
		/// Gets the row offset for the parsed index.
		/// <para>
		/// Row offset is defined as the distance
		/// between the top border of the table (taking into consideration frozing rows)
		/// and the top border of the row with the parsed index. 
		/// </para>
		/// <para>
		/// Example: Offset for rowIndex 0 is 0, offset for rowIndex 1 is the height of row 0 and so on.
		/// </para>
		/// </summary>
		/// <param name="rowIndex">The row index. Valid interval: 0 to get/set row count - 1.</param>
		/// <returns>The row offset.</returns>
		public override int GetRowOffset(int rowIndex)
		{
			// The internal row offset is narrowed to int here; the fractional part, if any, is
			// truncated.
			return (int)this.LayoutInternal.GetRowOffset(rowIndex);
		}

        /// <summary>
        /// Gets the row height for the parsed index.
        /// </summary>
        /// <param name="rowIndex">The row index. Valid interval: 0 to get/set row count - 1.</param>
        /// <returns>The row height for the index.</returns>
        public override int GetRowHeight(int rowIndex)
        {
            return this.LayoutInternal.GetRowHeight(rowIndex);
        }

        /// <summary>
        /// Gets the column width for the parsed index.
        /// </summary>
        /// <param name="columnIndex">The column index. Valid interval: 0 to get/set column count - 1.</param>
        /// <returns>The column width for the index.</returns>
        public override int GetColumnWidth(int columnIndex)
        {
            return this.LayoutInternal.GetColumnWidth(columnIndex);
        }

		/// <summary>
		/// Release the resources used by this layout.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposing unsubscribes from render triggers; on a non-live node there is nothing to
			// release. Setting the field to null makes a second call do nothing.
			if (disposing && this.eventManager != null)
			{
				this.eventManager.Dispose();
				this.eventManager = null;
			}
		}
	}
}
