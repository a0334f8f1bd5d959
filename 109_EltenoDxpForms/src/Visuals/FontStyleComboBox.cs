/*
 * Shows and edits a single font style in place of a normal item list. The box paints the current
 * style itself. When it would drop down, or when Space is pressed, it opens a separate
 * FontStylePicker popup just below the control. The picker's ItemChanged event copies the chosen
 * style back, raises FontStyleChanged and repaints. The native drop-down is shrunk to one pixel so
 * only the popup is seen. The picker is created in the constructor and disposed together with the
 * control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal class FontStyleComboBox : ComboBox
	{
		public FontStyleComboBox()
		{
			InitializeComponent();
			// A one-pixel drop-down keeps the native list out of sight while OnDropDown opens the
			// picker in its place.
			DropDownHeight = 1;
			DropDownWidth = 1;
			// OwnerDrawFixed sends painting through OnDrawItem, which ignores Items and renders
			// the stored fontStyle.
			DrawMode = DrawMode.OwnerDrawFixed;
			DropDownStyle = ComboBoxStyle.DropDownList;
			SetStyle(ControlStyles.ResizeRedraw, true);

			fontStylePicker = new FontStylePicker();
			fontStylePicker.Initialize();
			fontStylePicker.ItemChanged += FontStylePicker_FontStyleChanged;
		}

		#region Properties

		public event EventHandler FontStyleChanged;

		internal FontStyle FontStyle
		{
			get { return fontStyle; }
			set
			{
				fontStyle = value;
				Invalidate();
			}
		}
		#endregion

		#region Disposing and events

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (fontStylePicker != null)
				{
					fontStylePicker.Dispose();
					fontStylePicker = null;
				}
			}

			base.Dispose(disposing);
		}


		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// Integer division centres the sample horizontally, and the +3 moves it down. For
			// example, 90 by 16 bounds give the point (45, 11).
			PointF point = new PointF(e.Bounds.Width / 2, (e.Bounds.Height / 2) + 3);
			FontStyleRenderer.Render(fontStyle, e.Graphics, point);
			// draw box around
			Rectangle rect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
			// see if the item is in focus
			if ((e.State & DrawItemState.Focus) != 0)
			{
				// draw box around item with dots
				using (Pen linePen = new Pen(Color.Black, 1))
				{
					linePen.DashStyle = DashStyle.Dot;
					e.Graphics.SmoothingMode = SmoothingMode.None;
					e.Graphics.DrawRectangle(linePen, rect);
				}
			}
		}


		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
			ShowFontStylePicker();
		}


		private void FontStyleComboBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space)
			{
				ShowFontStylePicker();
			}
		}


		private void FontStylePicker_FontStyleChanged(object sender, EventArgs e)
		{
			// This writes the field rather than the property, so Invalidate is skipped here;
			// OnFontStyleChanged repaints with Refresh instead.
			fontStyle = fontStylePicker.FontStyle;
			OnFontStyleChanged(EventArgs.Empty);
		}


		private void OnFontStyleChanged(EventArgs e)
		{
			if (FontStyleChanged != null)
			{
				FontStyleChanged(this, e);
			}
			// Refresh runs after subscribers are notified, so the box paints whatever fontStyle
			// holds once they return.
			Refresh();
		}


		private void ShowFontStylePicker()
		{
			fontStylePicker.FontStyle = fontStyle;
			// (0, Height) is the control's bottom-left corner, so after PointToScreen the picker
			// opens directly under the box.
			Point loc = new Point(0, Height);
			fontStylePicker.Show(PointToScreen(loc));
		}
		#endregion

		#region Windows Forms Designer generated code

		private void InitializeComponent()
		{
			SuspendLayout();
			DropDownHeight = 1;
			DropDownStyle = ComboBoxStyle.DropDownList;
			DropDownWidth = 1;
			IntegralHeight = false;
			ItemHeight = 16;
			Size = new Size(90, 21);
			KeyDown += FontStyleComboBox_KeyDown;
			ResumeLayout(false);
		}
		#endregion

		#region Fields

		private FontStyle fontStyle;
		private FontStylePicker fontStylePicker;
		private IContainer components;
		#endregion
	}
}
