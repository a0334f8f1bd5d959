using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// One line of a line batch as the native 3D renderer reads it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[StructLayout(LayoutKind.Sequential)]
	internal struct Line3DNative
	{
		public float X1;
		public float Y1;
		public float Z1;
		public float X2;
		public float Y2;
		public float Z2;
		public int Argb;

		/// <summary>
		/// Fills this entry in place, so a buffer array can be reused between flushes.
		/// </summary>
		public void Set(float x1, float y1, float z1, float x2, float y2, float z2, int argb)
		{
			this.X1 = x1;
			this.Y1 = y1;
			this.Z1 = z1;
			this.X2 = x2;
			this.Y2 = y2;
			this.Z2 = z2;
			this.Argb = argb;
		}
	}
}
