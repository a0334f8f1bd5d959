/*
 * Shows one marker shape in an owner-drawn combo box that has no items of its own, and replaces
 * the native drop-down list with a ShapePicker popup. Setting Palette builds a new picker from the
 * palette's shape types and subscribes to its ItemChanged event. Opening the drop-down or pressing
 * Space loads the current shape into the picker and shows it just below the control. When the user
 * picks a shape, it is copied back, ShapeChanged is raised and the control repaints. Palette must
 * be set before the popup can open, because showing it uses the picker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal class ShapeComboBox : ComboBox
	{
		private IContainer components;
		private ShapePicker shapePicker;
		private MarkerShape shape;
		private MarkerShapePalette palette;

		public ShapeComboBox
			()
		{
			InitializeComponent();
			// A one-pixel drop-down keeps the native list out of view, since OnDropDown shows the
			// picker instead.
			DropDownHeight = 1;
			DropDownWidth = 1;
			DrawMode = DrawMode.OwnerDrawFixed;
			DropDownStyle = ComboBoxStyle.DropDownList;
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		internal MarkerShapePalette Palette
			{
			get { return palette; }
			set
				{
				palette = value;
				var newPicker = new ShapePicker();
				var shapes = new List<MarkerShape>();
				foreach (var shapeType in palette.Shapes)
					shapes.Add(new MarkerShape(shapeType));
				newPicker.Items = shapes;
				newPicker.Initialize();
				shapePicker = newPicker;
				// Picks made in the popup reach this control only through this handler.
				shapePicker.ItemChanged += shapePicker_MarkerShapeChanged;
				}
		}

		internal MarkerShape MarkerShape
		{
			get { return shape; }
			set
			{
				// This only repaints; ShapeChanged is raised only for picks made in the picker.
				shape = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Indicates that the user has changed the selected shape.
		/// </summary>
		public event EventHandler ShapeChanged;

		/// <summary>
		/// Renders the combo box items.
		/// </summary>
		protected override void OnDrawItem
			(DrawItemEventArgs e)
		{
			using (var backgroundBrush = new SolidBrush(Color.White))
				e.Graphics.FillRectangle(backgroundBrush, e.Bounds);

			if (null != shape)
			{
				// For example, 90x16 bounds give a centre at (45, 11) and a 13x13 size; the centre
				// uses integer halves of the width and height only.
				var attributes = new DrawableItemAttributes(ColorPalette.NeutralMarkerColor,
					new PointF(e.Bounds.Width/2, e.Bounds.Height/2 + 3),
					new SizeF(e.Bounds.Height - 3, e.Bounds.Height - 3));
				using (var graphics = e.Graphics.CreateCompatibilityGraphics(e.Bounds))
					new MarkerShapeRenderer(shape).Render(graphics.Graphics, attributes, e.Bounds);
			}

			// The rectangle is one pixel smaller than the bounds because a 1-pixel pen draws the
			// right and bottom edges one pixel past the given width and height.
			var borderRect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);

			if ((e.State & DrawItemState.Focus) != 0)
				using (var pen = new Pen(Color.Black, 1))
				{
					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
					e.Graphics.DrawRectangle(pen, borderRect);
				}
		}

		protected override void OnDropDown
			(EventArgs e)
		{
			base.OnDropDown(e);

			ShowShapePickerPalette();
		}

		protected override void Dispose
			(bool disposing)
		{
			if (disposing)
			{
				if (null != components)
					components.Dispose();

				if (null != shapePicker)
				{
					shapePicker.Dispose();
					shapePicker = null;
				}
			}
			base.Dispose(disposing);
		}

		private void ShapeComboBox_KeyDown
			(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space)
				ShowShapePickerPalette();
		}

		private void ShowShapePickerPalette
			()
		{
			// Loading the current shape first makes the picker open on the shape the control is
			// showing.
			shapePicker.MarkerShape = shape;
			shapePicker.Show(PointToScreen(new Point(0, Height)));
		}

		private void shapePicker_MarkerShapeChanged
			(object sender, EventArgs e)
		{
			shape = shapePicker.MarkerShape;
			OnMarkerShapeChanged(EventArgs.Empty);
		}

		private void OnMarkerShapeChanged
			(EventArgs e)
		{
			if (ShapeChanged != null)
				ShapeChanged(this, e);
			Refresh();
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			DropDownHeight = 1;
			DropDownStyle = ComboBoxStyle.DropDownList;
			DropDownWidth = 1;
			IntegralHeight = false;
			ItemHeight = 16;
			Size = new Size(90, 21);
			KeyDown += ShapeComboBox_KeyDown;
			ResumeLayout(false);
		}
	}
}
