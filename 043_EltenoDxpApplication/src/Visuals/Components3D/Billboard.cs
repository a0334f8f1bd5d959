/*
 * Builds a quad in 3D that projects to an upright screen rectangle of a given pixel size, anchored
 * at a 3D point. CreateBillboard projects the anchor into device space and snaps it to a pixel
 * center. It offsets the four corners by the size in pixels and unprojects each one with the
 * inverse transform, at the anchor's depth and w. All corners therefore share one depth, and the
 * quad keeps its on-screen size whatever the camera.
 */
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	[DoNotUseOutsideAssembly()]
	internal struct Billboard
	{
		private Point3D topLeft;
		private Point3D topRight;
		private Point3D bottomLeft;
		private Point3D bottomRight;

		public Billboard(Point3D topLeft, Point3D topRight, Point3D bottomLeft, Point3D bottomRight)
		{
			this.topLeft = topLeft;
			this.topRight = topRight;
			this.bottomLeft = bottomLeft;
			this.bottomRight = bottomRight;
		}

		public Point3D TopLeft { get { return this.topLeft; } }

		public Point3D TopRight { get { return this.topRight; } }

		public Point3D BottomLeft { get { return this.bottomLeft; } }

		public Point3D BottomRight { get { return this.bottomRight; } }

		internal static Billboard CreateBillboard(Point3D topLeft, SizeF size, RectangleF innerBounds, ref Matrix3D panelTransform, ref Matrix3D invertedPanelTransform)
		{
			Point3D zero;
			float w;

			// Dividing by w is the perspective divide into normalized device coordinates; w is
			// kept for undoing it later.
			panelTransform.Transform(topLeft, 1f, out zero, out w); // Map to normalized device coordinates.
			zero.X /= w;
			zero.Y /= w;
			zero.Z /= w;

			float distance = zero.Z; // Distance to (from) camera.

			PointF panelDevicePosition = Viewport.NormalizedDeviceToDevice(zero, innerBounds);
			// Truncating to int and adding 0.5 puts the anchor on a pixel center, e.g. 12.8
			// becomes 12.5.
			panelDevicePosition = new PointF((int)panelDevicePosition.X + 0.5f, (int)panelDevicePosition.Y + 0.5f);

			// Each corner reuses the anchor's w and depth, so all four unproject onto the same
			// plane facing the camera.
			var topleft = UnProjectDevicePoint(
				new PointF(panelDevicePosition.X, panelDevicePosition.Y),
				ref innerBounds, ref invertedPanelTransform, w, distance);
			var bottomright = UnProjectDevicePoint(
				new PointF(panelDevicePosition.X + size.Width, panelDevicePosition.Y + size.Height),
				ref innerBounds, ref invertedPanelTransform, w, distance);
			var topright = UnProjectDevicePoint(
				new PointF(panelDevicePosition.X + size.Width, panelDevicePosition.Y),
				ref innerBounds, ref invertedPanelTransform, w, distance);
			var bottomleft = UnProjectDevicePoint(
				new PointF(panelDevicePosition.X, panelDevicePosition.Y + size.Height),
				ref innerBounds, ref invertedPanelTransform, w, distance);

			Billboard result = new Billboard(
				topleft, topright, bottomleft, bottomright);

			return result;
		}

		private static Point3D UnProjectDevicePoint(PointF devicePoint, ref RectangleF innerBounds, ref Matrix3D invertedPanelTransform, float w, float distance)
		{
			Point3D point;
			Point3D normalizedDevice = Viewport.DeviceToNormalizedDevice(devicePoint, innerBounds);
			normalizedDevice.Z = distance;
			// Multiplying by w undoes the earlier perspective divide before the inverse transform
			// is applied; the w it returns is discarded.
			normalizedDevice.X *= w;
			normalizedDevice.Y *= w;
			normalizedDevice.Z *= w;
			float z;
			invertedPanelTransform.Transform(normalizedDevice, w, out point, out z); // Map from normalized device coordinates to global coordinates.
			return point;
		}
	}
}
