using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// Brush that blends from one colour at the start point to another at the end point; the
	/// settings live in the backend brush, so reads and writes go straight through to it.
	/// </summary>
	internal sealed class SfLinearGradientBrush : SfBrush
	{
		public SfLinearGradientBrush(PointF point1, PointF point2, Color color1, Color color2)
			: base(GraphicsFactory.Current.CreateLinearGradientBrush(point1, point2, color1, color2))
		{
		}

		/// <summary>
		/// A brush blending across the rectangle in the direction of the mode: left to right
		/// (horizontal), top to bottom (vertical), top left to bottom right (forward diagonal) or
		/// top right to bottom left (backward diagonal).
		/// </summary>
		public SfLinearGradientBrush(RectangleF rectangle, Color color1, Color color2, Enums.SfLinearGradientMode mode)
			: this(StartPoint(rectangle, mode), EndPoint(rectangle, mode), color1, color2)
		{
		}

		/// <summary>
		/// The start and end colours of the gradient.
		/// </summary>
		public Color[] LinearColors
		{
			get { return Impl.LinearColors; }

			set { Impl.LinearColors = value; }
		}

		/// <summary>
		/// A blend of several colours at positions along the gradient, in place of the two
		/// linear colours.
		/// </summary>
		public SfColorBlend InterpolationColors
		{
			get { return Impl.InterpolationColors; }

			set { Impl.InterpolationColors = value; }
		}

		/// <summary>
		/// When set, the colours are blended in linear light rather than in their gamma-encoded
		/// values.
		/// </summary>
		public bool GammaCorrection
		{
			get { return Impl.GammaCorrection; }

			set { Impl.GammaCorrection = value; }
		}

		private static PointF StartPoint(RectangleF rectangle, Enums.SfLinearGradientMode mode)
		{
			return mode == Enums.SfLinearGradientMode.BackwardDiagonal
				? new PointF(rectangle.Right, rectangle.Top)
				: new PointF(rectangle.Left, rectangle.Top);
		}

		private static PointF EndPoint(RectangleF rectangle, Enums.SfLinearGradientMode mode)
		{
			switch (mode)
			{
				case Enums.SfLinearGradientMode.Vertical:
					return new PointF(rectangle.Left, rectangle.Bottom);
				case Enums.SfLinearGradientMode.ForwardDiagonal:
					return new PointF(rectangle.Right, rectangle.Bottom);
				case Enums.SfLinearGradientMode.BackwardDiagonal:
					return new PointF(rectangle.Left, rectangle.Bottom);
				default:
					return new PointF(rectangle.Right, rectangle.Top);
			}
		}

		/// <summary>
		/// Narrows the base implementation to the gradient interface; the cast holds because the
		/// constructor always passes the point overload's gradient brush from the factory.
		/// </summary>
		private new ILinearGradientBrushImpl Impl
		{
			get { return (ILinearGradientBrushImpl)base.Impl; }
		}
	}
}
