using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// This class represents a single drop target.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DropTarget
	{
		/// <summary>
		/// Padding in pixels on each side of the image. It sets both the bounds size and the image
		/// offset.
		/// </summary>
		private const int Margin = 5;

		private readonly System.Drawing.Image image;
		private readonly Action<DragEventArgs> onDropCallback;
		private readonly Func<bool> enabledCallback;
		private readonly Action<DragEventArgs> onMouseOverCallback;
		private readonly string description;

		/// <summary>
		/// Creates a drop target.
		/// </summary>
		/// <param name="image">the image that represents the drop target</param>
		/// <param name="description">the description of this drop target</param>
		/// <param name="onDropCallback">the callback that is triggered when something is dropped on the target</param>
		/// <param name="enabledCallback">the enabled callback which enables or disables the drop target</param>
		/// <param name="onMouseOverCallback">the callback that is triggered when something is dragged over this drop target. May be <see langword="null" />.</param>
		public DropTarget(System.Drawing.Image image, string description, Action<DragEventArgs> onDropCallback, Func<bool> enabledCallback = null, Action<DragEventArgs> onMouseOverCallback = null)
		{
			this.description = description;
			this.image = image;
			this.onDropCallback = onDropCallback;
			this.enabledCallback = enabledCallback;
			this.onMouseOverCallback = onMouseOverCallback;
		}

		/// <summary>
		/// Gets the image of this drop target.
		/// </summary>
		public System.Drawing.Image Image
		{
			get { return this.image; }
		}

		/// <summary>
		/// Gets a value indicating if this target is enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				// With no callback the target is always enabled. The callback is evaluated on
				// every read, so the result follows the current state.
				return this.enabledCallback == null || this.enabledCallback();
			}
		}

		/// <summary>
		/// Gets or sets the bounds of this drop target.
		/// </summary>
		public System.Drawing.Rectangle Bounds { get; set; }

		/// <summary>
		/// Gets a string that describes this drop target.
		/// </summary>
		public string Description
		{
			get
			{
				return this.description;
			}
		}

		/// <summary>
		/// Gets the callback for this target's mouse over event. May be <see langword="null" />
		/// </summary>
		public Action<DragEventArgs> OnMouseOverCallback
		{
			get
			{
				return this.onMouseOverCallback;
			}
		}

		/// <summary>
		/// Lays out this drop target at the given location.
		/// </summary>
		/// <param name="targetLocation">the location of the top left corner of the target</param>
		public void Layout(System.Drawing.Point targetLocation)
		{
			// Bounds is the image size plus Margin on each side. A 16x16 image at (10,0) gives
			// (10,0,26,26).
			this.Bounds = new System.Drawing.Rectangle(targetLocation, System.Drawing.Size.Add(this.Image.Size, new System.Drawing.Size(2 * Margin, 2 * Margin)));
		}

		/// <summary>
		/// Renders this target into its bounds.
		/// </summary>
		public void Render(System.Drawing.Graphics graphics, System.Drawing.Point mousePos, bool renderEnabled)
		{
			if (this.Bounds.Contains(mousePos))
			{
				var r = this.Bounds;
				// Shrinks each side by 4, so the hover box sits 1 pixel outside the image. With
				// 26x26 bounds the box spans 4 to 22 and the image spans 5 to 21.
				r.Inflate(-Margin + 1, -Margin + 1);
				using (var b = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(243, 243, 243)))
				{
					using (var p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(204, 204, 204)))
					{
						// Fill
						graphics.FillRectangle(b, r);

						// Draw
						graphics.DrawRectangle(p, r);
					}
				}
			}

			// Draw image
			var imagePos = this.Bounds.Location;
			imagePos.Offset(Margin, Margin);
			// A disabled target, or any target in a disabled area, is still drawn, but greyed.
			if (renderEnabled && this.Enabled)
			{
				graphics.DrawImage(this.Image, imagePos);
			}
			else
			{
				ControlPaint.DrawImageDisabled(graphics, this.Image, imagePos.X, imagePos.Y, System.Drawing.Color.White);
			}
		}

		/// <summary>
		/// Performs the drop
		/// </summary>
		/// <param name="dragEventArgs">the drag event arguments</param>
		public void PerformDrop(DragEventArgs dragEventArgs)
		{
			this.onDropCallback(dragEventArgs);
		}
	}
}
