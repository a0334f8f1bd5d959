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
		/// When set, the colours are blended in linear light rather than in their gamma-encoded
		/// values.
		/// </summary>
		public bool GammaCorrection
		{
			get { return Impl.GammaCorrection; }

			set { Impl.GammaCorrection = value; }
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
