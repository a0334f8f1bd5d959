using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// A vertex position as the native 3D renderer reads it: three consecutive floats.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[StructLayout(LayoutKind.Sequential)]
	internal struct Point3DNative
	{
		public float X;
		public float Y;
		public float Z;

		public Point3DNative(Point3D point)
		{
			this.X = point.X;
			this.Y = point.Y;
			this.Z = point.Z;
		}
	}
}
