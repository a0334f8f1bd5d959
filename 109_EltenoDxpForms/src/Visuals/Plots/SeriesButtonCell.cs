/*
 * Supplies a fixed-width, read-only grid column whose cells draw a square series icon instead of
 * button text. CreateSeriesButtonColumn sets a SeriesButtonCell as the template that the grid
 * copies for each row. Each cell squares its content bounds and formats to an empty string. It
 * paints itself without the base button: background first, then the legend's icon for a
 * SeriesAttributes value, then the border.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Compatibility;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal sealed class SeriesButtonCell : DataGridViewButtonCell
	{
		/// <summary>
		/// The 30-pixel width is fixed against both user resizing and auto-sizing.
		/// </summary>
		public static DataGridViewColumn CreateSeriesButtonColumn()
		{
			DataGridViewButtonColumn buttonColumn = new DataGridViewButtonColumn
			                                        {
			                                        	CellTemplate = new SeriesButtonCell(),
			                                        	Width = 30,
			                                        	Resizable = DataGridViewTriState.False,
			                                        	AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
			                                        	ValueType = typeof(SeriesAttributes),
			                                        	Name = "ItemColumn",
		                                        		ReadOnly = true
			                                        };
			return buttonColumn;
		}

		protected override Rectangle GetContentBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
		{
			Rectangle contentBounds = base.GetContentBounds(graphics, cellStyle, rowIndex);
			// Keeps the base position and height but makes the content square, e.g. content bounds
			// of 26 by 18 become 18 by 18.
			contentBounds.Width = contentBounds.Height;
			return contentBounds;
		}

		protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
		{
			// No text is produced for the cell whatever its value; the icon is drawn in Paint
			// instead.
			return string.Empty;
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			Rectangle position = cellBounds;
			// The icon side is the cell height minus 5, or one less under a single top border: a
			// 22-pixel-high cell gives 17, or 16, placed 2 pixels in from the top-left corner.
			int size = position.Height - 5;
			if (advancedBorderStyle.Top == DataGridViewAdvancedCellBorderStyle.Single)
			{
				size--;
			}
			position.X += 2;
			position.Y += 2;
			position.Height = size;
			position.Width = size;

			if ((paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
			{
				// The background is only filled when content is also being painted, because this
				// check sits inside the content-foreground branch.
				if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
				{
					SolidBrush cellBackground;
					if ((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
					{
						cellBackground = new SolidBrush(cellStyle.SelectionBackColor);
					}
					else
					{
						cellBackground = new SolidBrush(cellStyle.BackColor);
					}

					graphics.FillRectangle(cellBackground, cellBounds);
					cellBackground.Dispose();
				}

				SeriesAttributes seriesAttributes = value as SeriesAttributes;
				// Values that are not SeriesAttributes, including null, get no icon.
				if (seriesAttributes != null)
				{
					using (SystemDrawingGraphicsWrapper compatibilityGraphics = graphics.CreateCompatibilityGraphics(clipBounds))
					{
						LegendCombinationChartSeriesItem.RenderSeriesIcon(compatibilityGraphics.Graphics, position, seriesAttributes.SeriesType, seriesAttributes.Color);
					}
				}
			}

			if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
			{
				PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
			}
		}
	}
}
