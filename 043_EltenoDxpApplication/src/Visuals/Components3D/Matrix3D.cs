using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// A 4 × 4 homogeneous transformation in single precision. Points are column vectors, so
	/// <c>a * b</c> first applies <c>b</c>, then <c>a</c>. The projections follow OpenGL: a
	/// right-handed view space looking down −z, normalized device depth from −1 (near) to 1 (far).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct Matrix3D
	{
		/// <summary>
		/// Row-major elements; m[row * 4 + column].
		/// </summary>
		private float[] m;

		private Matrix3D(float[] elements)
		{
			this.m = elements;
		}

		/// <summary>
		/// Creates a copy of <paramref name="other"/>, so that changing one does not change the other.
		/// </summary>
		public Matrix3D(Matrix3D other)
		{
			this.m = other.m == null ? null : (float[])other.m.Clone();
		}

		private float[] Elements
		{
			get
			{
				if (this.m == null)
				{
					this.m = CreateIdentityElements();
				}

				return this.m;
			}
		}

		private static float[] CreateIdentityElements()
		{
			return new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
		}

		/// <summary>
		/// Creates a view transformation for a camera at <paramref name="eye"/> that looks at
		/// <paramref name="target"/>, with <paramref name="up"/> pointing upwards on screen.
		/// </summary>
		public static Matrix3D CreateLookAt(Point3D eye, Point3D target, Vector3D up)
		{
			Vector3D f = target - eye;
			f.Normalize();
			Vector3D s = Vector3D.Cross(f, up);
			s.Normalize();
			Vector3D u = Vector3D.Cross(s, f);
			Vector3D e = eye - Point3D.Origin;

			return new Matrix3D(new float[]
			{
				s.X, s.Y, s.Z, -Vector3D.Dot(s, e),
				u.X, u.Y, u.Z, -Vector3D.Dot(u, e),
				-f.X, -f.Y, -f.Z, Vector3D.Dot(f, e),
				0, 0, 0, 1
			});
		}

		/// <summary>
		/// Creates a perspective projection as OpenGL's gluPerspective does.
		/// </summary>
		/// <param name="fieldOfViewDegrees">The vertical field of view, in degrees.</param>
		/// <param name="aspectRatio">Width divided by height.</param>
		/// <param name="nearClip">Distance to the near clipping plane (depth −1).</param>
		/// <param name="farClip">Distance to the far clipping plane (depth 1).</param>
		public static Matrix3D CreatePerspectiveOpenGL(double fieldOfViewDegrees, float aspectRatio, float nearClip, float farClip)
		{
			float f = (float)(1.0 / Math.Tan(fieldOfViewDegrees * Math.PI / 180.0 / 2.0));
			float depth = nearClip - farClip;

			return new Matrix3D(new float[]
			{
				f / aspectRatio, 0, 0, 0,
				0, f, 0, 0,
				0, 0, (farClip + nearClip) / depth, 2 * farClip * nearClip / depth,
				0, 0, -1, 0
			});
		}

		/// <summary>
		/// Creates a rotation about the y axis.
		/// </summary>
		/// <param name="angle">The angle in radians; positive turns z towards x.</param>
		public static Matrix3D CreateRotationY(double angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);

			return new Matrix3D(new float[]
			{
				c, 0, s, 0,
				0, 1, 0, 0,
				-s, 0, c, 0,
				0, 0, 0, 1
			});
		}

		/// <summary>
		/// Creates a rotation about an axis through the origin (right-hand rule).
		/// </summary>
		/// <param name="axis">The axis; it need not have unit length.</param>
		/// <param name="angle">The angle in radians.</param>
		public static Matrix3D CreateRotationAroundAxis(Vector3D axis, double angle)
		{
			axis.Normalize();
			float x = axis.X, y = axis.Y, z = axis.Z;
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			float t = 1 - c;

			return new Matrix3D(new float[]
			{
				t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
				t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
				t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
				0, 0, 0, 1
			});
		}

		/// <summary>
		/// The transformation that applies <paramref name="b"/> first, then <paramref name="a"/>.
		/// </summary>
		public static Matrix3D operator *(Matrix3D a, Matrix3D b)
		{
			float[] x = a.Elements;
			float[] y = b.Elements;
			float[] r = new float[16];
			for (int row = 0; row < 4; row++)
			{
				for (int col = 0; col < 4; col++)
				{
					float sum = 0;
					for (int k = 0; k < 4; k++)
					{
						sum += x[row * 4 + k] * y[k * 4 + col];
					}

					r[row * 4 + col] = sum;
				}
			}

			return new Matrix3D(r);
		}

		/// <summary>
		/// Replaces this matrix by its inverse. A singular matrix gives non-finite elements.
		/// </summary>
		public void Invert()
		{
			float[] a = this.Elements;
			double[] inv = new double[16];

			inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
			inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
			inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
			inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
			inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
			inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
			inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
			inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
			inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
			inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
			inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
			inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
			inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
			inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
			inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
			inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];

			double det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
			float[] result = new float[16];
			for (int i = 0; i < 16; i++)
			{
				result[i] = (float)(inv[i] / det);
			}

			this.m = result;
		}

		/// <summary>
		/// Multiplies the homogeneous point (point, w) by this matrix, with no perspective divide.
		/// </summary>
		public void Transform(Point3D point, float w, out Point3D result, out float resultW)
		{
			float[] a = this.Elements;
			result = new Point3D(
				a[0] * point.X + a[1] * point.Y + a[2] * point.Z + a[3] * w,
				a[4] * point.X + a[5] * point.Y + a[6] * point.Z + a[7] * w,
				a[8] * point.X + a[9] * point.Y + a[10] * point.Z + a[11] * w);
			resultW = a[12] * point.X + a[13] * point.Y + a[14] * point.Z + a[15] * w;
		}

		/// <summary>
		/// Transforms a point, dividing by the resulting w.
		/// </summary>
		public Point3D Transform(Point3D point)
		{
			return Project(point);
		}

		/// <summary>
		/// Transforms a direction; translation does not apply to it.
		/// </summary>
		public Vector3D Transform(Vector3D vector)
		{
			float[] a = this.Elements;
			return new Vector3D(
				a[0] * vector.X + a[1] * vector.Y + a[2] * vector.Z,
				a[4] * vector.X + a[5] * vector.Y + a[6] * vector.Z,
				a[8] * vector.X + a[9] * vector.Y + a[10] * vector.Z);
		}

		/// <summary>
		/// Maps a point through this projection to normalized device coordinates
		/// (the perspective divide by w included).
		/// </summary>
		public Point3D Project(Point3D point)
		{
			Point3D result;
			float w;
			Transform(point, 1f, out result, out w);
			result.X /= w;
			result.Y /= w;
			result.Z /= w;
			return result;
		}

		/// <summary>
		/// Maps a point to normalized device coordinates, unless it lies on or behind the
		/// camera plane (w not positive), where a projection has no meaning.
		/// </summary>
		public bool TryProject(Point3D point, out Point3D result)
		{
			float w;
			Transform(point, 1f, out result, out w);
			if (!(w > 0))
			{
				result = default(Point3D);
				return false;
			}

			result.X /= w;
			result.Y /= w;
			result.Z /= w;
			return true;
		}
	}
}
