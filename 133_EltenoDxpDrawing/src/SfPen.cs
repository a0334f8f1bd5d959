using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// A pen of the backend active when it was made; its settings live in the backend pen, so
	/// reads and writes go straight through to it.
	/// </summary>
	/// <seealso href="http://msdn.microsoft.com/en-us/library/system.drawing.pen.aspx">System.Drawing.Pen</seealso>
	internal sealed class SfPen : SfDisposableObject<SfPen>, IImplOwner<IPenImpl>
	{
		/// <summary>
		/// A pen one unit wide.
		/// </summary>
		public SfPen(Color color) : this(color, 1f)
		{
		}

		public SfPen(Color color, float width)
		{
			Impl = GraphicsFactory.Current.CreatePen(color, width);
		}

		public Color Color
		{
			get => Impl.Color;
			set => Impl.Color = value;
		}

		public float[] CompoundArray
		{
			get => Impl.CompoundArray;
			set => Impl.CompoundArray = value;
		}

		public SfDashStyle DashStyle
		{
			get => Impl.DashStyle;
			set => Impl.DashStyle = value;
		}

		public SfLineCap EndCap
		{
			get => Impl.EndCap;
			set => Impl.EndCap = value;
		}

		public SfLineJoin LineJoin
		{
			get => Impl.LineJoin;
			set => Impl.LineJoin = value;
		}

		public float MiterLimit
		{
			get => Impl.MiterLimit;
			set => Impl.MiterLimit = value;
		}

		public SfLineCap StartCap
		{
			get => Impl.StartCap;
			set => Impl.StartCap = value;
		}

		public float Width
		{
			get => Impl.Width;
			set => Impl.Width = value;
		}

		IPenImpl IImplOwner<IPenImpl>.Impl => Impl;

		private IPenImpl Impl { get; }

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				Impl.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
