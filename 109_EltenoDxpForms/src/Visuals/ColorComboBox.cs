/*
 * A drop-down-list combo box that shows the current color as one owner-drawn item and, on
 * drop-down or on certain keys, opens a separate ColorPicker below itself. The color is kept in a
 * nullable ColorInfo; the Color property converts to and from it and keeps the picker in step. The
 * picker exists only after Palette is set, and its color changes and reset button come back
 * through event handlers that update the color and raise ColorChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Forms.Visuals;

/// <summary>
/// Color combobox with a swatch in the dropdown. Supports custom palettes.
/// The swatch is shown when dropped down.
/// </summary>
[DefaultEvent("ColorChanged")]
[DoNotUseOutsideAssembly]
internal class ColorComboBox : ComboBox
{
	private ColorPicker colorPicker;

	/// <summary>
	/// Constructor
	/// </summary>
	public ColorComboBox()
	{
		InitializeComponent();

		// Sets the native drop-down to 1 by 1 pixel; the ColorPicker shown from OnDropDown is what
		// the user picks from.
		DropDownHeight = 1;
		DropDownWidth = 1;

		ResizeRedraw = true;

		// This single item is what OnDrawItem paints as the swatch; while ColorInfo is null,
		// DrawMode stays Normal and the item text is shown.
		Items.Add(Properties.Resources.FontControlValueDefault);
		SelectedIndex = 0;
	}

	/// <summary>
	/// Gets/sets the show reset button config of the ColorPicker
	/// </summary>
	public bool ShowResetButton { get; set; }

	/// <summary>
	/// Write-only: each assignment rebuilds the picker with these colors and the current
	/// ShowResetButton, so ShowResetButton has to be set first. A null value fails validation and
	/// an empty list throws ArgumentException.
	/// </summary>
	public IList<Color> Palette
	{
		set
		{
			Robustness.ValidateArgumentNotNull(nameof(value), value);
			if (value.Count == 0)
			{
				throw new ArgumentException("Empty palette specified.");
			}
			InitColorPicker(value);
			Refresh();
		}
	}

	/// <summary>
	/// When null, a reset clears the color; otherwise a reset applies the color this returns.
	/// </summary>
	private Func<ColorInfo> defaultColorGetter;

	/// <summary>
	/// Sets a delegate function delegate used to obtain the default color for when the "Default" 
	/// button is hit.
	/// </summary>
	/// <param name="getColor">delegate function used for obtaining the color</param>
	public void SetDefaultColor(Func<ColorInfo> getColor)
	{
		defaultColorGetter = getColor;
	}

	/// <summary>
	/// The current color selected.
	/// </summary>
	public Color Color
	{
		get
		{
			// A null ColorInfo reads as Color.Empty.
			if (color == null)
			{
				return Color.Empty;
			}

			return color.Value.ToColor();
		}
		set
		{
			// The ColorInfo setter already syncs the picker and refreshes; the picker is then
			// given the raw value once more.
			ColorInfo = Elteno.Dxp.Framework.Styles.ColorInfo.FromColor(value);

			if (colorPicker != null)
			{
				colorPicker.Color = value;
			}

			Refresh();
		}
	}

	private ColorInfo? color;

	public ColorInfo? ColorInfo
	{
		get => color;
		set
		{
			color = value;
			if (colorPicker != null)
			{
				colorPicker.Color = Color;
			}

			// Owner drawing is on only while a color is set.
			DrawMode = color == null ? DrawMode.Normal : DrawMode.OwnerDrawFixed;
			Refresh();
		}
	}

	/// <inheritdoc />
	protected override void OnDrawItem(DrawItemEventArgs e)
	{
		// When disabled, nothing is painted for the item.
		if (!Enabled)
		{
			return;
		}

		using (SolidBrush b = new(Color))
		{
			e.Graphics.FillRectangle(b, e.Bounds);
		}

		// Draw border
		var r = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);

		// The border is one pixel narrower and shorter than the bounds so the right and bottom
		// edges of DrawRectangle land inside them.
		using (Pen p = new(Color.Black))
		{
			e.Graphics.DrawRectangle(p, r);
		}

		if ((e.State & DrawItemState.Focus) != 0)
		{
			using (Pen p = new(Color.Black, 1))
			{
				// Bounds of 80 by 16 give a 79 by 15 border and a dotted 75 by 11 focus rectangle
				// inset by 2.
				r.Inflate(-2, -2);
				p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				e.Graphics.DrawRectangle(p, r);
			}
		}
	}

	/// <inheritdoc />
	protected override void OnDropDown(EventArgs e)
	{
		base.OnDropDown(e);

		ShowColorPickerPalette();
	}

	/// <inheritdoc />
	protected override void Dispose(bool disposing)
	{
		// The picker is set to null after disposal, so a later ShowColorPickerPalette returns
		// early.
		if (disposing)
		{
			if (components != null)
			{
				components.Dispose();
			}

			if (colorPicker != null)
			{
				colorPicker.Dispose();
				colorPicker = null;
			}
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// Unsubscribing before the old picker is disposed stops it from still raising changes into
	/// this control.
	/// </summary>
	private void InitColorPicker(IList<Color> palette)
	{
		if (colorPicker != null)
		{
			colorPicker.ItemChanged -= colorPicker_ColorChanged;
			colorPicker.ColorReset -= ColorPickerOnColorReset;
			colorPicker.Dispose();
		}

		colorPicker = new ColorPicker();
		colorPicker.Colors = palette;
		colorPicker.ShowResetButton = ShowResetButton;
		colorPicker.Initialize();
		colorPicker.ItemChanged += colorPicker_ColorChanged;
		colorPicker.ColorReset += ColorPickerOnColorReset;
	}

	/// <summary>
	/// With a getter, the default is applied and ColorChanged raised only when it differs from the
	/// current color; without one, the color is cleared to null and ColorChanged is always raised.
	/// </summary>
	private void ColorPickerOnColorReset(object sender, EventArgs eventArgs)
	{
		if (defaultColorGetter != null)
		{
			// Reset to default value.
			var defaultColor = defaultColorGetter();
			var currentColor = Color;

			if (!ColorPalette.ColorsAreEqual(currentColor, defaultColor.ToColor()))
			{
				ColorInfo = defaultColor;
				OnColorChanged(EventArgs.Empty);
			}
		}
		else
		{
			ColorInfo = null;
			OnColorChanged(EventArgs.Empty);
		}
	}

	private void ColorComboBox_KeyDown(object sender, KeyEventArgs e)
	{
		// Space and the arrow keys open the picker from the keyboard; other keys get no special
		// handling here.
		List<Keys> keys = new() { Keys.Space, Keys.Left, Keys.Up, Keys.Right, Keys.Down };

		if (keys.Contains(e.KeyCode))
		{
			ShowColorPickerPalette();
		}
	}

	/// <summary>
	/// Does nothing until Palette has been set. Syncs the picker to the current color, then shows
	/// it at the control's bottom-left corner in screen coordinates.
	/// </summary>
	private void ShowColorPickerPalette()
	{
		if (colorPicker == null)
		{
			return;
		}

		colorPicker.Color = Color;

		Point screenPoint = new(0, Height);
		colorPicker.Show(PointToScreen(screenPoint));
	}

	private void colorPicker_ColorChanged(object sender, EventArgs e)
	{
		// ColorChanged is raised only when ColorPalette.ColorsAreEqual reports a different color,
		// so picking the same color again raises nothing.
		if (!ColorPalette.ColorsAreEqual(Color, colorPicker.Color))
		{
			Color = colorPicker.Color;
			OnColorChanged(EventArgs.Empty);
		}
	}

	private void OnColorChanged(EventArgs e)
	{
		// Handlers run before the control repaints.
		ColorChanged?.Invoke(this, e);
		Refresh();
	}

	/// <summary>
	/// This event is fired when the user changes the current selection.
	/// </summary>
	public event EventHandler ColorChanged;

	/// <summary>
	/// Wires the KeyDown handler; ItemHeight 16 is the height of the owner-drawn swatch item.
	/// </summary>
	private void InitializeComponent()
	{
		SuspendLayout();

		DropDownHeight = 1;
		DropDownStyle = ComboBoxStyle.DropDownList;
		DropDownWidth = 1;
		IntegralHeight = false;
		ItemHeight = 16;
		Size = new System.Drawing.Size(90, 21);

		KeyDown += ColorComboBox_KeyDown;

		ResumeLayout(false);
	}

	private IContainer components;
}
