using log4net;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Tasks;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Provides access to the hardware rendering capabilities.
	/// </summary>
	internal sealed class RenderManager : IDisposable
	{
		/// <summary>
		/// Shared by the static helpers, which log 3D and DirectX creation failures without an
		/// instance.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(RenderManager));

		// Note: If we want to support windowed rendering we need to detach
		// from this resouce when our window goes away. But for now we'll just
		// let it hang (it's just a rendering control and a device).
		private Renderer rendererDirectX;

		/// <summary>
		/// Created lazily on the rendering thread by BeginRender3D and released together with the
		/// 2D renderer when that thread exits.
		/// </summary>
		private Renderer3D renderer3d;

		// Preferences dependent variables

		private RenderManager.DirectXRenderScheduler directXRenderScheduler;
		/// <summary>
		/// Once set, BeginRender3D never tries to create the 3D renderer again, so a machine
		/// without 3D hardware pays the creation cost only once.
		/// </summary>
		private bool init3DFailed;

		// True if a user is requesting hardware acceleration.
		private bool accelerationEnabled;

		// True if the system is capable of hardware acceleration.
		private bool supportsAcceleration;

		// True if the user has chosen default anti alias rendering.
		private bool defaultAntiAlias;

		// True if removed from visal tree and invisible
		private bool renderingDisabled;

		// TextRenderingHint for current box
		private SfTextRenderingHint textRenderingHint; 

		/// <summary>
		/// Creates a new RenderManager.
		/// </summary>
		internal RenderManager()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use hardware acceleration or not.
		/// </summary>
		/// <value>True to enable hardware acceleration, false if not.</value>
		public bool AccelerationEnabled
		{
			get
			{
				// Both flags must be true: a user request is ignored when Init found no hardware,
				// and supportsAcceleration stays false until Init has run.
				return this.accelerationEnabled && this.supportsAcceleration;
			}

			set
			{
				this.accelerationEnabled = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the default anti aliasing mode
		/// for visual elements.
		/// </summary>
		/// <value>A <see cref="bool"/> indicating whether the default behavior is
		/// drawing with anti aliasing or not.</value>
		public bool DefaultAntiAlias
		{
			get
			{
				return this.defaultAntiAlias;
			}

			set
			{
				this.defaultAntiAlias = value;
			}
		}

		/// <summary>
		/// Set/get a value indicating whether rendering currently is disabled.
		/// </summary>
		/// <remarks>
		/// Prevents rendering until the visual is committed to the visual tree.
		/// </remarks>
		public bool RenderingDisabled
		{
			get
			{
				return this.renderingDisabled;
			}

			set
			{
				this.renderingDisabled = value;
			}
		}

		/// <summary>
		/// Gets the task scheduler used for rendering.
		/// Currently a single threaded task scheduler running on the thread that calls the DocumentModel.Document.NotifyEvents and RenderAll() methods of the Document class. 
		/// Not necessarily the main GUI thread. For example, for a browser visualization this property will return the TaskScheduler corresponding to the thread that wraps JavaScript calls to C#.
		/// This property may change in the future if asynchronous rendering is enabled.
		/// </summary>
		public TaskScheduler RenderScheduler
		{
			get
			{
				// Without EnableDirectX there is no dedicated thread and tasks go to the thread
				// pool, so hardware rendering never runs because CreateRenderer requires the
				// rendering thread.
				if (this.directXRenderScheduler != null)
				{
					return this.directXRenderScheduler;
				}
				else
				{
					return TaskScheduler.Default;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the renderer supports hardware acceleration or not.
		/// </summary>
		/// <value>True if hardware acceleration is supported, false if not.</value>
		public bool SupportsAcceleration
		{
			get
			{
				return this.supportsAcceleration;
			}
		}

		public SfTextRenderingHint TextRenderingHint { get => textRenderingHint; set => textRenderingHint = value; }

		/// <summary>
		/// Gets the current hardware renderer.
		/// </summary>
		private Renderer Renderer
		{
			get
			{
				// The DirectX renderer may only be created and used on the scheduler thread, so
				// this throws on any other thread rather than creating a renderer there.
				this.ValidateCurrentThreadIsRenderingThread();
				// Normally set by the ThreadStarted handler; this lazy Init covers a renderer that
				// failed or was cleared, and retries on every access while Init keeps returning
				// null.
				return this.rendererDirectX ?? (this.rendererDirectX = this.Init());
			}
		}

		/// <summary>
		/// Updates a render manager with the preferences from a preference manager.
		/// </summary>
		/// <param name="renderManager">The render manager to update.</param>
		/// <param name="preferenceManager">The preference manager to get the new preferences from.</param>
		public static void ApplyPreferences(RenderManager renderManager, PreferenceManager preferenceManager)
		{
			Robustness.ValidateArgumentNotNull("renderManager", renderManager);
			// preferenceManager is not validated, so a null preference manager fails here with a
			// null reference.
			VisualizationPreferences visualizationPreferences = preferenceManager.GetPreference<VisualizationPreferences>();
			renderManager.AccelerationEnabled = visualizationPreferences.HardwareAcceleration;
			renderManager.DefaultAntiAlias = visualizationPreferences.DefaultAntiAlias;
		}

		/// <summary>
		/// Creates a new render context for the given SfImage object.
		/// The rendering quality for images created using this method is always
		/// <see cref="RenderPurpose.Export"/>, which is the highest quality available.
		/// </summary>
		/// <param name="image">The SfImage to create the render context for.</param>
		/// <param name="renderPurpose">The render purpose.</param>
		/// <returns>A <see cref="RenderContext"/> object capable of rendering into the given SfImage object.</returns>
		public RenderContext CreateContext(SfImage image, RenderPurpose renderPurpose)
		{
			Robustness.ValidateArgumentNotNull("image", image);
			// Only the Export purpose enables the final flag; the true flag marks that the context
			// was given graphics it created itself from the image.
			return new RenderContext(this, SfGraphics.FromImage(image), true, new RectangleF(0, 0, image.Width, image.Height), renderPurpose, renderPurpose == RenderPurpose.Export);
		}

		/// <summary>
		/// Creates a new render context for the given graphics and rectangle.
		/// </summary>
		/// <param name="graphics">The graphics object that the render context will render into.</param>
		/// <param name="bounds">The rectangular area within graphics to render the render context into.</param>
		/// <param name="renderPurpose">The render purpose.</param>
		/// <returns>A <see cref="RenderContext"/> object capable of rendering into the given area of the given graphics object.</returns>
		public RenderContext CreateContext(SfGraphics graphics, RectangleF bounds, RenderPurpose renderPurpose)
		{
			return new RenderContext(this, graphics, false, bounds, renderPurpose, renderPurpose == RenderPurpose.Export);
		}

		/// <summary>
		/// Disposes the render manager object.
		/// </summary>
		public void Dispose()
		{
			if (this.directXRenderScheduler != null)
			{
				// Stopping the scheduler raises ThreadExiting, which disposes the DirectX
				// resources on their own thread.
				this.directXRenderScheduler.Dispose();
				this.directXRenderScheduler = null;
			}
		}

		/// <summary>
		/// Starts and enables DirectX Windows Rendering thread.
		/// </summary>
		public void EnableDirectX()
		{
			this.directXRenderScheduler = new RenderManager.DirectXRenderScheduler("DirectXRender Thread");
			// Init runs on the new thread so the device is created on the thread that will later
			// use it.
			this.directXRenderScheduler.ThreadStarted += delegate { this.rendererDirectX = this.Init(); };
			// Resources are released on the rendering thread because DisposeDirectXResources
			// throws on any other thread.
			this.directXRenderScheduler.ThreadExiting += delegate { this.DisposeDirectXResources(); };
			this.directXRenderScheduler.Start();
		}

		/// <summary>
		/// Renders a given render method to a bitmap.
		/// This is usually faster to inspect than the Png vector stream - but may give slightly different results.
		/// </summary>
		/// <param name="width">The width of the render area.</param>
		/// <param name="height">The height of the render area.</param>
		/// <param name="box">The box that defines the rendering.</param>
		/// <param name="render">The method that will render to the picture.</param>
		/// <returns>Returns the picture.</returns>
		public SfBitmap RenderBitmap(int width, int height, Box box, Action<RenderContext> render)
		{
			SfBitmap result = null;
			using (GraphicsFactory.UseCurrentImplementation())
			{
				try
				{
					float imageSizeScale = box.GetImageScaleFactor();
					// Pixel size is the logical size times the image scale factor, clamped to at
					// least one pixel; for example 200 x 100 at scale 1.5 gives a 300 x 150
					// bitmap, and a zero width still gives width 1.
					Rectangle boundsMiCro = Rectangle.Round(new RectangleF(0f, 0f, Math.Max(1f, width * imageSizeScale), Math.Max(1f, height * imageSizeScale)));
					result = new SfBitmap(boundsMiCro.Width, boundsMiCro.Height, SfPixelFormat.Format32bppPArgb);
					using (SfGraphics g = SfGraphics.FromImage(result))
					{
						if (box.IsImageScalingOn())
						{
							// The transform lets the render callback draw in logical units while
							// filling the larger bitmap; the context still receives the unscaled
							// bounds.
							g.ScaleTransform(imageSizeScale, imageSizeScale);
						}

						using (RenderContext ctx = new RenderContext(this, g, false, new RectangleF(0f, 0f, width, height), box.ViewSettings.RenderPurpose, false, imageSizeScale))
						using (ctx.UseTextRenderingHint(box.ViewSettings.TextRenderingHint))
						{
							render(ctx);
						}
					}
					// Drawn after the context and graphics are disposed so the grid lies on top of
					// the finished image.
					RenderDebugGrid(result, System.Drawing.Color.Black);
				}
				catch (Exception)
				{
					// NOTE: This method us currently used for previews so that no previews
					// is displayed if an exception is thrown.
					result?.Dispose();
					// The partial bitmap is disposed before rethrowing so a failed render leaks no
					// image and callers receive no half-drawn result.
					throw;
				}

				return result;
			}
		}

		/// <summary>
		/// Renders a given render method to a Png byte stream.
		/// </summary>
		/// <param name="width">The width of the render area.</param>
		/// <param name="height">The height of the render area.</param>
		/// <param name="box">The box that defines the rendering.</param>
		/// <param name="render">The method that will render to the picture.</param>
		/// <returns>Returns the picture as a Png byte array.</returns>
		public byte[] RenderPngBytes(int width, int height, Box box, Action<RenderContext> render)
		{
			using (SfBitmap bitmap = this.RenderBitmap(width, height, box, render))
			{
				// RenderBitmap either returns a bitmap or throws, so the null check only guards
				// against a future change to that.
				return bitmap?.UnsafeGetPngBytes();
			}
		}

		/// <summary>
		/// Renders a given render method to a Png vector stream.
		/// </summary>
		/// <param name="width">The width of the render area.</param>
		/// <param name="height">The height of the render area.</param>
		/// <param name="box">The box that defines the rendering.</param>
		/// <param name="render">The method that will render to the picture.</param>
		/// <returns>Returns the picture as a Png vector stream.</returns>
		public MemoryStream RenderPngStream(int width, int height, Box box, Action<RenderContext> render)
		{
			using (SfBitmap bitmap = this.RenderBitmap(width, height, box, render))
			{
				// The bitmap is disposed when the using block ends, so the returned stream must
				// hold its own copy of the bytes.
				return bitmap?.UnsafeGetPngBytesAsStream();
			}
		}

		/// <summary>
		/// Renders debug grid on a bitmap.
		/// </summary>
		/// <param name="bitmap">The bitmap to render the grid on.</param>
		/// <param name="color">Color of the debug grid.</param>
		[DoNotUseOutsideAssembly]
		internal static void RenderDebugGrid(SfBitmap bitmap, Color color)
		{
			// A diagnostic overlay: with the toggle off the bitmap is left untouched.
			if (!FeatureToggles.RenderRasterGrid)
			{
				return;
			}

			using (SfGraphics g = SfGraphics.FromImage(bitmap))
			using (SfPen gridPen = new SfPen(color))
			{
				// Lines every 10 pixels; the end point is one past the edge so the last line
				// reaches the border.
				for (int x = 0; x < bitmap.Width; x = x + 10)
				{ g.DrawLine(gridPen, x, 0, x, bitmap.Height + 1); }
				for (int y = 0; y < bitmap.Height; y = y + 10)
				{ g.DrawLine(gridPen, 0, y, bitmap.Width + 1, y); }
			}
		}

		/// <summary>
		/// Creates a 3D renderer for a panel.
		/// </summary>
		/// <returns>The new renderer, or null if failed.</returns>
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "ownership transferred")]
		internal static Renderer3D CreateRenderer3D()
		{
			Renderer3D renderer3D = new Renderer3D();
			try
			{
				// A small 32 x 32 device is enough to probe whether hardware creation succeeds.
				renderer3D.DX9Create(new System.Drawing.Size(32, 32));
			}
			catch (DllNotFoundException warn)
			{
				// A missing DirectX DLL is logged and treated like missing hardware below instead
				// of propagating.
				log.Warn("Failed to load DirectX DLLs.", warn);
			}

			if (!renderer3D.HasHardware)
			{
				if (!renderer3D.HasSoftware)
				{
					log.Warn("Failed to initialize Direct3D.");
				}
				else
				{
					log.Warn("Failed to allocate 3D hardware rendering resources.");
				}

				// A software-only device is discarded, so callers get either a hardware renderer
				// or null.
				renderer3D.Dispose();
				renderer3D = null;
			}

			return renderer3D;
		}

		/// <summary>
		/// Ends all rendering for a renderer.
		/// </summary>
		/// <param name="renderer">The renderer to end rendering for.</param>
		internal static void DisposeRenderer(Renderer renderer)
		{
			if (renderer != null)
			{
				// Failures are reported only after EndRender because HasFailures is checked once
				// the frame is complete.
				renderer.EndRender();
				if (renderer.HasFailures)
				{
					log.Error("Hardware rendering failed.");
				}
			}
		}

		/// <summary>
		/// Ends all rendering for a renderer.
		/// </summary>
		/// <param name="renderer3d">The renderer to end rendering for.</param>
		internal static void EndRender3D(Renderer3D renderer3d)
		{
			if (renderer3d != null)
			{
				renderer3d.EndRender();
				if (renderer3d.HasFailures)
				{
					log.Error("Hardware 3D rendering failed.");
				}
			}
		}

		/// <summary>
		/// Begins rendering for the 3D visualization panel.
		/// </summary>
		/// <param name="bounds">The rendering area.</param>
		/// <returns>The 3D renderer, or null if failed.</returns>
		internal Renderer3D BeginRender3D(RectangleF bounds)
		{
			ValidateCurrentThreadIsRenderingThread();

			// A failed creation is remembered, so later calls return null immediately.
			if (this.renderer3d == null && !this.init3DFailed)
			{
				this.renderer3d = RenderManager.CreateRenderer3D();
				if (this.renderer3d == null)
				{
					this.init3DFailed = true;
				}
			}

			if (this.renderer3d != null)
			{
				this.renderer3d.Enabled = true;
				// A renderer that declines BeginRender yields null, and the caller must fall back
				// to other drawing.
				if (this.renderer3d.BeginRender(Rectangle.Round(bounds)))
				{
					return this.renderer3d;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates a rendering object.
		/// </summary>
		/// <param name="bounds">The rendering area.</param>
		/// <returns>The hardware renderer (or null if not hardware acceleration).</returns>
		internal Renderer CreateRenderer(RectangleF bounds)
		{
			// Off the rendering thread this returns null rather than throwing, so callers there
			// always use the non-hardware path.
			if (this.AccelerationEnabled && this.IsCurrentThreadRenderingThread())
			{
				// While rendering is disabled the renderer is kept but turned off until the visual
				// joins the visual tree.
				this.Renderer.Enabled = !renderingDisabled;
				if (this.Renderer.BeginRender(Rectangle.Round(bounds)))
				{
					return this.Renderer;
				}
			}

			return null;
		}

		/// <summary>
		/// Updates the compatibility with the current device capabilities.
		/// </summary>
		internal void Update()
		{
			// Init is run only to refresh supportsAcceleration; the probe renderer is disposed at
			// once and not kept.
			if (this.rendererDirectX == null)
			{
				Renderer renderer = this.Init();
				if (renderer != null)
				{
					renderer.Dispose();
				}
			}
		}

		private void DisposeDirectXResources()
		{
			// Called from ThreadExiting, so this runs on the rendering thread being shut down.
			ValidateCurrentThreadIsRenderingThread();
			if (this.rendererDirectX != null)
			{
				this.rendererDirectX.Dispose();
				this.rendererDirectX = null;
			}

			if (this.renderer3d != null)
			{
				this.renderer3d.Dispose();
				this.renderer3d = null;
			}
		}

		private Renderer Init()
		{
			Renderer renderer;

			// Cleared first so that a DllNotFoundException or a failed creation leaves
			// acceleration reported as unsupported.
			this.supportsAcceleration = false;

			renderer = new Renderer();
			try
			{
				renderer.DX9Create(new System.Drawing.Size(32, 32));
			}
			catch (DllNotFoundException warn)
			{
				log.Warn("Failed to load DirectX DLLs.", warn);
			}

			// Only a hardware device counts; a software-only device is disposed below and null is
			// returned.
			this.supportsAcceleration = renderer.HasHardware;
			if (this.supportsAcceleration)
			{
				log.Info("Hardware rendering resources allocated.");
			}
			else
			{
				if (!renderer.HasSoftware)
				{
					log.Warn("Failed to initialize DirectX.");
				}
				else
				{
					log.Warn("Failed to allocate hardware rendering resources.");
				}

				renderer.Dispose();
				renderer = null;
			}

			return renderer;
		}

		private bool IsCurrentThreadRenderingThread()
		{
			var renderScheduler = this.directXRenderScheduler;
			// The scheduler is read into a local once so a concurrent Dispose setting the field to
			// null cannot cause a null reference between the check and the use.
			return renderScheduler != null && renderScheduler.IsCurrentThreadRenderThread;
		}

		private void ValidateCurrentThreadIsRenderingThread()
		{
			if (!this.IsCurrentThreadRenderingThread())
			{
				// The message names BeginRender3D, but the Renderer property and
				// DisposeDirectXResources throw it too.
				throw ExceptionHelper.InvalidOperation("BeginRender3D must only be invoked on the rendering worker thread.");
			}
		}

		internal class DirectXRenderScheduler : SingleThreadedTaskScheduler
		{
			public DirectXRenderScheduler(string threadName)
				:base(threadName)
			{
			}

			public bool IsCurrentThreadRenderThread
			{
				// Compares against the scheduler's single worker thread, so this is true only for
				// code running on that thread.
				get { return Thread.CurrentThread.Equals(Thread); }
			}
		}
	}
}
