/*
 * An owner-drawn combo box in drop-down-list style that shows one selected line style and uses a
 * LineStylePicker popup in place of the native list. Setting Palette builds the picker from the
 * palette's line styles. Opening the drop-down or pressing Space seeds the picker with the current
 * style and shows it under the box. When the user picks an item, the picker's ItemChanged stores
 * the new style, raises LineStyleChanged and repaints. Palette must be set before the drop-down
 * opens, because the picker is used there without a null check.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A combobox that display shapes of a <see cref="Elteno.Dxp.Application.Visuals.LineStylePalette"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LineStyleComboBox : ComboBox
	{
		private LineStyle lineStyle;

		private LineStylePicker picker = null;

		private LineStylePalette palette;
		/// <summary>
		/// True only while ShowLineStylePickerPalette pushes the current style into the picker, so
		/// the ItemChanged that this raises is not taken as a user choice.
		/// </summary>
		private bool updatingUI = false;

		private System.ComponentModel.IContainer components;

		public LineStyleComboBox()
		{
			this.InitializeComponent();
			// A 1x1 native drop-down keeps the built-in list out of sight so that only the picker
			// popup appears.
			this.DropDownHeight = 1;
			this.DropDownWidth = 1;

			this.DrawMode = DrawMode.OwnerDrawFixed;
			this.DropDownStyle = ComboBoxStyle.DropDownList;

			SetStyle(ControlStyles.ResizeRedraw, true);
		}


		/// <summary>
		/// The <see cref="Elteno.Dxp.Application.Visuals.LineStylePalette"/> that the combobox uses.
		/// </summary>
		internal LineStylePalette Palette
		{
			get
			{
				return palette;
			}
			set
			{
				palette = value;

				// A new picker is built on every set, sized to the box's Width at that moment; a
				// later resize does not reach it. The value must be non-null, since
				// palette.LineStyles is read.
				picker = new LineStylePicker(Width);
				picker.Items = palette.LineStyles;
				picker.Initialize();
				picker.ItemChanged += picker_ItemChanged;
			}
		}

		private void picker_ItemChanged(object sender, System.EventArgs e)
		{
			// Skips the change raised while the picker is being seeded, so seeding does not fire
			// LineStyleChanged.
			if(updatingUI==false)
			{
				lineStyle = picker.Item;
				OnLineStyleChanged (System.EventArgs.Empty);
			}
		}

		private void OnLineStyleChanged(System.EventArgs e)
		{
			if (LineStyleChanged!=null)
				LineStyleChanged(this, e);
			Refresh();
		}

		/// <summary>
		/// Gets or sets the LineStyle to display.
		/// </summary>
		internal LineStyle LineStyle
		{
			get
			{
				return lineStyle; 
			}
			set
			{
				// Setting the style directly only schedules a repaint and does not raise
				// LineStyleChanged; only a pick in the popup does.
				lineStyle = value;
				Invalidate();
			}
		}

		public event System.EventHandler LineStyleChanged;

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// Fill with background color
			using (SolidBrush bgBrush = new SolidBrush(Color.White))
			{
				e.Graphics.FillRectangle(bgBrush, e.Bounds);
			}

			// With bounds (0,0,90,16), the line starts at x=2, y=8 and is 86 pixels long: a
			// 2-pixel inset on each side, centred vertically.
			System.Drawing.PointF location = new System.Drawing.PointF(e.Bounds.Left + 2, e.Bounds.Top + e.Bounds.Height / 2);
			System.Drawing.SizeF lineSize = new System.Drawing.SizeF((float)(e.Bounds.Width - 4), 0);
			DrawableItemAttributes attributes = new DrawableItemAttributes(ColorPalette.NeutralMarkerColor, location, lineSize);
			
			// The renderer uses the style's default width and is disposed after each item is
			// drawn.
			using(LineStyleRenderer renderer = new LineStyleRenderer(lineStyle, LineStyleRenderer.GetDefaultWidth(lineStyle)))
			{
				using (var graphics = e.Graphics.CreateCompatibilityGraphics(e.Bounds))
				{
					renderer.Render(graphics.Graphics, attributes);
				}
			}

			// Draw border around cell if focused
			Rectangle rect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
			// The rectangle is one pixel smaller than the bounds, so its right and bottom edges
			// stay inside the cell.
			if ((e.State & DrawItemState.Focus) != 0)
			{
				using (System.Drawing.Pen pen = new System.Drawing.Pen(Color.Black, 1.0F))
				{
					pen.DashStyle = DashStyle.Dot;
					e.Graphics.SmoothingMode = SmoothingMode.None;
					e.Graphics.DrawRectangle(pen, rect);
				}
			}
		}

		protected override void OnDropDown(System.EventArgs e)
		{
			base.OnDropDown (e);

			ShowLineStylePickerPalette();		
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components!=null)
				{
					components.Dispose();
				}
				// The picker is owned by this box and is released together with it.
				if(picker!=null)
				{
					picker.Dispose();
					picker = null;
				}
			}
			base.Dispose (disposing);
		}

		#region keystroke navigation
		private void ShapeComboBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Space)
			{
				ShowLineStylePickerPalette();		
			}
		}

		private void ShowLineStylePickerPalette()
		{
			updatingUI = true;
			// The flag is raised around the assignment so that picker_ItemChanged ignores the
			// echo.
			picker.Item = LineStyle;
			updatingUI = false;

			// (0, Height) in client coordinates is the box's lower-left corner, so the popup opens
			// directly beneath the box once converted to screen coordinates.
			Point loc = new System.Drawing.Point(0, Height);
			picker.Show(PointToScreen(loc));	
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.DropDownHeight = 1;
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			this.DropDownWidth = 1;
			this.IntegralHeight = false;
			this.ItemHeight = 16;
			this.Size = new System.Drawing.Size(90, 21);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ShapeComboBox_KeyDown);
			this.ResumeLayout(false);
		}
		#endregion

		#region Picker
		[DoNotUseOutsideAssembly]
		internal class LineStylePicker : ItemPicker<LineStyle>
		{
			public LineStylePicker(int width)
			{
				// One column. Each item is as wide as the combo box was when the picker was
				// created, and 18 pixels tall.
				ColumnCount = 1;

				itemSize = new Size(width, 18);
			}

			protected override void DrawItem(Graphics g, System.Drawing.RectangleF bounds, LineStyle currentItem)
			{
				g.Clear(Color.Transparent);

				using(LineStyleRenderer renderer = new LineStyleRenderer(currentItem, LineStyleRenderer.GetDefaultWidth(currentItem)))
				{
					// Unlike OnDrawItem, the line position is not offset by the bounds' left or
					// top. Only the 2-pixel inset and half the height are used.
					System.Drawing.PointF location = 
						new System.Drawing.PointF(2, bounds.Height / 2);
					System.Drawing.SizeF lineSize = new System.Drawing.SizeF(bounds.Width - 4, 0);
					DrawableItemAttributes attributes = 
						new DrawableItemAttributes(ColorPalette.NeutralMarkerColor, location, lineSize);

					using (var graphics = g.CreateCompatibilityGraphics(Rectangle.Round(bounds)))
					{
						renderer.Render(graphics.Graphics, attributes);
					}
				}
			}
		}
		#endregion
	}
}
