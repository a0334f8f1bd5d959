using System;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using SharpDX.WIC;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Draws the lines and markers of a render context with Direct2D into an off-screen bitmap the
	/// size of the context's bounds, and draws that bitmap onto the target graphics on
	/// <see cref="Commit"/>. Coordinates given to <see cref="RenderTarget"/> are relative to
	/// <see cref="Bounds"/>. Direct2D exists on Windows only; RenderContext uses this renderer only
	/// where <c>SupportsDirect2D</c> holds.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RendererDirect2D : IDisposable
	{
		private readonly SharpDX.Direct2D1.Factory factory;
		private readonly ImagingFactory imagingFactory;
		private readonly SharpDX.WIC.Bitmap bitmap;
		private readonly WicRenderTarget renderTarget;
		private readonly int width;
		private readonly int height;
		private bool drawing;
		private bool clipPushed;

		/// <summary>
		/// Creates the bitmap and render target for the bounds of <paramref name="context"/>.
		/// </summary>
		public RendererDirect2D(RenderContext context)
		{
			this.Bounds = context.Bounds;
			this.width = Math.Max(1, (int)Math.Ceiling(this.Bounds.Width));
			this.height = Math.Max(1, (int)Math.Ceiling(this.Bounds.Height));

			this.factory = new SharpDX.Direct2D1.Factory();
			this.imagingFactory = new ImagingFactory();
			this.bitmap = new SharpDX.WIC.Bitmap(this.imagingFactory, this.width, this.height, SharpDX.WIC.PixelFormat.Format32bppPBGRA, BitmapCreateCacheOption.CacheOnLoad);
			this.renderTarget = new WicRenderTarget(this.factory, this.bitmap, new RenderTargetProperties(
				RenderTargetType.Default,
				new SharpDX.Direct2D1.PixelFormat(Format.Unknown, SharpDX.Direct2D1.AlphaMode.Premultiplied),
				0, 0, RenderTargetUsage.None, FeatureLevel.Level_DEFAULT));

			// Only the true ends of a polyline get round caps; the joints between its segments are flat.
			this.StrokeStyleSingle = this.CreateStrokeStyle(CapStyle.Round, CapStyle.Round);
			this.StrokeStyleStart = this.CreateStrokeStyle(CapStyle.Round, CapStyle.Flat);
			this.StrokeStyleMid = this.CreateStrokeStyle(CapStyle.Flat, CapStyle.Flat);
			this.StrokeStyleEnd = this.CreateStrokeStyle(CapStyle.Flat, CapStyle.Round);
		}

		/// <summary>
		/// Gets the area of the render context that the bitmap covers.
		/// </summary>
		public RectangleF Bounds { get; }

		/// <summary>
		/// Gets the Direct2D factory that geometries are created with.
		/// </summary>
		public SharpDX.Direct2D1.Factory Direct2DFactory => this.factory;

		/// <summary>
		/// Gets the render target to draw on; it is drawing between <see cref="Clear"/> and
		/// <see cref="Commit"/>.
		/// </summary>
		public RenderTarget RenderTarget => this.renderTarget;

		/// <summary>
		/// Gets the stroke style of a polyline made of a single segment.
		/// </summary>
		public StrokeStyle StrokeStyleSingle { get; }

		/// <summary>
		/// Gets the stroke style of the first segment of a polyline.
		/// </summary>
		public StrokeStyle StrokeStyleStart { get; }

		/// <summary>
		/// Gets the stroke style of the inner segments of a polyline.
		/// </summary>
		public StrokeStyle StrokeStyleMid { get; }

		/// <summary>
		/// Gets the stroke style of the last segment of a polyline.
		/// </summary>
		public StrokeStyle StrokeStyleEnd { get; }

		/// <summary>
		/// Converts a color to the Direct2D form, with its alpha.
		/// </summary>
		public static RawColor4 Color4FromArgb(ColorInfo color)
		{
			return new RawColor4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
		}

		/// <summary>
		/// Starts drawing and clears the bitmap to transparent.
		/// </summary>
		public void Clear()
		{
			this.BeginDrawIfNeeded();
			this.renderTarget.Clear(new RawColor4(0, 0, 0, 0));
		}

		/// <summary>
		/// Limits the following drawing to <paramref name="clip"/>, given in the coordinates of the
		/// render context.
		/// </summary>
		public void SetClip(RectangleF clip)
		{
			this.BeginDrawIfNeeded();
			this.PopClip();
			this.renderTarget.PushAxisAlignedClip(
				new RawRectangleF(clip.Left - this.Bounds.Left, clip.Top - this.Bounds.Top, clip.Right - this.Bounds.Left, clip.Bottom - this.Bounds.Top),
				SharpDX.Direct2D1.AntialiasMode.Aliased);
			this.clipPushed = true;
		}

		/// <summary>
		/// Ends drawing and draws the bitmap onto <paramref name="target"/> at the top left corner
		/// of <see cref="Bounds"/>.
		/// </summary>
		public void Commit(SfGraphics target)
		{
			if (!this.drawing)
			{
				return;
			}

			this.PopClip();
			this.renderTarget.EndDraw();
			this.drawing = false;

			using (var pixels = this.bitmap.Lock(BitmapLockFlags.Read))
			using (var image = new SfBitmap(this.width, this.height, pixels.Stride, SfPixelFormat.Format32bppPArgb, pixels.Data.DataPointer))
			{
				target.DrawImage(image, this.Bounds.X, this.Bounds.Y);
			}
		}

		public void Dispose()
		{
			if (this.drawing)
			{
				this.PopClip();
				this.renderTarget.EndDraw();
				this.drawing = false;
			}

			this.StrokeStyleSingle.Dispose();
			this.StrokeStyleStart.Dispose();
			this.StrokeStyleMid.Dispose();
			this.StrokeStyleEnd.Dispose();
			this.renderTarget.Dispose();
			this.bitmap.Dispose();
			this.imagingFactory.Dispose();
			this.factory.Dispose();
		}

		private StrokeStyle CreateStrokeStyle(CapStyle startCap, CapStyle endCap)
		{
			return new StrokeStyle(this.factory, new StrokeStyleProperties
			{
				StartCap = startCap,
				EndCap = endCap,
				DashCap = CapStyle.Flat,
				LineJoin = LineJoin.Round,
				MiterLimit = 10f,
				DashStyle = SharpDX.Direct2D1.DashStyle.Solid,
			});
		}

		private void BeginDrawIfNeeded()
		{
			if (!this.drawing)
			{
				this.renderTarget.BeginDraw();
				this.drawing = true;
			}
		}

		private void PopClip()
		{
			if (this.clipPushed)
			{
				this.renderTarget.PopAxisAlignedClip();
				this.clipPushed = false;
			}
		}
	}
}
