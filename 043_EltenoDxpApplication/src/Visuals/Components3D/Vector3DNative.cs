using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// A vertex normal as the native 3D renderer reads it: three consecutive floats.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[StructLayout(LayoutKind.Sequential)]
	internal struct Vector3DNative
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3DNative(Vector3D vector)
		{
			this.X = vector.X;
			this.Y = vector.Y;
			this.Z = vector.Z;
		}
	}
}
