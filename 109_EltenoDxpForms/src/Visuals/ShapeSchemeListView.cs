/*
 * A single-select streaming list whose grid shows each category's marker shape as a square button
 * next to a category column. Init fills a ShapePicker with the default palette's shapes, installs
 * it as the Picker, and then builds the two columns. The button cell paints the shape itself
 * instead of button text. Init has to run before the grid is used, since the columns exist only
 * after SetUpGrid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class ShapeSchemeListView : SingleSelectStreamingListView<MarkerShape>
	{
		protected const string MethodColumnName = "MethodColumn";
		protected const string ValueColumnName = "ValueColumn";

		public ShapeSchemeListView()
		{
			grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		}

		internal void Init()
		{
			// The picker starts with no shape selected.
			var markerShapePicker = new ShapePicker { MarkerShape = null };

			var palette = new MarkerShapePalette();
			palette.SetDefault();
			var shapes = new List<MarkerShape>();
			foreach (var shapeType in palette.Shapes)
				shapes.Add(new MarkerShape(shapeType));
			markerShapePicker.Items = shapes;

			Picker = markerShapePicker;
			// The picker is given its items before Initialize is called.
			Picker.Initialize();

			SetUpGrid();
		}

		private static DataGridViewColumn InitShapeColumn()
		{
			// The column holds MarkerShape values under the inherited ItemColumnName and is
			// read-only, so its cells are not edited in place.
			return new DataGridViewShapeButtonColumn
			{
				Width = 65,
				AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
				ValueType = typeof (MarkerShape),
				Name = ItemColumnName,
				ReadOnly = true
			};
		}

		private void SetUpGrid()
		{
			try
			{
				// While initGrid is true, OnCurrentCellChanged ignores the current-cell changes
				// caused by clearing rows and columns. The finally block clears the flag and
				// resumes layout even if creating a column throws.
				initGrid = true;
				grid.SuspendLayout();

				grid.RowCount = 0;
				grid.Columns.Clear();
				grid.Columns.Add(InitShapeColumn());
				grid.Columns.Add(SchemeListControl.CreateCategoryColumn());
			}
			finally
			{
				initGrid = false;
				grid.Invalidate();
				grid.ResumeLayout();
			}
		}

		internal class DataGridViewShapeButtonColumn : DataGridViewButtonColumn
		{
			public DataGridViewShapeButtonColumn()
			{
				CellTemplate = new DataGridViewShapeButtonCell();
			}
		}

		internal class DataGridViewShapeButtonCell : DataGridViewButtonCell
		{
			protected override Rectangle GetContentBounds
				(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
			{
				Rectangle contentBounds = base.GetContentBounds(graphics, cellStyle, rowIndex);
				// This makes the content area a square as tall as the base bounds; for example,
				// 60x18 becomes 18x18.
				contentBounds.Width = contentBounds.Height;
				return contentBounds;
			}

			protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
			{
				// Returns empty text so no caption is tied to the button; the shape is drawn in
				// Paint instead.
				return string.Empty;
			}

			protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
			{
				Rectangle contentBounds = cellBounds;
				// For example, a 22-pixel-high cell gives a 17x17 square, or 16x16 when it has a
				// single top border, placed 2 pixels in from the cell's top-left corner.
				int d = contentBounds.Height - 5;
				if (advancedBorderStyle.Top == DataGridViewAdvancedCellBorderStyle.Single)
				{
					--d;
				}
				contentBounds.X += 2;
				contentBounds.Y += 2;
				contentBounds.Height = d;
				contentBounds.Width = d;
				if ((paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground)
				{
					var shape = value as MarkerShape;

					// The background is filled only when content foreground is also requested;
					// selected cells use the selection colour.
					if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
					{
						SolidBrush brush;
						if ((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
						{
							brush = new SolidBrush(cellStyle.SelectionBackColor);
						}
						else
						{
							brush = new SolidBrush(cellStyle.BackColor);
						}
						graphics.FillRectangle(brush, cellBounds);
						brush.Dispose();
					}

					if (null != shape)
					{
						var attributes = new DrawableItemAttributes(ColorPalette.NeutralMarkerColor,
							new PointF(contentBounds.X + contentBounds.Width/2, contentBounds.Y + contentBounds.Height/2),
							new SizeF(contentBounds.Height, contentBounds.Height));
						using (var compatibilityGraphics = graphics.CreateCompatibilityGraphics(clipBounds))
							new MarkerShapeRenderer(shape).Render(compatibilityGraphics.Graphics, attributes, contentBounds);
					}
				}
				// The border is painted separately, so it still appears when only the border part
				// is requested.
				if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
				{
					PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
				}
			}
		}
	}
}
