// Stand-in for the native Direct3D 9 renderer of the 3D scatter plot (a native library that is
// not available here), written from its callers in RenderManager and the *Direct3D classes.
// It never obtains a device: DX9Create leaves HasHardware and HasSoftware false, so
// RenderManager.CreateRenderer3D discards it and the render context reports
// Resources.Direct3DInitializationError, as on a machine without 3D hardware.
using System;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// The hardware 3D renderer that draws batches of markers, lines and labels into an
	/// off-screen image.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class Renderer3D : IDisposable
	{
		private bool hasHardware;
		private bool hasSoftware;
		private bool rendering;
		private bool disposed;

		/// <summary>
		/// Gets whether a hardware device was created by <see cref="DX9Create"/>.
		/// </summary>
		public bool HasHardware
		{
			get { return this.hasHardware; }
		}

		/// <summary>
		/// Gets whether only a software device could be created.
		/// </summary>
		public bool HasSoftware
		{
			get { return this.hasSoftware; }
		}

		/// <summary>
		/// Gets whether a frame failed to render.
		/// </summary>
		public bool HasFailures { get; private set; }

		/// <summary>
		/// Gets or sets whether the renderer draws.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Tries to create a Direct3D 9 device of the given back buffer size. No Direct3D is
		/// available to this stand-in, so neither a hardware nor a software device results.
		/// </summary>
		public void DX9Create(Size size)
		{
			this.hasHardware = false;
			this.hasSoftware = false;
		}

		/// <summary>
		/// Starts a frame in the given bounds; false when there is no device to draw with.
		/// </summary>
		public bool BeginRender(Rectangle bounds)
		{
			if (this.disposed || !this.hasHardware)
			{
				return false;
			}

			this.rendering = true;
			return true;
		}

		/// <summary>
		/// Ends the current frame.
		/// </summary>
		public void EndRender()
		{
			this.rendering = false;
		}

		public void Clear()
		{
		}

		public void SetViewport(int x, int y, int width, int height)
		{
		}

		public void SetCamera(Point3D position, Vector3D direction, Vector3D upDirection, float fieldOfView, float nearClip, float farClip)
		{
		}

		public void SetDirectionalLight(Vector3D direction)
		{
		}

		/// <summary>
		/// Gets the rendered frame; null when nothing was rendered.
		/// </summary>
		public SfBitmap GetImage()
		{
			return null;
		}

		public void BeginLines(int bufferSize)
		{
		}

		public void AddLines(int count, Line3DNative[] lines)
		{
		}

		public void EndLines()
		{
		}

		public void BeginMarkers(int bufferSize)
		{
		}

		public void AddMarkers(int count, Marker3DNative[] markers)
		{
		}

		public void EndMarkers()
		{
		}

		public void BeginShapes(int shapeCount)
		{
		}

		public void AddShape(int vertexCount, Point3DNative[] vertices, int normalCount, Vector3DNative[] normals, int triangleCount, IndexedTriangle3DNative[] triangles)
		{
		}

		public void EndShapes()
		{
		}

		public void BeginLabels()
		{
		}

		public void AddLabel(Point3DNative topLeft, Point3DNative topRight, Point3DNative bottomLeft, Point3DNative bottomRight, SfBitmap bitmap)
		{
		}

		public void EndLabels()
		{
		}

		public void Dispose()
		{
			this.rendering = false;
			this.disposed = true;
		}
	}
}
