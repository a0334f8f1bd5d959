/*
 * Drawing surface that forwards each operation to a backend graphics object obtained from
 * GraphicsFactory. Every call that takes an image first passes it to ValidateSameBackend. Every
 * call that takes a string format first passes that format by ref through SwitchBackendIfNeeded,
 * then validates it, and the result of the switch is disposed when the call ends. Convenience
 * overloads unpack rectangles and points or supply a null format, then funnel into a few core
 * overloads. Disposal releases the backend object once, after optionally stamping a backend
 * indicator, and then runs the base cleanup.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	/// <seealso href="http://msdn.microsoft.com/en-us/library/system.drawing.graphics.aspx">System.Drawing.Graphics</seealso>
	internal sealed class SfGraphics : SfDisposableObject<SfGraphics>, IImplOwner<IGraphicsImpl>, IGraphicsBackendAware
	{
		/// <summary>
		/// Height used when only a width is given for measuring, so that text can wrap onto as many
		/// lines as it needs within that width.
		/// </summary>
		private const float MeasureStringMaxHeight = 999999f;

		/// <summary>
		/// Backend graphics object; every member forwards to it, and Dispose releases it.
		/// </summary>
		private readonly IGraphicsImpl impl;

		/// <summary>
		/// Takes over an existing backend object: disposing this wrapper disposes that object too.
		/// Ordinary creation goes through FromImage.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal SfGraphics(IGraphicsImpl impl)
		{
			this.impl = impl;
		}

		#region Public Properties

		/// <summary>
		/// None of the properties below keep state in this wrapper; each get and set is a direct
		/// call on the backend object.
		/// </summary>
		public SfRegion Clip
		{
			get => impl.Clip;
			set => impl.Clip = value;
		}
		public RectangleF ClipBounds => impl.ClipBounds;
		public SfCompositingMode CompositingMode
		{
			get => impl.CompositingMode;
			set => impl.CompositingMode = value;
		}
		public SfCompositingQuality CompositingQuality
		{
			get => impl.CompositingQuality;
			set => impl.CompositingQuality = value;
		}
		public float DpiX => impl.DpiX;
		public float DpiY => impl.DpiY;
		public SfInterpolationMode InterpolationMode
		{
			get => impl.InterpolationMode;
			set => impl.InterpolationMode = value;
		}
		public SfSmoothingMode SmoothingMode
		{
			get => impl.SmoothingMode;
			set => impl.SmoothingMode = value;
		}
		public SfTextRenderingHint TextRenderingHint
		{
			get => impl.TextRenderingHint;
			set => impl.TextRenderingHint = value;
		}
		public SfMatrix Transform
		{
			get => impl.Transform;
			set => impl.Transform = value;
		}

		#endregion

		#region Public Methods: Static

		/// <seealso href="http://msdn.microsoft.com/en-us/library/3b96xb37.aspx">System.Drawing.Graphics.FromImage(System.Drawing.Image): Graphics</seealso>
		public static SfGraphics FromImage(SfImage image)
		{
			// A new backend graphics is created for the image by the factory current at call time.
			// The caller owns the result and must dispose it, which also releases that backend
			// object.
			return new SfGraphics(GraphicsFactory.Current.CreateGraphics(image));
		}

		#endregion

		#region Public Methods: Instance
		/// <summary>
		/// Reachable only through IImplOwner, so the backend object does not appear among the
		/// class's own members.
		/// </summary>
		IGraphicsImpl IImplOwner<IGraphicsImpl>.Impl => impl;

		/// <summary>
		/// Lets callers ask which backend this surface belongs to.
		/// </summary>
		GraphicsBackend IGraphicsBackendAware.ImplBackend => impl.ImplBackend;

		/// <seealso href="http://msdn.microsoft.com/en-us/library/6sw23e8h.aspx">System.Drawing.Graphics.Clear(System.Drawing.Color)</seealso>
		public void Clear(Color color)
		{
			impl.Clear(color);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/4674362h.aspx">System.Drawing.Graphics.DrawArc(System.Drawing.Pen, System.Single, System.Single, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void DrawArc(SfPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			impl.DrawArc(pen, x, y, width, height, startAngle, sweepAngle);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/k71s9y0k.aspx">System.Drawing.Graphics.DrawEllipse(System.Drawing.Pen, System.Drawing.RectangleF)</seealso>
		public void DrawEllipse(SfPen pen, RectangleF rect)
		{
			// Unpacks the rectangle so that both ellipse overloads end in the single float backend
			// call.
			DrawEllipse(pen, rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/6e8x3xah.aspx">System.Drawing.Graphics.DrawEllipse(System.Drawing.Pen, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void DrawEllipse(SfPen pen, float x, float y, float width, float height)
		{
			impl.DrawEllipse(pen, x, y, width, height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ta5x25dk.aspx">System.Drawing.Graphics.DrawImage(System.Drawing.Image, System.Drawing.Rectangle, System.Int32, System.Int32, System.Int32, System.Int32, System.Drawing.GraphicsUnit, System.Drawing.Imaging.ImageAttributes)</seealso>
		public void DrawImage(SfImage image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight, SfImageAttributes imageAttr)
		{
			// Each image overload hands the image to ValidateSameBackend before the backend sees
			// it, so the check always runs before any drawing starts.
			this.ValidateSameBackend(image);
			impl.DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, imageAttr);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/2wta4baz.aspx">System.Drawing.Graphics.DrawImage(System.Drawing.Image, System.Single, System.Single)</seealso>
		public void DrawImage(SfImage image, float x, float y)
		{
			this.ValidateSameBackend(image);
			impl.DrawImage(image, x, y);
		}

		/// <summary>
		/// Integer source and destination rectangles are passed on as given; any scaling between
		/// the two sizes happens in the backend.
		/// </summary>
		public void DrawImage(SfImage image, Rectangle destRect, Rectangle srcRect)
		{
			this.ValidateSameBackend(image);
			impl.DrawImage(image, destRect, srcRect);
		}

		public void DrawImage(SfImage image, RectangleF destRect, RectangleF srcRect)
		{
			this.ValidateSameBackend(image);
			impl.DrawImage(image, destRect, srcRect);
		}

		public void DrawImage(SfImage image, RectangleF destRect, RectangleF srcRect, SfImageAttributes imageAttr)
		{
			this.ValidateSameBackend(image);
			impl.DrawImage(image, destRect, srcRect, imageAttr);
		}

		/// <summary>
		/// Interpolation defaults to HighQualityBicubic. Null attributes and a null compositing
		/// quality are passed to the backend unchanged, and what they mean is left to the backend.
		/// </summary>
		public void DrawHighQualityResizedImage(
			SfImage image,
			RectangleF destRect,
			RectangleF srcRect,
			SfImageAttributes imageAttr = null,
			SfInterpolationMode interpolationMode = SfInterpolationMode.HighQualityBicubic,
			SfCompositingQuality? compositingQuality = null)
		{
			this.ValidateSameBackend(image);
			impl.DrawHighQualityResizedImage(image, destRect, srcRect, imageAttr, interpolationMode, compositingQuality);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/3s588tc4.aspx">System.Drawing.Graphics.DrawImage(System.Drawing.Image, System.Drawing.Rectangle)</seealso>
		public void DrawImage(SfImage image, RectangleF rect)
		{
			// The check here runs again in the float overload called next, so it runs twice while
			// the image is drawn once.
			this.ValidateSameBackend(image);

			DrawImage(image, rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ze9bssss.aspx">System.Drawing.Graphics.DrawImage(System.Drawing.Image, System.Drawing.Rectangle)</seealso>
		public void DrawImage(SfImage image, Rectangle rect)
		{
			this.ValidateSameBackend(image);

			// Rectangle has int members, so this call resolves to the int overload rather than the
			// float one. For example, a rectangle (5, 5, 20, 10) draws through DrawImage(image, 5,
			// 5, 20, 10).
			DrawImage(image, rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/95eeb73d.aspx">System.Drawing.Graphics.DrawImage(System.Drawing.Image, System.Int32, System.Int32, System.Int32, System.Int32)</seealso>
		public void DrawImage(SfImage image, int x, int y, int width, int height)
		{
			this.ValidateSameBackend(image);

			impl.DrawImage(image, x, y, width, height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/dxzwywt6.aspx">System.Drawing.Graphics.DrawImage(System.Drawing.Image, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void DrawImage(SfImage image, float x, float y, float width, float height)
		{
			this.ValidateSameBackend(image);

			impl.DrawImage(image, x, y, width, height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/hadw70td.aspx">System.Drawing.Graphics.DrawImage(System.Drawing.Image, System.Drawing.Rectangle, System.Int32, System.Int32, System.Int32, System.Int32, System.Drawing.GraphicsUnit)</seealso>
		public void DrawImage(SfImage image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight)
		{
			// Null attributes select the plain draw; the seven-argument overload still runs the
			// backend check.
			DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, null);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/d9i0tky9.aspx">System.Drawing.Graphics.DrawImage(System.Drawing.Image, System.Drawing.PointF)</seealso>
		public void DrawImage(SfImage image, Point point)
		{
			this.ValidateSameBackend(image);

			impl.DrawImage(image, point);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/e6fctb6b.aspx">System.Drawing.Graphics.DrawLine(System.Drawing.Pen, System.Int32, System.Int32, System.Int32, System.Int32)</seealso>
		public void DrawLine(SfPen pen, int x1, int y1, int x2, int y2)
		{
			impl.DrawLine(pen, x1, y1, x2, y2);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/c1f3xa22.aspx">System.Drawing.Graphics.DrawLine(System.Drawing.Pen, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void DrawLine(SfPen pen, float x1, float y1, float x2, float y2)
		{
			impl.DrawLine(pen, x1, y1, x2, y2);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/fj1sxdwx.aspx">System.Drawing.Graphics.DrawLine(System.Drawing.Pen, System.Drawing.PointF, System.Drawing.PointF)</seealso>
		public void DrawLine(SfPen pen, PointF pt1, PointF pt2)
		{
			// Unpacks the points into the float overload; for example, (1, 2) to (3, 4) becomes
			// DrawLine(pen, 1, 2, 3, 4).
			DrawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/0shc7tz9.aspx">System.Drawing.Graphics.DrawLines(System.Drawing.Pen, System.Drawing.PointF[])</seealso>
		public void DrawLines(SfPen pen, PointF[] points)
		{
			impl.DrawLines(pen, points);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/6ax1zyf9.aspx">System.Drawing.Graphics.DrawLines(System.Drawing.Pen, System.Drawing.Point[])</seealso>
		public void DrawLines(SfPen pen, Point[] points)
		{
			impl.DrawLines(pen, points);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/x6x0skf3.aspx">System.Drawing.Graphics.DrawPath(System.Drawing.Pen, System.Drawing.Drawing2D.GraphicsPath)</seealso>
		public void DrawPath(SfPen pen, SfGraphicsPath path)
		{
			impl.DrawPath(pen, path);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/9a55d2s6.aspx">System.Drawing.Graphics.DrawPie(System.Drawing.Pen, System.Single, System.Single, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void DrawPie(SfPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			impl.DrawPie(pen, x, y, width, height, startAngle, sweepAngle);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/yvb59zhz.aspx">System.Drawing.Graphics.DrawPolygon(System.Drawing.Pen, System.Drawing.PointF[])</seealso>
		public void DrawPolygon(SfPen pen, PointF[] points)
		{
			impl.DrawPolygon(pen, points);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ha11w970.aspx">System.Drawing.Graphics.DrawRectangle(System.Drawing.Pen, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void DrawRectangle(SfPen pen, float x, float y, float width, float height)
		{
			impl.DrawRectangle(pen, x, y, width, height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/1kz6z6xc.aspx">System.Drawing.Graphics.DrawRectangle(System.Drawing.Pen, System.Drawing.Rectangle)</seealso>
		public void DrawRectangle(SfPen pen, Rectangle rect)
		{
			impl.DrawRectangle(pen, rect);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/8ef43sa3.aspx">System.Drawing.Graphics.DrawString(System.String, System.Drawing.Font, System.Drawing.Brush, System.Drawing.RectangleF, System.Drawing.StringFormat)</seealso>
		public void DrawString(string s, SfFont font, SfBrush brush, RectangleF layoutRectangle, SfStringFormat stringFormat)
		{
			// Core text overload that every other DrawString reaches. The format goes through
			// SwitchBackendIfNeeded by ref, and the using disposes its result after drawing. That
			// method returns null, which using accepts as nothing to dispose, so the format stays
			// as it was passed.
			using (SwitchBackendIfNeeded(ref stringFormat))
			{
				// The format is validated after the switch, so the check applies to the format
				// that actually goes to the backend.
				this.ValidateSameBackend(stringFormat);
				impl.DrawString(s, font, brush, layoutRectangle, stringFormat);
			}
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/l32lce6d.aspx">System.Drawing.Graphics.DrawString(System.String, System.Drawing.Font, System.Drawing.Brush, System.Drawing.RectangleF)</seealso>
		public void DrawString(string s, SfFont font, SfBrush brush, RectangleF layoutRectangle)
		{
			// A null format flows into the core overload and passes through the same switch and
			// check as an explicit one.
			DrawString(s, font, brush, layoutRectangle, null);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/xzuz4x69.aspx">System.Drawing.Graphics.DrawString(System.String, System.Drawing.Font, System.Drawing.Brush, System.Drawing.PointF, System.Drawing.StringFormat)</seealso>
		public void DrawString(string s, SfFont font, SfBrush brush, float x, float y)
		{
			// A zero-size layout rectangle at (x, y) is how a point origin is passed to the core
			// overload; the backend decides what an empty rectangle means.
			DrawString(s, font, brush, new RectangleF(x, y, 0.0f, 0.0f), null);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/xzuz4x69.aspx">System.Drawing.Graphics.DrawString(System.String, System.Drawing.Font, System.Drawing.Brush, System.Drawing.PointF, System.Drawing.StringFormat)</seealso>
		public void DrawString(string s, SfFont font, SfBrush brush, PointF point)
		{
			DrawString(s, font, brush, new RectangleF(point.X, point.Y, 0.0f, 0.0f), null);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/4dw7f5a8.aspx">System.Drawing.Graphics.DrawString(System.String, System.Drawing.Font, System.Drawing.Brush, System.Single, System.Single, System.Drawing.StringFormat)</seealso>
		public void DrawString(string s, SfFont font, SfBrush brush, float x, float y, SfStringFormat format)
		{
			// Uses the same zero-size rectangle as the other point overloads, but keeps the
			// caller's format.
			DrawString(s, font, brush, new RectangleF(x, y, 0.0f, 0.0f), format);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/haaz8tab.aspx">System.Drawing.Graphics.FillEllipse(System.Drawing.Brush, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void FillEllipse(SfBrush brush, float x, float y, float width, float height)
		{
			impl.FillEllipse(brush, x, y, width, height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/d65y7265.aspx">System.Drawing.Graphics.FillEllipse(System.Drawing.Brush, System.Drawing.RectangleF)</seealso>
		public void FillEllipse(SfBrush brush, RectangleF rect)
		{
			// Unpacks the rectangle into the float overload, which makes the single backend call.
			FillEllipse(brush, rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/961w00wf.aspx">System.Drawing.Graphics.FillPath(System.Drawing.Brush, System.Drawing.Drawing2D.GraphicsPath)</seealso>
		public void FillPath(SfBrush brush, SfGraphicsPath path)
		{
			impl.FillPath(brush, path);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/b4y039w9.aspx">System.Drawing.Graphics.FillPie(System.Drawing.Brush, System.Single, System.Single, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void FillPie(SfBrush brush, float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			impl.FillPie(brush, x, y, width, height, startAngle, sweepAngle);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/e766a3h8.aspx">System.Drawing.Graphics.FillPolygon(System.Drawing.Brush, System.Drawing.PointF[])</seealso>
		public void FillPolygon(SfBrush brush, PointF[] points)
		{
			impl.FillPolygon(brush, points);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/cf9hf47z.aspx">System.Drawing.Graphics.FillRectangle(System.Drawing.Brush, System.Drawing.RectangleF)</seealso>
		public void FillRectangle(SfBrush brush, RectangleF rect)
		{
			// Unpacks the rectangle into the float overload, which makes the single backend call.
			FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/f3pzd3x8.aspx">System.Drawing.Graphics.FillRectangle(System.Drawing.Brush, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void FillRectangle(SfBrush brush, float x, float y, float width, float height)
		{
			impl.FillRectangle(brush, x, y, width, height);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/44xae78z.aspx">System.Drawing.Graphics.Flush()</seealso>
		public void Flush()
		{
			impl.Flush();
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/icxx6h89.aspx">System.Drawing.Graphics.GetHdc(): IntPtr</seealso>
		public nint GetHdc()
		{
			// Returns a native device-context handle from the backend; hand it back through
			// ReleaseHdc on this same object.
			return impl.GetHdc();
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/z82f7e52.aspx">System.Drawing.Graphics.MeasureString(System.String, System.Drawing.Font, System.Int32, System.Drawing.StringFormat): SizeF</seealso>
		public SizeF MeasureString(string text, SfFont font, int width, SfStringFormat stringFormat)
		{
			using (SwitchBackendIfNeeded(ref stringFormat))
			{
				this.ValidateSameBackend(stringFormat);
				// The int width becomes a layout area of that width by MeasureStringMaxHeight. For
				// example, 150 becomes 150 x 999999, so the returned height reflects wrapping at
				// 150.
				return impl.MeasureString(text, font, new SizeF(width, MeasureStringMaxHeight), stringFormat);
			}
		}

		/// <summary>
		/// Layout-area variant; the width and height bound the text exactly as given.
		/// </summary>
		public SizeF MeasureString(string text, SfFont font, SizeF layoutArea, SfStringFormat stringFormat)
		{
			using (SwitchBackendIfNeeded(ref stringFormat))
			{
				this.ValidateSameBackend(stringFormat);
				return impl.MeasureString(text, font, layoutArea, stringFormat);
			}
		}

		/// <summary>
		/// Origin variant: measures from a point instead of within an area.
		/// </summary>
		public SizeF MeasureString(string text, SfFont font, PointF origin, SfStringFormat stringFormat)
		{
			using (SwitchBackendIfNeeded(ref stringFormat))
			{
				this.ValidateSameBackend(stringFormat);
				return impl.MeasureString(text, font, origin, stringFormat);
			}
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/navke5k7(v=vs.110)">System.Drawing.Graphics.MeasureString(String, Font) Method</seealso>
		public SizeF MeasureString(string text, SfFont font)
		{
			// Measures with a 0 x 0 layout area through the null-format overload; the backend
			// decides what an empty area means.
			return MeasureString(text, font, new SizeF(0, 0));
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/yck6cfh4(v=vs.110)">System.Drawing.Graphics.MeasureString(String, Font, Int32) Method</seealso>
		public SizeF MeasureString(string text, SfFont font, int width)
		{
			// Uses the same tall area as the int overload that takes a format, but passes a null
			// format.
			return MeasureString(text, font, new SizeF(width, MeasureStringMaxHeight));
		}

		// see: http://msdn.microsoft.com/en-us/library/83eb9eh2(v=vs.100).aspx
		public SizeF MeasureString(string text, SfFont font, SizeF layoutArea, SfStringFormat stringFormat, out int fittedCharacters, out int fittedLines)
		{
			// Also returns, through the out parameters, how many characters and lines fitted in
			// the area; the backend call sets both.
			using (SwitchBackendIfNeeded(ref stringFormat))
			{
				this.ValidateSameBackend(stringFormat);
				return impl.MeasureString(text, font, layoutArea, stringFormat, out fittedCharacters, out fittedLines);
			}
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/c5y2wa76(v=vs.110)">System.Drawing.Graphics.MeasureString(String, Font, SizeF) Method</seealso>
		public SizeF MeasureString(string text, SfFont font, SizeF layoutArea)
		{
			// A null format funnels into the four-argument layout-area overload, which runs the
			// switch and the check.
			return MeasureString(text, font, layoutArea, null);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/0upedx5x.aspx">System.Drawing.Graphics.MultiplyTransform(System.Drawing.Drawing2D.Matrix)</seealso>
		public void MultiplyTransform(SfMatrix matrix)
		{
			impl.MultiplyTransform(matrix);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/zz21bxc8.aspx">System.Drawing.Graphics.ReleaseHdc(System.IntPtr)</seealso>
		public void ReleaseHdc(nint handle)
		{
			impl.ReleaseHdc(handle);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/8a8y2613.aspx">System.Drawing.Graphics.ResetTransform()</seealso>
		public void ResetTransform()
		{
			impl.ResetTransform();
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/eaez1a46.aspx">System.Drawing.Graphics.Restore(System.Drawing.Drawing2D.GraphicsState)</seealso>
		public void Restore(SfGraphicsState gstate)
		{
			// Takes a state returned by Save on this surface and hands it back to the backend.
			impl.Restore(gstate);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/794y386b.aspx">System.Drawing.Graphics.RotateTransform(System.Single)</seealso>
		public void RotateTransform(float angle)
		{
			impl.RotateTransform(angle);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/8bh74z97.aspx">System.Drawing.Graphics.Save(): GraphicsState</seealso>
		public SfGraphicsState Save()
		{
			// The returned state is an opaque wrapper whose only use here is to be passed back to
			// Restore.
			return impl.Save();
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/4704b02k.aspx">System.Drawing.Graphics.ScaleTransform(System.Single, System.Single)</seealso>
		public void ScaleTransform(float sx, float sy)
		{
			impl.ScaleTransform(sx, sy);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/y71e3cf2.aspx">System.Drawing.Graphics.SetClip(System.Drawing.RectangleF)</seealso>
		public void SetClip(RectangleF clip)
		{
			impl.SetClip(clip);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/66dy63wh.aspx">System.Drawing.Graphics.TranslateTransform(System.Single, System.Single)</seealso>
		public void TranslateTransform(float dx, float dy)
		{
			impl.TranslateTransform(dx, dy);
		}

		#endregion

		/// <summary>
		/// Disposes the backend at most once. A repeat call returns before doing anything;
		/// otherwise the base runs afterward and marks the instance disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Repeat Dispose calls stop here, so the indicator is not drawn again and the
				// backend is not disposed a second time.
				if (IsDisposed)
				{
					return;
				}

				// When the toggle is on, a 10 x 10 square at (3, 3) is filled just before release.
				// It is red when the SystemDrawing backend is running and green otherwise, which
				// marks which backend produced the output.
				if (FeatureToggles.DrawGraphicsBackendIndicator)
				{
					var reminderBrush = GraphicsFactory.IsRunning(GraphicsBackend.SystemDrawing) ? SfBrushes.Red : SfBrushes.Green;
					this.FillRectangle(reminderBrush, 3, 3, 10, 10);
				}

				// The backend is released before the base cleanup, so anything registered through
				// AddDisposable is disposed after it.
				impl.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Receives the format by ref and returns an IDisposable for the caller's using. It returns
		/// null and leaves the format unchanged.
		/// </summary>
		private static IDisposable SwitchBackendIfNeeded(ref SfStringFormat stringFormat)
		{
			return null;
		}
	}
}
