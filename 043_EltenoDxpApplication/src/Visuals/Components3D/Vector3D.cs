using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// A direction and length in 3D space, in single precision.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct Vector3D
	{
		/// <summary>The x component.</summary>
		public float X;

		/// <summary>The y component.</summary>
		public float Y;

		/// <summary>The z component.</summary>
		public float Z;

		public Vector3D(float x, float y, float z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		/// <summary>
		/// The vector that leads from <paramref name="from"/> to <paramref name="to"/>.
		/// </summary>
		public Vector3D(Point3D from, Point3D to)
		{
			this.X = to.X - from.X;
			this.Y = to.Y - from.Y;
			this.Z = to.Z - from.Z;
		}

		/// <summary>
		/// Gets the Euclidean length.
		/// </summary>
		public float Length
		{
			get { return (float)Math.Sqrt(LengthSquared); }
		}

		/// <summary>
		/// Gets the squared length, which needs no square root.
		/// </summary>
		public float LengthSquared
		{
			get { return X * X + Y * Y + Z * Z; }
		}

		/// <summary>
		/// Scales this vector to unit length. A zero vector gives NaN components.
		/// </summary>
		public void Normalize()
		{
			float length = Length;
			X /= length;
			Y /= length;
			Z /= length;
		}

		/// <summary>
		/// The dot product of this vector and <paramref name="other"/>.
		/// </summary>
		public float Dot(Vector3D other)
		{
			return Dot(this, other);
		}

		/// <summary>
		/// The dot product of two vectors.
		/// </summary>
		public static float Dot(Vector3D a, Vector3D b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		/// <summary>
		/// The cross product a × b (right-handed).
		/// </summary>
		public static Vector3D Cross(Vector3D a, Vector3D b)
		{
			return new Vector3D(
				a.Y * b.Z - a.Z * b.Y,
				a.Z * b.X - a.X * b.Z,
				a.X * b.Y - a.Y * b.X);
		}

		public static Vector3D operator +(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3D operator -(Vector3D a, Vector3D b)
		{
			return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3D operator -(Vector3D a)
		{
			return new Vector3D(-a.X, -a.Y, -a.Z);
		}

		public static Vector3D operator *(Vector3D v, float s)
		{
			return new Vector3D(v.X * s, v.Y * s, v.Z * s);
		}

		public static Vector3D operator *(float s, Vector3D v)
		{
			return new Vector3D(v.X * s, v.Y * s, v.Z * s);
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0}, {1}, {2}]", X, Y, Z);
		}
	}
}
