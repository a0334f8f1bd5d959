// Stand-in for the native Direct3D 9 renderer of the 2D visuals (a native library that is not
// available here), written from its callers in RenderManager, RenderContext and the *D3D line,
// marker and primitive renderers. It never obtains a device: DX9Create leaves HasHardware and
// HasSoftware false, so RenderManager.Init discards it, acceleration is reported as unsupported
// and every visual draws through GDI+ or Skia instead.
using System;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// The hardware renderer that draws batches of lines, markers and primitives into the front
	/// buffer of a render context. The batch calls (Begin*/Add*/End*, Clear, SetClip) act on the
	/// renderer between <see cref="BeginRender"/> and <see cref="EndRender"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class Renderer : IDisposable
	{
		/// <summary>
		/// The renderer between BeginRender and EndRender on this thread, if any.
		/// </summary>
		[ThreadStatic]
		private static Renderer current;

		private bool hasHardware;
		private bool hasSoftware;
		private bool disposed;

		/// <summary>
		/// The kinds of primitive that a vertex batch describes.
		/// </summary>
		internal enum PrimitiveType
		{
			LineList,
			LineStrip,
			TriangleList,
			TriangleFan
		}

		/// <summary>
		/// A vertex of a primitive batch: device position, texture coordinates and ARGB color.
		/// </summary>
		internal struct Vertex
		{
			public float x;
			public float y;
			public float tu;
			public float tv;
			public int color;

			public Vertex(float x, float y, float tu, float tv, int color)
			{
				this.x = x;
				this.y = y;
				this.tu = tu;
				this.tv = tv;
				this.color = color;
			}
		}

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
		/// Starts a frame over <paramref name="bounds"/>; false when there is no device to draw with
		/// or the renderer is disabled.
		/// </summary>
		public bool BeginRender(Rectangle bounds)
		{
			if (this.disposed || !this.hasHardware || !this.Enabled)
			{
				return false;
			}

			current = this;
			return true;
		}

		/// <summary>
		/// Ends the frame started by <see cref="BeginRender"/>.
		/// </summary>
		public void EndRender()
		{
			if (current == this)
			{
				current = null;
			}
		}

		/// <summary>
		/// Gets the largest texture size the device accepts for the requested size; without a
		/// device no texture is accepted.
		/// </summary>
		public Size AdjustTextureSize(Size requested)
		{
			return this.hasHardware ? requested : Size.Empty;
		}

		/// <summary>
		/// Loads the marker texture; false when there is no device to hold it.
		/// </summary>
		public bool SetTexture(SfBitmap bitmap)
		{
			return this.hasHardware && bitmap != null;
		}

		/// <summary>
		/// Gets the image of the last frame, null when nothing was drawn (always so without a
		/// device).
		/// </summary>
		public SfBitmap GetImage()
		{
			return null;
		}

		/// <summary>
		/// Clears the front buffer of the current frame.
		/// </summary>
		public static void Clear()
		{
			ValidateRendering();
		}

		/// <summary>
		/// Sets the clip of the following batches of the current frame.
		/// </summary>
		public static void SetClip(Rectangle clip)
		{
			ValidateRendering();
		}

		/// <summary>
		/// Begins a batch of lines; returns how many points one chunk may hold, 0 when no batch can
		/// begin (then the caller draws otherwise).
		/// </summary>
		public static int BeginLines(int pointCount, float maxWidth)
		{
			return current == null ? 0 : pointCount;
		}

		/// <summary>
		/// Adds polylines to the current line batch.
		/// </summary>
		public static void AddPolyLines(int lineCount, int pointCount, PointNative[] points, int[] pointCounts, float[] widths, int[] colors)
		{
			ValidateRendering();
		}

		/// <summary>
		/// Ends the current line batch.
		/// </summary>
		public static void EndLines()
		{
		}

		/// <summary>
		/// Begins a batch of textured markers; returns how many markers one buffer may hold, 0 when
		/// no batch can begin.
		/// </summary>
		public static int BeginMarkers(int markerCount, int textureWidth, int textureHeight)
		{
			return current == null ? 0 : markerCount;
		}

		/// <summary>
		/// Adds the first <paramref name="count"/> markers to the current marker batch.
		/// </summary>
		public static void AddMarkers(int count, MarkerNative[] markers)
		{
			ValidateRendering();
		}

		/// <summary>
		/// Ends the current marker batch.
		/// </summary>
		public static void EndMarkers()
		{
		}

		/// <summary>
		/// Begins a batch of primitives; returns how many vertices one buffer may hold, 0 when no
		/// batch can begin.
		/// </summary>
		public static int BeginPrimitives(int vertexCount)
		{
			return current == null ? 0 : vertexCount;
		}

		/// <summary>
		/// Adds the first <paramref name="vertexCount"/> vertices, forming
		/// <paramref name="primitiveCount"/> primitives, to the current batch.
		/// </summary>
		public static void AddPrimitives(int vertexCount, Vertex[] vertices, int primitiveCount, PrimitiveType primitiveType)
		{
			ValidateRendering();
		}

		/// <summary>
		/// Ends the current primitive batch.
		/// </summary>
		public static void EndPrimitives()
		{
		}

		/// <summary>
		/// Releases the device.
		/// </summary>
		public void Dispose()
		{
			this.EndRender();
			this.disposed = true;
			this.hasHardware = false;
			this.hasSoftware = false;
		}

		private static void ValidateRendering()
		{
			if (current == null)
			{
				throw new InvalidOperationException("No hardware frame is being rendered.");
			}
		}
	}
}
