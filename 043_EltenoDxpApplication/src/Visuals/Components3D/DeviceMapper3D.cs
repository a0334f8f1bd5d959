/*
 * Maps between 3D world points and device (screen) points through a projection matrix and a
 * Viewport. Projection goes from world to normalized device via the matrix, then to device via the
 * viewport. Unproject reverses this for a 2D point by reusing the projected depth and w of the
 * point last assigned to PointIn2DPlane, so that property has to be set before Unproject is
 * called.
 */
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	[DoNotUseOutsideAssembly]
	internal class DeviceMapper3D
	{
		public DeviceMapper3D(Matrix3D transformationMatrix, Viewport viewport)
		{
			tranformationMatrix = transformationMatrix;
			this.viewport = viewport;
			inverseTranformationMatrix = tranformationMatrix;
			inverseTranformationMatrix.Invert();
		}

		public DeviceMapper3D(Matrix3D transformationMatrix, Matrix3D inverseTranformationMatrix, Viewport viewport)
		{
			tranformationMatrix = transformationMatrix;
			this.inverseTranformationMatrix = inverseTranformationMatrix;
			this.viewport = viewport;
		}

		public Point3D PointIn2DPlane
		{
			get { return referencePoint; }
			// Caches the clip-space depth and w of the reference point; Unproject places every
			// result at this same projected depth.
			set
			{
				referencePoint = value;
				Point3D projectedT;
				float w;
				tranformationMatrix.Transform(value, 1, out projectedT, out w);
				referenceZ = projectedT.Z;
				referenceW = w;
			}
		}

		public Viewport Viewport
		{
			get { return viewport; }
			set { viewport = value; }
		}

		public bool TryProjectToNormalizedDevice(Point3D point, out Point3D result)
		{
			return tranformationMatrix.TryProject(point, out result);
		}

		public Point3D ProjectToNormalizedDevice(Point3D point)
		{
			return tranformationMatrix.Project(point);
		}

		public PointF ProjectToDevice(Point3D point)
		{
			return viewport.NormalizedDeviceToDevice(ProjectToNormalizedDevice(point));
		}

		public Point3D Unproject(PointF point)
		{
			Point3D normDevPoint = viewport.DeviceToNormalizedDevice(point);
			// Multiplying by w undoes the perspective divide, turning normalized device x and y
			// back into clip coordinates before the inverse matrix is applied.
			float nx = normDevPoint.X * referenceW;
			float ny = normDevPoint.Y * referenceW;

			Point3D location;
			float w;
			inverseTranformationMatrix.Transform(new Point3D(nx, ny, referenceZ), referenceW, out location, out w);

			return location;
		}

		#region Member Fields

		Matrix3D tranformationMatrix;
		Matrix3D inverseTranformationMatrix;
		Viewport viewport;

		Point3D referencePoint;
		float referenceZ;
		float referenceW;
		#endregion
	}
}
