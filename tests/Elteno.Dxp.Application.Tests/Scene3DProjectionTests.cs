using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components3D;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The 3D scatter plot maps scene points to panel pixels (labels, marking) and back (picking)
	/// with <see cref="Matrix3D"/>, <see cref="DeviceMapper3D"/> and <see cref="RayIntersection3D"/>.
	/// </summary>
	public class Scene3DProjectionTests
	{
		/// <summary>
		/// The panel transform as ScatterPlot3D builds it: camera on +z looking at the origin.
		/// </summary>
		private static Matrix3D CreatePanelTransform(float distance, float aspectRatio)
		{
			Matrix3D view = Matrix3D.CreateLookAt(new Point3D(0, 0, distance), Point3D.Origin, new Vector3D(0, 1, 0));
			Matrix3D projection = Matrix3D.CreatePerspectiveOpenGL(45, aspectRatio, distance - 2, distance + 2);
			return projection * view;
		}

		[Fact]
		public void DeviceMapper_ProjectsSceneToPanelPixelsAndBack()
		{
			var bounds = new RectangleF(0, 0, 200, 100);
			var mapper = new DeviceMapper3D(CreatePanelTransform(3, 2), new Viewport(bounds));

			// The point the camera looks at lands in the middle of the panel.
			PointF center = mapper.ProjectToDevice(Point3D.Origin);
			Assert.Equal(100f, center.X, 3);
			Assert.Equal(50f, center.Y, 3);

			// Up in the scene is up on screen, right is right.
			PointF upRight = mapper.ProjectToDevice(new Point3D(0.5f, 0.5f, 0));
			Assert.True(upRight.X > 100 && upRight.Y < 50);

			// A pixel unprojected on the plane through a scene point gives that scene point back.
			var scenePoint = new Point3D(0.3f, -0.2f, 0.1f);
			mapper.PointIn2DPlane = scenePoint;
			Point3D back = mapper.Unproject(mapper.ProjectToDevice(scenePoint));
			Assert.Equal(scenePoint.X, back.X, 3);
			Assert.Equal(scenePoint.Y, back.Y, 3);
			Assert.Equal(scenePoint.Z, back.Z, 3);
		}

		[Fact]
		public void Projection_DepthRunsFromNearToFarAndRejectsPointsBehindTheCamera()
		{
			Matrix3D transform = CreatePanelTransform(3, 1);

			// Near plane (distance 1 from the camera) maps to depth -1, far plane (5) to 1.
			Assert.Equal(-1f, transform.Project(new Point3D(0, 0, 2)).Z, 3);
			Assert.Equal(1f, transform.Project(new Point3D(0, 0, -2)).Z, 3);

			Point3D projected;
			Assert.True(transform.TryProject(new Point3D(0, 0, 0), out projected));
			Assert.False(transform.TryProject(new Point3D(0, 0, 4), out projected));
		}

		[Fact]
		public void Invert_UndoesTheTransformAndLeavesCopiesAlone()
		{
			Matrix3D transform = CreatePanelTransform(3, 1.5f);
			Matrix3D inverse = new Matrix3D(transform);
			inverse.Invert();

			var point = new Point3D(0.4f, -0.7f, 0.25f);
			Point3D projected;
			float w;
			transform.Transform(point, 1f, out projected, out w);
			Point3D restored;
			float restoredW;
			inverse.Transform(projected, w, out restored, out restoredW);

			Assert.Equal(point.X, restored.X, 3);
			Assert.Equal(point.Y, restored.Y, 3);
			Assert.Equal(point.Z, restored.Z, 3);
			Assert.Equal(1f, restoredW, 3);

			// The original still projects as before.
			Assert.Equal(0f, transform.Project(Point3D.Origin).X, 3);
		}

		[Fact]
		public void Rotations_FollowTheRightHandRule()
		{
			// A quarter turn about y takes +z to +x; a non-unit axis means the same rotation.
			Point3D turned = Matrix3D.CreateRotationY(Math.PI / 2).Transform(new Point3D(0, 0, 1));
			Assert.Equal(1f, turned.X, 3);
			Assert.Equal(0f, turned.Z, 3);
			Point3D aroundAxis = Matrix3D.CreateRotationAroundAxis(new Vector3D(0, 2, 0), Math.PI / 2).Transform(new Point3D(0, 0, 1));
			Assert.Equal(turned.X, aroundAxis.X, 3);
			Assert.Equal(turned.Z, aroundAxis.Z, 3);

			// x cross y is z; directions are unaffected by translation.
			Vector3D z = Vector3D.Cross(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0));
			Assert.Equal(1f, z.Z, 5);
			Assert.Equal(0f, Vector3D.Dot(z, new Vector3D(1, 0, 0)), 5);
			Matrix3D view = Matrix3D.CreateLookAt(new Point3D(5, 5, 5), Point3D.Origin, new Vector3D(0, 1, 0));
			Assert.Equal(1f, view.Transform(new Vector3D(1, 0, 0)).Length, 3);
		}

		[Fact]
		public void RaySphereIntersect_HitsSpheresOnTheRayOnly()
		{
			var ray = new RayIntersection3D(new Point3D(0, 0, 5), new Point3D(0, 0, 4));

			// On the ray, and grazing it (distance 3, radius 3).
			Assert.True(ray.RaySphereIntersect(new Point3D(0, 0, 0), 0.1f));
			Assert.True(ray.RaySphereIntersect(new Point3D(3, 0, 0), 3f));
			// Beside the ray.
			Assert.False(ray.RaySphereIntersect(new Point3D(1, 0, 0), 0.5f));
			// Behind the ray origin: a miss unless the origin is inside the sphere.
			Assert.False(ray.RaySphereIntersect(new Point3D(0, 0, 7), 1f));
			Assert.True(ray.RaySphereIntersect(new Point3D(0, 0, 5.5f), 1f));
		}
	}
}
