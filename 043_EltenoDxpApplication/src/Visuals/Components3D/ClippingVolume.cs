/*
 * Tests whether a point lies inside a camera's view volume. The constructor builds an orthonormal
 * camera basis and four side-plane normals through the camera position, taken from the field of
 * view and the aspect ratio. It also sets a depth window reaching 2 units either side of the world
 * origin's depth along the view. IsVisible checks a point against all six of these bounds.
 */
using System;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	internal struct ClippingVolume
	{
		internal ClippingVolume(Camera camera, float aspect)
		{
			camPos = camera.Position.AsPoint3D();

			front = camera.Direction.AsVector3D();
			front.Normalize();

			right = Vector3D.Cross(front, camera.UpDirection.AsVector3D());
			right.Normalize();

			up = Vector3D.Cross(right, front);
			up.Normalize();

			var orgDist = Vector3D.Dot(new Vector3D(camPos, Point3D.Origin), front);
			clipNear = orgDist - 2;
			clipFar = orgDist + 2;

			// dist is cot(fov/2), the distance at which the frustum's half-height is 1. A
			// 90-degree field of view gives dist 1, so the edge vectors span ±1 vertically and
			// ±aspect horizontally.
			float dist = (float)(1.0d / Math.Tan((Math.PI * camera.FieldOfView / 180d) / 2.0d));

			right = Vector3D.Cross(front, up);
			right.Normalize();

			vTop = new Vector3D(camPos, camPos + (front * dist + up));
			vBottom = new Vector3D(camPos, camPos + (front * dist - up));
			vLeft = new Vector3D(camPos, camPos + (front * dist - right * aspect));
			vRight = new Vector3D(camPos, camPos + (front * dist + right * aspect));

			topNormal = Vector3D.Cross(this.vTop, right);
			bottomNormal = Vector3D.Cross(right, this.vBottom);

			leftNormal = Vector3D.Cross(this.vLeft, up);
			rightNormal = Vector3D.Cross(up, vRight);
		}

		internal bool IsVisible(Point3D p)
		{
			Vector3D toP = new Vector3D(camPos, p);

			float depth = Vector3D.Dot(toP, front);

			return
				Vector3D.Dot(toP, leftNormal) >= 0 &&
				Vector3D.Dot(toP, rightNormal) >= 0 &&
				Vector3D.Dot(toP, topNormal) >= 0 &&
				Vector3D.Dot(toP, bottomNormal) >= 0 &&
				depth >= clipNear &&
				depth < clipFar;
		}

		private Point3D camPos;

		private Vector3D up;
		private Vector3D front;
		private Vector3D right;

		private Vector3D vTop, vBottom, vLeft, vRight;
		private Vector3D topNormal, bottomNormal, leftNormal, rightNormal;

		private float clipNear, clipFar;
	}
}
