/*
 * Builds a fixed set of small 3D meshes once, in the static field initializers, and hands out the
 * same Mesh instances through read-only properties. Every shape goes through a MeshBuilder:
 * AddVertex returns the new vertex's index, those indices wire up triangles and quads, and Build
 * or BuildAndAutoFit then produces the mesh. The cube, plus sign and bars share AddBox. The sphere
 * comes from a stack-and-slice loop that callers can also run with their own sizes. The
 * tetrahedron, octahedron and dodecahedron use hard-coded coordinates and triangle lists.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// Contains a list of basic meshes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class Meshes
	{
		/// <summary>
		/// These initializers run in declaration order when the class is first used, so all eight
		/// meshes are built together and then shared by every caller of the properties.
		/// </summary>
		private readonly static Mesh cube = BuildCube();
		private readonly static Mesh sphere = BuildSphere();
		private readonly static Mesh tetrahedron = BuildTetrahedron();
		private readonly static Mesh diamond = BuildOctahedron();
		private readonly static Mesh plus = BuildPlus();
		private readonly static Mesh horizontalBar = BuildHorizontalBar();
		private readonly static Mesh verticalBar = BuildVerticalBar();
		private readonly static Mesh dodecahedron = BuildDodecahedron();

		/// <summary>
		/// A cube with vertex coordinates in the range [-1, 1].
		/// </summary>
		public static Mesh Cube
		{
			get
			{
				return cube;
			}
		}

		/// <summary>
		/// Builds a cube.
		/// </summary>
		/// <returns>The face-colored mesh.</returns>
		private static Mesh BuildCube()
		{
			MeshBuilder meshBuilder = new MeshBuilder();
			// AddBox adds 24 vertices and 6 quads here, with four corners per face because each
			// face carries its own normal.
			AddBox(meshBuilder, -1.0f, 1.0f, -1.0f, 1.0f, -1.0f, 1.0f);
			return meshBuilder.BuildAndAutoFit();
		}

		/// <summary>
		/// A sphere with vertex coordinates in the range [-0.5, 0.5].
		/// </summary>
		public static Mesh Sphere
		{
			get
			{
				return sphere;
			}
		}

		/// <summary>
		/// Builds a sphere.
		/// </summary>
		/// <returns>The vertex-colored mesh.</returns>
		public static Mesh BuildSphere()
		{
			// Each call builds a new mesh; the Sphere property instead returns the one shared
			// instance built with these same arguments.
			return BuildSphere(0.5f, 5, 10);
		}

		/// <summary>
		/// Builds a sphere.
		/// </summary>
		/// <param name="radius">Radius in the x-y plane.</param>
		/// <param name="stacks">Number of stacks.</param>
		/// <param name="slices">Number of slices.</param>
		/// <returns>The mesh.</returns>
		public static Mesh BuildSphere(float radius, int stacks, int slices)
		{
			// At least two stacks are needed so there is at least one ring between the poles; with
			// fewer slices a ring would not enclose any area.
			Robustness.ValidateArgumentRange("stacks", 2, int.MaxValue, stacks);
			Robustness.ValidateArgumentRange("slices", 2, int.MaxValue, slices);

			MeshBuilder meshBuilder = new MeshBuilder();
			// Index 0 is the south pole, and each pole's normal points straight along the z axis.
			meshBuilder.AddVertex(new Point3D(0, 0, -radius), new Vector3D(0, 0, -1));

			for (int i = 0; i < stacks - 1; i++)
			{
				// Rings are spaced evenly in z, not in angle. With radius 0.5 and 5 stacks, rings
				// i = 0..3 sit at z = -0.3, -0.1, 0.1 and 0.3.
				float z = -radius + 2 * radius * (i + 1) / stacks;
				// This is the ring radius at height z, e.g. sqrt(0.25 - 0.09) = 0.4 for z = -0.3.
				float u = (float)Math.Sqrt(radius * radius - z * z);
				for (int j = 0; j < slices; j++)
				{
					float angle = (float)(2 * Math.PI * j / slices);
					float x = (float)(u * Math.Cos(angle));
					float y = (float)(u * Math.Sin(angle));
					Point3D p = new Point3D(x, y, z);
					Vector3D d = p - Point3D.Origin;
					// On a sphere centred at the origin, the normalized position is the surface
					// normal.
					d.Normalize();
					meshBuilder.AddVertex(p, d);
				}
			}

			// The north pole is added after all rings, so for 5 stacks and 10 slices its index is
			// 1 + 4 * 10 = 41.
			int northPoleIndex = meshBuilder.AddVertex(new Point3D(0, 0, +radius), new Vector3D(0, 0, 1));

			// first stack
			for (int j = 0; j < slices; j++)
			{
				int index = 1;
				// The modulo closes the ring: for slice j = 9 of 10, the next vertex wraps back to
				// the ring's first vertex. This cap lists ring vertices in the opposite order from
				// the north cap because the two caps face opposite directions.
				meshBuilder.AddTriangle(0, index + (j + 1) % slices, index + j);
			}

			// middle stacks
			for (int i = 1; i < stacks - 1; i++)
			{
				// Ring i starts at 1 + i * slices; each quad joins ring i - 1 to ring i. With two
				// stacks this loop does not run.
				int index = 1 + i * slices;
				for (int j = 0; j < slices; j++)
				{
					meshBuilder.AddQuad(index - slices + j, index - slices + (j + 1) % slices, index + (j + 1) % slices, index + j);
				}
			}

			// last stack
			for (int j = 0; j < slices; j++)
			{
				// This is the start of the last ring, which is ring 0 when stacks is 2.
				int index = 1 + (stacks - 2) * slices;
				meshBuilder.AddTriangle(northPoleIndex, index + j, index + (j + 1) % slices);
			}

			return meshBuilder.Build();
		}

		/// <summary>
		/// A tetrahedron with vertices in the range [-1, 1].
		/// </summary>
		public static Mesh Tetrahedron
		{
			get
			{
				return tetrahedron;
			}
		}

		/// <summary>
		/// Builds a tetrahedron mesh.
		/// </summary>
		/// <returns>The vertex-colored mesh.</returns>
		private static Mesh BuildTetrahedron()
		{
			MeshBuilder meshBuilder = new MeshBuilder();
			float sqrt2 = (float)Math.Sqrt(2.0);
			float sqrt6 = (float)Math.Sqrt(6.0);
			meshBuilder.AddVertex(0, 0, 1);
			// All four vertices lie at distance 1 from the origin, e.g. (2√2/3)² + (1/3)² = 8/9 +
			// 1/9 = 1. The three lower ones are spaced 120 degrees apart at z = -1/3.
			meshBuilder.AddVertex(2 * sqrt2 / 3, 0, -1.0f / 3.0f);
			meshBuilder.AddVertex(-sqrt2 / 3, sqrt6 / 3, -1.0f / 3.0f);
			meshBuilder.AddVertex(-sqrt2 / 3, -sqrt6 / 3, -1.0f / 3.0f);

			// The first three triangles fan around the apex at index 0, and the last one closes
			// the base.
			meshBuilder.AddTriangle(0, 1, 2);
			meshBuilder.AddTriangle(0, 2, 3);
			meshBuilder.AddTriangle(0, 3, 1);
			meshBuilder.AddTriangle(1, 3, 2);

			return meshBuilder.BuildAndAutoFit();
		}

		/// <summary>
		/// An octahedron with vertices in the range [-0.5, 0.5].
		/// </summary>
		public static Mesh Diamond
		{
			get
			{
				return diamond;
			}
		}

		/// <summary>
		/// Builds an octahedron mesh.
		/// </summary>
		/// <returns>The vertex-colored mesh.</returns>
		private static Mesh BuildOctahedron()
		{
			MeshBuilder meshBuilder = new MeshBuilder();
			// Indices 0 to 3 lie on the x and y axes, 4 is +z and 5 is -z.
			meshBuilder.AddVertex(+0.5f, 0.0f, 0.0f);
			meshBuilder.AddVertex(-0.5f, 0.0f, 0.0f);
			meshBuilder.AddVertex(0.0f, +0.5f, 0.0f);
			meshBuilder.AddVertex(0.0f, -0.5f, 0.0f);
			meshBuilder.AddVertex(0.0f, 0.0f, +0.5f);
			meshBuilder.AddVertex(0.0f, 0.0f, -0.5f);

			// Each equatorial edge is used twice, once with the +z vertex 4 and once with the -z
			// vertex 5, giving 8 triangles.
			meshBuilder.AddTriangle(4, 0, 2);
			meshBuilder.AddTriangle(5, 2, 0);
			meshBuilder.AddTriangle(4, 2, 1);
			meshBuilder.AddTriangle(5, 1, 2);
			meshBuilder.AddTriangle(4, 1, 3);
			meshBuilder.AddTriangle(5, 3, 1);
			meshBuilder.AddTriangle(4, 3, 0);
			meshBuilder.AddTriangle(5, 0, 3);

			return meshBuilder.Build();
		}

		/// <summary>
		/// A plus sign in the range [-0.5, 0.5].
		/// </summary>
		public static Mesh Plus
		{
			get
			{
				return plus;
			}
		}

		/// <summary>
		/// Builds a plus sign.
		/// </summary>
		/// <returns>The face-colored mesh.</returns>
		private static Mesh BuildPlus()
		{
			MeshBuilder meshBuilder = new MeshBuilder();
			// The three boxes overlap at the centre and are not merged, so the mesh holds 72
			// vertices.
			AddBox(meshBuilder, -0.5f, 0.5f, -0.1f, 0.1f, -0.1f, 0.1f);
			AddBox(meshBuilder, -0.1f, 0.1f, -0.5f, 0.5f, -0.1f, 0.1f);
			AddBox(meshBuilder, -0.1f, 0.1f, -0.1f, 0.1f, -0.5f, 0.5f);
			return meshBuilder.BuildAndAutoFit();
		}

		/// <summary>
		/// A horizontal bar in the range [-0.5, 0.5].
		/// </summary>
		public static Mesh HorizontalBar
		{
			get
			{
				return horizontalBar;
			}
		}

		/// <summary>
		/// Builds a horizontal bar.
		/// </summary>
		/// <returns>The face-colored mesh.</returns>
		private static Mesh BuildHorizontalBar()
		{
			MeshBuilder meshBuilder = new MeshBuilder();
			// This is the same box as the x-aligned arm of the plus sign.
			AddBox(meshBuilder, -0.5f, 0.5f, -0.1f, 0.1f, -0.1f, 0.1f);
			return meshBuilder.BuildAndAutoFit();
		}

		/// <summary>
		/// A vertical bar in the range [-0.5, 0.5].
		/// </summary>
		public static Mesh VerticalBar
		{
			get
			{
				return verticalBar;
			}
		}

		/// <summary>
		/// Builds a vertical bar.
		/// </summary>
		/// <returns>The face-colored mesh.</returns>
		private static Mesh BuildVerticalBar()
		{
			MeshBuilder meshBuilder = new MeshBuilder();
			// This is the same box as the y-aligned arm of the plus sign.
			AddBox(meshBuilder, -0.1f, 0.1f, -0.5f, 0.5f, -0.1f, 0.1f);
			return meshBuilder.BuildAndAutoFit();
		}

		/// <summary>
		/// A dodecahedron.
		/// </summary>
		public static Mesh Dodecahedron
		{
			get
			{
				return dodecahedron;
			}
		}

		/// <summary>
		/// Builds a dodecahedron.
		/// </summary>
		/// <returns>The face-colored mesh.</returns>
		private static Mesh BuildDodecahedron()
		{
			MeshBuilder meshBuilder = new MeshBuilder();

			// Before halving, alfa * beta = sqrt((9 - 5) / 36) = 1/3 and alfa² + beta² = 1.
			float f = 1.0f / (float)Math.Sqrt(3);
			float alfa = (float)Math.Sqrt((3 - (float)Math.Sqrt(5)) / 6);
			float beta = (float)Math.Sqrt((3 + (float)Math.Sqrt(5)) / 6);

			// After halving, every vertex lies 0.5 from the origin: f * √3 = 0.5 and sqrt(alfa² +
			// beta²) = 0.5. Approximate values are f ≈ 0.289, alfa ≈ 0.178 and beta ≈ 0.467.
			f /= 2.0f;
			alfa /= 2.0f;
			beta /= 2.0f;

			// Eight vertices of the form (?1, ?1, ?1)
			meshBuilder.AddVertex(f, f, f);
			meshBuilder.AddVertex(f, f, -f);
			meshBuilder.AddVertex(f, -f, f);
			meshBuilder.AddVertex(f, -f, -f);
			meshBuilder.AddVertex(-f, f, f);
			meshBuilder.AddVertex(-f, f, -f);
			meshBuilder.AddVertex(-f, -f, f);
			meshBuilder.AddVertex(-f, -f, -f);


			// 12 vertices of the form (0, ±1/beta, ±beta)
			meshBuilder.AddVertex(alfa, beta, 0); // (1/beta, beta, 0)
			// Indices 8 to 11 lie in the z = 0 plane, 12 to 15 in the y = 0 plane and 16 to 19 in
			// the x = 0 plane. The triangle lists below depend on this order.
			meshBuilder.AddVertex(-alfa, beta, 0);
			meshBuilder.AddVertex(alfa, -beta, 0);
			meshBuilder.AddVertex(-alfa, -beta, 0);

			meshBuilder.AddVertex(beta, 0, alfa); // (beta, 0, 1/beta)
			meshBuilder.AddVertex(beta, 0, -alfa);
			meshBuilder.AddVertex(-beta, 0, alfa);
			meshBuilder.AddVertex(-beta, 0, -alfa);

			meshBuilder.AddVertex(0, alfa, beta); // (0, 1/beta, beta)
			meshBuilder.AddVertex(0, -alfa, beta);
			meshBuilder.AddVertex(0, alfa, -beta);
			meshBuilder.AddVertex(0, -alfa, -beta);

			// 12 pentagons made of 3 triangles each

			// 1
			meshBuilder.AddTriangle(0, 8, 9);
			// Each pentagon a, b, c, d, e is split as a fan from a: (a, b, c), (a, c, d), (a, d,
			// e). This pentagon is 0, 8, 9, 4, 16, and the whole solid uses 36 triangles.
			meshBuilder.AddTriangle(0, 9, 4);
			meshBuilder.AddTriangle(0, 4, 16);

			// 2
			meshBuilder.AddTriangle(0, 12, 13);
			meshBuilder.AddTriangle(0, 13, 1);
			meshBuilder.AddTriangle(0, 1, 8);

			// 3
			meshBuilder.AddTriangle(0, 16, 17);
			meshBuilder.AddTriangle(0, 17, 2);
			meshBuilder.AddTriangle(0, 2, 12);

			// 4
			meshBuilder.AddTriangle(8, 1, 18);
			meshBuilder.AddTriangle(8, 18, 5);
			meshBuilder.AddTriangle(8, 5, 9);

			// 5
			meshBuilder.AddTriangle(12, 2, 10);
			meshBuilder.AddTriangle(12, 10, 3);
			meshBuilder.AddTriangle(12, 3, 13);

			// 6
			meshBuilder.AddTriangle(16, 4, 14);
			meshBuilder.AddTriangle(16, 14, 6);
			meshBuilder.AddTriangle(16, 6, 17);

			// 7
			meshBuilder.AddTriangle(9, 5, 15);
			meshBuilder.AddTriangle(9, 15, 14);
			meshBuilder.AddTriangle(9, 14, 4);

			// 8
			meshBuilder.AddTriangle(6, 11, 10);
			meshBuilder.AddTriangle(6, 10, 2);
			meshBuilder.AddTriangle(6, 2, 17);

			// 9
			meshBuilder.AddTriangle(3, 19, 18);
			meshBuilder.AddTriangle(3, 18, 1);
			meshBuilder.AddTriangle(3, 1, 13);

			// 10
			meshBuilder.AddTriangle(7, 15, 5);
			meshBuilder.AddTriangle(7, 5, 18);
			meshBuilder.AddTriangle(7, 18, 19);

			// 11
			meshBuilder.AddTriangle(7, 11, 6);
			meshBuilder.AddTriangle(7, 6, 14);
			meshBuilder.AddTriangle(7, 14, 15);

			// 12
			meshBuilder.AddTriangle(7, 19, 3);
			meshBuilder.AddTriangle(7, 3, 10);
			meshBuilder.AddTriangle(7, 10, 11);

			return meshBuilder.Build();
		}

		/// <summary>
		/// Adds an axis-aligned box as six separate faces of four vertices each, so corners are not
		/// shared and each face is lit flat by its own normal. Callers must pass each min below its
		/// max, or the faces turn inside out.
		/// </summary>
		private static void AddBox(MeshBuilder builder, float xMin, float xMax, float yMin, float yMax, float zMin, float zMax)
		{
			Vector3D n = new Vector3D(0, 0, +1);
			// The index of the first vertex of each face is kept so the quad can refer to it,
			// whatever the builder already holds.
			int i = builder.AddVertex(new Point3D(xMin, yMin, zMax), n);
			builder.AddVertex(new Point3D(xMax, yMin, zMax), n);
			builder.AddVertex(new Point3D(xMax, yMax, zMax), n);
			builder.AddVertex(new Point3D(xMin, yMax, zMax), n);
			// Each face lists its corners counter-clockwise when seen from outside along its
			// normal. For this +z face that order is (min, min), (max, min), (max, max), (min,
			// max) in x and y.
			builder.AddQuad(i + 0, i + 1, i + 2, i + 3);

			n = new Vector3D(0, 0, -1);
			// The -z face starts at xMax so that its corners run counter-clockwise when seen from
			// below.
			i = builder.AddVertex(new Point3D(xMax, yMin, zMin), n);
			builder.AddVertex(new Point3D(xMin, yMin, zMin), n);
			builder.AddVertex(new Point3D(xMin, yMax, zMin), n);
			builder.AddVertex(new Point3D(xMax, yMax, zMin), n);
			builder.AddQuad(i + 0, i + 1, i + 2, i + 3);

			n = new Vector3D(-1, 0, 0);
			i = builder.AddVertex(new Point3D(xMin, yMin, zMin), n);
			builder.AddVertex(new Point3D(xMin, yMin, zMax), n);
			builder.AddVertex(new Point3D(xMin, yMax, zMax), n);
			builder.AddVertex(new Point3D(xMin, yMax, zMin), n);
			builder.AddQuad(i + 0, i + 1, i + 2, i + 3);

			n = new Vector3D(+1, 0, 0);
			i = builder.AddVertex(new Point3D(xMax, yMin, zMax), n);
			builder.AddVertex(new Point3D(xMax, yMin, zMin), n);
			builder.AddVertex(new Point3D(xMax, yMax, zMin), n);
			builder.AddVertex(new Point3D(xMax, yMax, zMax), n);
			builder.AddQuad(i + 0, i + 1, i + 2, i + 3);

			n = new Vector3D(0, -1, 0);
			i = builder.AddVertex(new Point3D(xMin, yMin, zMin), n);
			builder.AddVertex(new Point3D(xMax, yMin, zMin), n);
			builder.AddVertex(new Point3D(xMax, yMin, zMax), n);
			builder.AddVertex(new Point3D(xMin, yMin, zMax), n);
			builder.AddQuad(i + 0, i + 1, i + 2, i + 3);

			n = new Vector3D(0, +1, 0);
			i = builder.AddVertex(new Point3D(xMin, yMax, zMax), n);
			builder.AddVertex(new Point3D(xMax, yMax, zMax), n);
			builder.AddVertex(new Point3D(xMax, yMax, zMin), n);
			builder.AddVertex(new Point3D(xMin, yMax, zMin), n);
			builder.AddQuad(i + 0, i + 1, i + 2, i + 3);
		}
	}
}
