using System;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// Performs mouse selection using the raytracing technique.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RayIntersection3D
	{
		/// <summary>
		/// Constructor for the Point3D raytracing.
		/// </summary>
		/// <param name="rayfrom">Raytracing source, point on the camera direction.</param>
		/// <param name="mouse">Raytrace source, mouse location in 3D space.</param>
		public RayIntersection3D(Point3D rayfrom, Point3D mouse)
		{
			rayFrom = rayfrom;
			rayTo = mouse;
			// The direction runs from rayfrom toward mouse. If the two points coincide, the vector
			// has zero length and normalizing it gives no usable direction.
			Vector3D temp = new Vector3D(rayFrom, rayTo);
			temp.Normalize();
			rayVector = temp;
		}

		readonly Point3D rayFrom;
		readonly Point3D rayTo;
		readonly Vector3D rayVector;

		/// <summary>
		/// Property for retrieving the direction vector for the ray from the camera to the mouse point (This is the direction of the selection).
		/// </summary>
		public Vector3D Ray { get { return rayVector; } }

		/// <summary>
		/// Property to retrieve the ray source point.
		/// </summary>
		public Point3D RayFrom { get { return rayFrom; } }

		/// <summary>
		/// Computes the intersection between a sphere and a ray.
		/// </summary>
		/// <param name="markerCenter">Center of the sphere.</param>
		/// <param name="radius">radius of the sphere.</param>
		/// <returns>Intersection between a sphere and a ray.</returns>
		public bool RaySphereIntersect(Point3D markerCenter, float radius)
		{
			Vector3D temp = new Vector3D(rayFrom, markerCenter);
			// tt is the distance along the ray to the point nearest the sphere centre, which
			// relies on rayVector having unit length. A negative value means the centre lies
			// behind the ray origin.
			float tt = Vector3D.Dot(temp, rayVector);
			float sq = temp.LengthSquared;
			// A centre behind the origin still counts as a hit when the origin is inside the
			// sphere.
			if (tt < 0 && sq > radius * radius)
			{
				return false;
			}
			// sq - tt² is the squared distance from the centre to the ray line. For example, with
			// sq = 25, tt = 4 and radius 3, the value is 9, which is not greater than 9, so it is
			// a hit.
			if (sq - (tt * tt) > radius * radius)
			{
				return false;
			}
			return true;
		}
	}
}
