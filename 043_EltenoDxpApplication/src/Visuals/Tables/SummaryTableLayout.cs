/*
 * Exposes a summary table's layout through the public TableLayout API by delegating every size,
 * count and offset query to a SummaryTableLayoutInternal. That internal layout is built lazily on
 * first use from the plot's visual-content box, with pending values disabled. When the layout is
 * created on the live node, a render trigger clears the cached layout so the next query rebuilds
 * it from current plot state. Disposing releases the event registration.
 */
using System;
using System.Drawing;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	[DoNotUseOutsideAssembly]
	internal class SummaryTableLayout : TableLayout
	{
		/// <summary>
		/// Handle to the plot; Node is read each time the cached layout has to be rebuilt.
		/// </summary>
		private readonly DocumentNodeHandle<SummaryTable> plotHandle;
		private ExternalEventManager eventManager;
		private SummaryTableLayoutInternal layoutInternal;

		public SummaryTableLayout(SummaryTable plot) : base()
		{
			this.plotHandle = new DocumentNodeHandle<SummaryTable>(plot);
			this.eventManager = new ExternalEventManager();

			if (plotHandle.Node.Equals(plotHandle.LiveNode)) // Visualization is live when layout is created
			{
				eventManager = new ExternalEventManager();

				// Setting the cache to null is enough to invalidate it, because LayoutInternal
				// recreates the layout whenever the field is null.
				eventManager.AddEventHandler(() => layoutInternal = null, plot.GetRenderTrigger());
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && eventManager != null)
			{
				eventManager.Dispose();
				// Nulling the manager makes a second Dispose call skip it.
				eventManager = null;
			}
		}

		internal override TableLayoutInternal LayoutInternal
		{
			get
			{
				if (layoutInternal == null)
				{
					SummaryTable plot = plotHandle.Node;
					var box = Box.CreatePath(Framework.Styles.ContainmentModel.VisualContent, plot);
					// The false argument turns off pending values, so value cells always show
					// their formatted text rather than a placeholder.
					layoutInternal = new SummaryTableLayoutInternal(plot, false, box, SummaryTableLayoutInternal.CreateDefaultLayoutOptions());
				}
				return layoutInternal;
			}
		}

		internal override Drawing.SfFont FontInternal
		{
			get
			{
				Framework.Styles.FontInfo? fontInfo = LayoutInternal.Font;
				// The layout's font is nullable; when the table has no font of its own, the global
				// default font is used.
				if (!fontInfo.HasValue)
				{
					return Drawing.FontGlobals.DefaultFont;
				}

				return fontInfo.Value.ToCachedFont();
			}
		}

		#region implement TableLayout
		public override int RowCount
		{
			get { return LayoutInternal.RowCount; }
		}

		public override int ColumnCount
		{
			get { return LayoutInternal.ColumnCount; }
		}

		public override int FrozenRowCount
		{
			get { return LayoutInternal.FrozenRowCount; }
		}

		public override int FrozenColumnCount
		{
			get { return LayoutInternal.FrozenColumnCount; }
		}

		public override int GetColumnOffset(int columnIndex)
		{
			return LayoutInternal.GetColumnOffset(columnIndex);
		}

		public override int GetRowOffset(int rowIndex)
		{
			// The internal layout returns a long offset; it is narrowed to int here to fit the
			// TableLayout signature.
			return (int)LayoutInternal.GetRowOffset(rowIndex);
		}

		public override int GetRowHeight(int rowIndex)
		{
			return LayoutInternal.GetRowHeight(rowIndex);
		}

		public override Point ScrollPosition
		{
			// The pixel scroll position is converted to a System.Drawing.Point, which may overflow
			// for very large offsets.
			get { return LayoutInternal.ScrollPosition.ToPointPossibleOverflow; }
		}

		public override int GetColumnWidth(int columnIndex)
		{
			return LayoutInternal.GetColumnWidth(columnIndex);
		}
		#endregion
	}
}
