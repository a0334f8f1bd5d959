using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// A position in 3D space, in single precision. The difference of two points is a
	/// <see cref="Vector3D"/>; a point moved by a vector is a point.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct Point3D
	{
		/// <summary>
		/// The point (0, 0, 0).
		/// </summary>
		public static readonly Point3D Origin = new Point3D(0, 0, 0);

		/// <summary>The x coordinate.</summary>
		public float X;

		/// <summary>The y coordinate.</summary>
		public float Y;

		/// <summary>The z coordinate.</summary>
		public float Z;

		public Point3D(float x, float y, float z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		/// <summary>
		/// The vector that leads from <paramref name="b"/> to <paramref name="a"/>.
		/// </summary>
		public static Vector3D operator -(Point3D a, Point3D b)
		{
			return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		/// <summary>
		/// The point moved by the vector.
		/// </summary>
		public static Point3D operator +(Point3D p, Vector3D v)
		{
			return new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
		}

		/// <summary>
		/// The point moved against the vector.
		/// </summary>
		public static Point3D operator -(Point3D p, Vector3D v)
		{
			return new Point3D(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
		}
	}
}
