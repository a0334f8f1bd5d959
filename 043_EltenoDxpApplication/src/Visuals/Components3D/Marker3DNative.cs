using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// One marker of a marker batch as the native 3D renderer reads it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[StructLayout(LayoutKind.Sequential)]
	internal struct Marker3DNative
	{
		public float X;
		public float Y;
		public float Z;
		public float Size;
		/// <summary>Index into the shapes uploaded with BeginShapes/AddShape.</summary>
		public int ShapeIndex;
		public int Argb;

		/// <summary>
		/// Fills this entry in place, so a buffer array can be reused between flushes.
		/// </summary>
		public void Set(float x, float y, float z, float size, int shapeIndex, int argb)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.Size = size;
			this.ShapeIndex = shapeIndex;
			this.Argb = argb;
		}
	}
}
