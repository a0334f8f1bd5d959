namespace Elteno.Dxp.Forms.Visuals.Plots
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A combo box that lists every 3D marker shape by name and reports the chosen one.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class Shape3DComboBox : ComboBox
	{
		private bool isSettingShape;

		/// <summary>
		/// Initializes a new instance of the <see cref="Shape3DComboBox"/> class with all shapes.
		/// </summary>
		public Shape3DComboBox()
		{
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (Shape3D shape in Shapes3D.CreateListOfAllShapes())
			{
				this.Items.Add(shape);
			}
		}

		/// <summary>
		/// Raised when the user picks another shape.
		/// </summary>
		public event EventHandler ShapeChanged;

		/// <summary>
		/// Gets or sets the service provider of the visual the shapes belong to.
		/// </summary>
		public IServiceProvider ServiceProvider { get; set; }

		/// <summary>
		/// Gets or sets the shape shown; setting it raises no <see cref="ShapeChanged"/>.
		/// </summary>
		public Shape3D CurrentShape
		{
			get { return this.SelectedItem as Shape3D; }
			set
			{
				this.isSettingShape = true;
				try
				{
					this.SelectedItem = value;
				}
				finally
				{
					this.isSettingShape = false;
				}
			}
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (!this.isSettingShape)
			{
				this.ShapeChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The list itself is kept one pixel high by the pages that host this box, so the shapes
		/// are offered in a menu under the box instead.
		/// </summary>
		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
			var menu = new ContextMenuStrip();
			foreach (Shape3D shape in this.Items)
			{
				Shape3D item = shape;
				var menuItem = new ToolStripMenuItem(GetShapeName(shape)) { Checked = shape == this.CurrentShape };
				menuItem.Click += (sender, args) => this.SelectedItem = item;
				menu.Items.Add(menuItem);
			}
			menu.Closed += (sender, args) => this.BeginInvoke((Action)menu.Dispose);
			this.BeginInvoke((Action)(() => { this.DroppedDown = false; menu.Show(this, new Point(0, this.Height)); }));
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0)
			{
				TextRenderer.DrawText(e.Graphics, GetShapeName((Shape3D)this.Items[e.Index]), e.Font, e.Bounds, e.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
			}
			e.DrawFocusRectangle();
		}

		/// <summary>
		/// Gets the name a shape is shown under.
		/// </summary>
		internal static string GetShapeName(Shape3D shape)
		{
			return shape == null ? string.Empty : shape.Type.ToString();
		}
	}
}
