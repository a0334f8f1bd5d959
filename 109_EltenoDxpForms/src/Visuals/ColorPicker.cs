#nullable disable
namespace Elteno.Dxp.Forms.Visuals
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using Internal;
	using Elteno.Dxp.Framework.Drawing;
	using Elteno.Dxp.Forms.Visuals.Coloring;
	using Elteno.Dxp.Forms.Properties;

	/// <summary>
	/// Represents a color picker.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ColorPicker : ItemPicker<Color>
	{
		private ColorDialog colorDialog;

		/// <summary>
		/// The event raised when the color dialog is closing.
		/// </summary>
		public event EventHandler ColorDialogClosing;

		/// <summary>
		/// The event raised when the color dialog is opening.
		/// </summary>
		public event EventHandler ColorDialogOpening;

		/// <summary>
		/// Gets or sets the selected color.
		/// </summary>
		public Color Color
		{
			get { return Item; }
			set { Item = value; }
		}

		/// <summary>
		/// The event raised when the color is reset.
		/// </summary>
		public event EventHandler ColorReset;

		/// <summary>
		/// Gets or sets the available colors.
		/// </summary>
		public IList<Color> Colors
		{
			get { return Items; }
			set
			{
				// Only the shared palette list itself, compared by reference, switches the grid to
				// nine columns. A copy with the same colors keeps the current column count.
				if (ReferenceEquals(ColorPalette.PaletteColors, value))
				{
					this.ColumnCount = 9;
				}
				Items = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to have a "Reset" button or not.
		/// </summary>
		public bool ShowResetButton { get; set; }

		/// <inheritdoc/>
		public override void Initialize()
		{
			base.Initialize();

			// The cast assumes the base drop-down uses a table layout. The spans set below depend
			// on it.
			TableLayoutSettings layoutSettings = (TableLayoutSettings)dropDown.LayoutSettings;
			// Where the last row of swatches is part filled, Windows Forms moves a full-width button
			// to column 0 of the next row and Mono's table layout throws, so the buttons are given
			// those cells. Under full rows they flow there, and stay below custom items inserted later.
			int nextRow = Items.Count % ColumnCount == 0 ? -1 : Items.Count / ColumnCount + 1;

			if (FeatureToggles.ShowScreenColorPicker)
			{
				ToolStripButton fromScreenButton = new ToolStripButton();
				fromScreenButton.Text = Resources.ColorComboBoxPickFromScreen;
				fromScreenButton.Click += this.PickColorFromScreenButtonClicked;
				dropDown.Items.Add(fromScreenButton);
				if (nextRow > 0)
				{
					layoutSettings.SetCellPosition(fromScreenButton, new TableLayoutPanelCellPosition(0, nextRow++));
				}
				// Spanning ColumnCount columns puts the button on its own full-width row under the
				// swatches. ColumnCount is read now, so changing it later leaves this span as it
				// was.
				layoutSettings.SetColumnSpan(fromScreenButton, ColumnCount);
			}

			ToolStripButton moreColorsButton = new ToolStripButton();
			moreColorsButton.Text = Resources.ColorComboBoxMoreColors;
			moreColorsButton.Click += this.MoreColorsButtonClicked;
			dropDown.Items.Add(moreColorsButton);
			if (nextRow > 0)
			{
				layoutSettings.SetCellPosition(moreColorsButton, new TableLayoutPanelCellPosition(0, nextRow++));
			}
			layoutSettings.SetColumnSpan(moreColorsButton, ColumnCount);

			// ShowResetButton is read only here, so it has no effect unless it is set before
			// Initialize runs.
			if (ShowResetButton)
			{
				ToolStripButton resetButton = new ToolStripButton();
				resetButton.Text = Resources.ColorPickerReset;
				resetButton.Click += this.ResetColorButtonClick;
				dropDown.Items.Add(resetButton);
				layoutSettings.SetColumnSpan(resetButton, ColumnCount);
			}
		}

		/// <summary>
		/// Insert menu items in the topmost part of the drop-down menu.
		/// </summary>
		/// <param name="customItems">The custom menu items to add.</param>
		public void InsertCustomMenuItems(IList<ToolStripItem> customItems)
		{
			TableLayoutSettings layoutSettings = (TableLayoutSettings)dropDown.LayoutSettings;

			// Inserting at 0, 1, 2 and so on keeps the custom items in their given order above
			// everything else. A second call puts its batch above the first one.
			int index = 0;
			foreach (ToolStripItem tsi in customItems)
			{
				dropDown.Items.Insert(index++, tsi);
				layoutSettings.SetColumnSpan(tsi, ColumnCount);
			}
		}
		
		/// <inheritdoc />
		protected override void DrawItem(Graphics g, RectangleF bounds, Color currentItem)
		{
			Rectangle rectangle = Rectangle.Round(bounds);
			using (Brush brush = new SolidBrush(currentItem))
			{
				g.FillRectangle(brush, rectangle);
			}

			// The border is the fill scaled to three quarters on every channel, alpha included.
			// For example, ARGB (255,200,100,40) gives (191,150,75,30).
			using (Pen pen = new Pen(Color.FromArgb(
					(int)(currentItem.A * 0.75f),
					(int)(currentItem.R * 0.75f),
					(int)(currentItem.G * 0.75f),
					(int)(currentItem.B * 0.75f))))
			{
				// DrawRectangle covers width+1 by height+1 pixels, so shrinking by one keeps the
				// outline inside the filled area.
				rectangle.Width -= 1;
				rectangle.Height -= 1;
				g.DrawRectangle(pen, rectangle);
			}
		}

		/// <summary>
		/// Raises the <see cref="ColorDialogClosing"/> event.
		/// </summary>
		protected void OnColorDialogClosing()
		{
			EventHandler handler = ColorDialogClosing;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void MoreColorsButtonClicked(object sender, EventArgs e)
		{
			// The dialog is created once and then reused, so its custom colors survive between
			// openings.
			if (this.colorDialog == null)
			{
				this.colorDialog = new ColorDialog();
				this.colorDialog.FullOpen = true;
			}

			// The dialog opens showing the current color.
			this.colorDialog.Color = this.Item;

			this.OnColorDialogOpening();
			if (this.colorDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
			{
				// On cancel the color stays unchanged. The closing event is raised in both cases.
				this.Item = this.colorDialog.Color;
			}
			this.OnColorDialogClosing();
		}

		private void PickColorFromScreenButtonClicked(object sender, EventArgs e)
		{
			ScreenColorPicker.Show(MainForm.Current, color => Item = color);
		}

		private void OnColorDialogOpening()
		{
			EventHandler handler = ColorDialogOpening;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Reset does not change Item here; what a reset means is left to the handlers.
		/// </summary>
		private void ResetColorButtonClick(object sender, EventArgs e)
		{
			EventHandler handler = ColorReset;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
