using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// Represents a context for rendering Direct3d data.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RenderContextDirect3D : RenderContext3D
	{
		readonly RenderManager manager;
		Renderer3D renderer3D;
		/// <summary>
		/// The bounds are stored rounded to whole pixels. SetViewport subtracts their origin, so
		/// viewports are given in the same coordinate space as the bounds.
		/// </summary>
		readonly Rectangle bounds;
		readonly bool disposeRenderer;

		/// <summary>
		/// Constructs a new RenderContextDirect3D with the specified viewport.
		/// </summary>
		/// <param name="manager">Render manager.</param>
		/// <param name="bounds">Bounds in which to create render context.</param>
		RenderContextDirect3D(RenderManager manager, RectangleF bounds)
		{
			this.manager = manager;
			this.bounds = Rectangle.Round(bounds);
			// A renderer this class creates itself is owned by it and disposed with it. A renderer
			// from the manager is handed back through EndRender3D instead.
			this.disposeRenderer = this.manager == null;

			if (this.manager != null)
			{
				renderer3D = manager.BeginRender3D(bounds);
			}
			else
			{
				renderer3D = RenderManager.CreateRenderer3D();
				// If BeginRender fails, the renderer is dropped and a missing renderer is reported
				// as an error. The created renderer is not disposed here.
				if (renderer3D != null && !renderer3D.BeginRender(this.bounds))
				{
					renderer3D = null;
				}
			}
	
			// On failure, renderer3D stays null and the setter methods below will throw. Callers
			// need to check HasErrors before using the context.
			if (renderer3D == null)
			{
				AddError(Resources.Direct3DInitializationError);
				return;
			}

			renderer3D.Enabled = true;
			renderer3D.Clear();
		}

		/// <summary>
		/// Create new Direct3D context based on a manually allocated renderer3D.
		/// </summary>
		/// <param name="renderer">The Direct3d renderer.</param>
		/// <param name="disposeRenderer">bool determine to dispose render or not</param>
		/// <param name="bounds">Bounds in which to create render context.</param>
		[DoNotUseOutsideAssembly]
		internal RenderContextDirect3D(Renderer3D renderer, bool disposeRenderer, RectangleF bounds)
		{
			manager = null;
			this.bounds = Rectangle.Round(bounds);
			this.disposeRenderer = disposeRenderer;
			// On failure, renderer3D is left null, so Dispose neither ends nor disposes the passed
			// renderer, whatever disposeRenderer says.
			if (renderer.BeginRender(this.bounds))
			{
				renderer3D = renderer;
				renderer3D.Enabled = true;
				renderer3D.Clear();
				return;
			}

			AddError(Resources.Direct3DInitializationError);
		}

		/// <summary>
		/// Constructs a new RenderContextDirect3D with the specified viewport.
		/// </summary>
		/// <param name="bounds">Bounds in which to create render context.</param>
		public RenderContextDirect3D(RectangleF bounds)
			: this(null, bounds)
		{
		}

		/// <summary>
		/// Factory function for creating a RenderContextDirect3D object.
		/// </summary>
		/// <param name="manager">Render manager.</param>
		/// <param name="bounds">Bounds in which to create render context.</param>
		[DoNotUseOutsideAssembly]
		internal static RenderContextDirect3D CreateFromManager(RenderManager manager, RectangleF bounds)
		{
			Robustness.ValidateArgumentNotNull("manager", manager);

			return new RenderContextDirect3D(manager, bounds);
		}

		/// <summary>
		/// Returns the Direct3d renderer reference.
		/// </summary>
		public Renderer3D Renderer3D
		{
			get
			{
				return renderer3D;
			}
		}

		/// <summary>Sets the renderer's viewport.</summary>
		/// <param name="x">The x-coordinate of the viewport.</param>
		/// <param name="y">The y-coordinate of the viewport.</param>
		/// <param name="width">The width of the viewport.</param>
		/// <param name="height">The height of the viewport.</param>
		public override void SetViewport(float x, float y, float width, float height)
		{
			// Coordinates are rounded half up with +0.5, which suits non-negative values. They are
			// made relative to the bounds origin; for example, x = 110.6 with bounds.X = 100 gives
			// 11.
			renderer3D.SetViewport((int)(x + 0.5) - bounds.X, (int)(y + 0.5) - bounds.Y, (int)(width + 0.5), (int)(height + 0.5));
		}

		/// <summary>Sets the camera settings for the specified viewport.</summary>
		/// <param name="position">The position of the camera.</param>
		/// <param name="direction">The direction vector of the camera.</param>
		/// <param name="upDirection">The up direction vector of the camera (relative to the direction vector).</param>
		/// <param name="fieldOfView">The field of view.</param>
		/// <param name="nearClip">The near clipping plane distance (anything between the camera and this plane will not be rendered).</param>
		/// <param name="farClip">The far clipping plane distance (anything beyond this plane will not be rendered).</param>
		public override void SetCamera(Point3D position, Vector3D direction, Vector3D upDirection, float fieldOfView, float nearClip, float farClip)
		{
			renderer3D.SetCamera(position, direction, upDirection, fieldOfView, nearClip, farClip);
		}
		
		/// <summary>
		/// Sets the directional light for the specified view. The direction is calculated
		/// relative to the camera.
		/// </summary>
		/// <param name="direction">The direction of the light, relative to the camera.</param>
		public override void SetDirectionalLight(Vector3D direction)
		{
			renderer3D.SetDirectionalLight(direction);
		}

		internal override SfBitmap GetImage()
		{
			return renderer3D.GetImage();
		}

		/// <summary>Creates a marker renderer for rendering markers in 3D.</summary>
		/// <returns>A marker renderer.</returns>
		public override MarkerRenderer3D CreateMarkerRenderer()
		{
			return new MarkerRendererDirect3D(this);
		}

		/// <summary>Creates a line renderer for rendering lines in 3D.</summary>
		/// <returns>A line renderer.</returns>
		public override LineRenderer3D CreateLineRenderer()
		{
			return new LineRendererDirect3D(this);
		}

		/// <summary>Creates a label renderer for rendering labels in 3D.</summary>
		/// <returns>A label renderer.</returns>
		public override LabelRenderer3D CreateLabelRenderer()
		{
			return new LabelRendererDirect3D(this);
		}

		/// <summary>
		/// Releases all unmanaged resources and performs other cleanup operations before the
		/// RenderContextDirect3D is reclaimed by garbage collection.
		/// </summary>
		/// <param name="disposing">Whether or not we are disposing managed resources (as opposed to just unmanaged ones).</param>
		protected override void Dispose(bool disposing)
		{
			// Ending the render must happen before Dispose, because a renderer must not be used
			// after it is disposed.
			base.Dispose(disposing);

			if (disposing && renderer3D != null)
			{
				if (manager != null)
				{
					RenderManager.EndRender3D(renderer3D);
				}
				else
				{
					renderer3D.EndRender();
					if (disposeRenderer)
						renderer3D.Dispose();
				}
				// Clearing the field makes a second Dispose call do nothing.
				renderer3D = null;
			}
		}
	}
}
