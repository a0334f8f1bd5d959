using System.Drawing;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// A point as the native renderer reads it: two single-precision device coordinates.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct PointNative
	{
		public float X;
		public float Y;

		public PointNative(PointF point)
		{
			this.X = point.X;
			this.Y = point.Y;
		}
	}
}
