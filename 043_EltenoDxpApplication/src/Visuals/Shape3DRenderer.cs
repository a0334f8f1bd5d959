using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Draws a <see cref="Shape3D"/> as a small shaded 2D icon, for legends: the mesh of the shape
	/// is turned to a fixed three-quarter view, projected onto the bounds and its faces are filled
	/// back to front, each lit by a light from the upper left of the viewer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class Shape3DRenderer
	{
		// The view turns the shape 35 degrees about the vertical axis and tilts it 25 degrees
		// towards the viewer, so three sides of a cube show.
		private static readonly float CosYaw = (float)Math.Cos(35 * Math.PI / 180);
		private static readonly float SinYaw = (float)Math.Sin(35 * Math.PI / 180);
		private static readonly float CosPitch = (float)Math.Cos(25 * Math.PI / 180);
		private static readonly float SinPitch = (float)Math.Sin(25 * Math.PI / 180);

		/// <summary>
		/// Draws <paramref name="shape"/> in <paramref name="color"/>, fitted and centered in
		/// <paramref name="bounds"/>.
		/// </summary>
		/// <param name="owner">The legend or axis the icon is drawn for.</param>
		/// <param name="graphics">The graphics to draw on.</param>
		/// <param name="shape">The shape to draw.</param>
		/// <param name="color">The color of the lit faces.</param>
		/// <param name="bounds">The area to draw in.</param>
		internal static void Render(object owner, SfGraphics graphics, Shape3D shape, ColorInfo color, RectangleF bounds)
		{
			if (shape == null || bounds.Width <= 0 || bounds.Height <= 0)
			{
				return;
			}

			Mesh mesh = shape.Mesh;
			var turned = mesh.Vertices.Select(Turn).ToList();
			if (turned.Count == 0)
			{
				return;
			}

			// Fit the projected shape into the bounds, keeping its proportions.
			float minX = turned.Min(p => p.X), maxX = turned.Max(p => p.X);
			float minY = turned.Min(p => p.Y), maxY = turned.Max(p => p.Y);
			float extent = Math.Max(Math.Max(maxX - minX, maxY - minY), float.Epsilon);
			float scale = Math.Min(bounds.Width, bounds.Height) / extent;
			float centerX = bounds.X + bounds.Width / 2, centerY = bounds.Y + bounds.Height / 2;
			float midX = (minX + maxX) / 2, midY = (minY + maxY) / 2;
			Func<Point3D, PointF> project = p => new PointF(centerX + (p.X - midX) * scale, centerY - (p.Y - midY) * scale);

			var light = new Vector3D(-0.4f, 0.6f, 0.7f);
			light.Normalize();

			var faces = new List<KeyValuePair<float, IndexedTriangle>>();
			foreach (IndexedTriangle triangle in mesh.Triangles)
			{
				Vector3D normal = Vector3D.Cross(new Vector3D(turned[triangle.a], turned[triangle.b]), new Vector3D(turned[triangle.a], turned[triangle.c]));
				// Faces turned away from the viewer (who looks along -Z) are hidden.
				if (normal.Z <= 0)
				{
					continue;
				}

				float depth = (turned[triangle.a].Z + turned[triangle.b].Z + turned[triangle.c].Z) / 3;
				faces.Add(new KeyValuePair<float, IndexedTriangle>(depth, triangle));
			}

			// The faces farthest away are drawn first.
			foreach (var face in faces.OrderBy(f => f.Key))
			{
				IndexedTriangle triangle = face.Value;
				Vector3D normal = Vector3D.Cross(new Vector3D(turned[triangle.a], turned[triangle.b]), new Vector3D(turned[triangle.a], turned[triangle.c]));
				normal.Normalize();
				float brightness = 0.45f + 0.55f * Math.Max(0f, normal.Dot(light));
				Color faceColor = Color.FromArgb(color.A, (int)(color.R * brightness), (int)(color.G * brightness), (int)(color.B * brightness));
				using (var brush = new SfSolidBrush(faceColor))
				{
					graphics.FillPolygon(brush, new[] { project(turned[triangle.a]), project(turned[triangle.b]), project(turned[triangle.c]) });
				}
			}
		}

		private static Point3D Turn(Point3D p)
		{
			// Yaw about the Y axis, then pitch about the X axis.
			float x = p.X * CosYaw + p.Z * SinYaw;
			float z = -p.X * SinYaw + p.Z * CosYaw;
			float y = p.Y * CosPitch - z * SinPitch;
			z = p.Y * SinPitch + z * CosPitch;
			return new Point3D(x, y, z);
		}
	}
}
