using System;
using System.Collections.Generic;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// Represents a context for rendering 3D data.
	/// </summary>
	[DoNotUseOutsideAssembly]
   internal abstract class RenderContext3D : IDisposable
	{
		/// <summary>
		/// This list collects initialization failures. Derived constructors add to it instead of
		/// throwing, so callers must check HasErrors after construction.
		/// </summary>
		List<string> errors = new List<string>();

		/// <summary>
		/// Constructs a new RenderContext3D.
		/// </summary>
		protected RenderContext3D()
		{
		}

		/// <summary>Gets whether there was any problem when initializing the Direct3D context.</summary>
		public bool HasErrors { get { return errors.Count > 0; } }

		/// <summary>Sets the renderer's viewport.</summary>
		/// <param name="x">The x-coordinate of the viewport.</param>
		/// <param name="y">The y-coordinate of the viewport.</param>
		/// <param name="width">The width of the viewport.</param>
		/// <param name="height">The height of the viewport.</param>
		public abstract void SetViewport(float x, float y, float width, float height);

		/// <summary>Sets the camera settings for the specified viewport.</summary>
		/// <param name="position">The position of the camera.</param>
		/// <param name="direction">The direction vector of the camera.</param>
		/// <param name="upDirection">The up direction vector of the camera (relative to the direction vector).</param>
		/// <param name="fieldOfView">The field of view.</param>
		/// <param name="nearClip">The near clipping plane distance (anything between the camera and this plane will not be rendered).</param>
		/// <param name="farClip">The far clipping plane distance (anything beyond this plane will not be rendered).</param>
		public abstract void SetCamera(Point3D position, Vector3D direction, Vector3D upDirection, float fieldOfView, float nearClip, float farClip);

		/// <summary>
		/// Sets the directional light for the specified view. The direction is calculated
		/// relative to the camera.
		/// </summary>
		/// <param name="direction">The direction of the light, relative to the camera.</param>
		public abstract void SetDirectionalLight(Vector3D direction);

		/// <summary>Creates a marker renderer for rendering markers in 3D.</summary>
		/// <returns>A marker renderer.</returns>
		public abstract MarkerRenderer3D CreateMarkerRenderer();

		/// <summary>Creates a line renderer for rendering lines in 3D.</summary>
		/// <returns>A line renderer.</returns>
		public abstract LineRenderer3D CreateLineRenderer();

		/// <summary>Creates a label renderer for rendering labels in 3D.</summary>
		/// <returns>A label renderer.</returns>
		public abstract LabelRenderer3D CreateLabelRenderer();

		/// <summary>
		/// Gets the rendered image.
		/// </summary>
		/// <returns>The rendered image.</returns>
		internal abstract SfBitmap GetImage();

		/// <summary>
		/// Report errors.
		/// </summary>
		/// <param name="error">The error message.</param>
		protected void AddError(string error)
		{
			errors.Add(error);
		}

		/// <summary>Gets all errors encountered when creating this render context.</summary>
		public IList<string> Errors
		{
			get
			{
				// Callers get a read-only view and cannot change the list. The view still reflects
				// any errors added afterwards.
				return errors.AsReadOnly();
			}
		}

		/// <summary>
		/// Releases all unmanaged resources and performs other cleanup operations before the
		/// render context is reclaimed by garbage collection.
		/// </summary>
		public void Dispose()
		{
			// No finalizer is declared and GC.SuppressFinalize is not called, so cleanup happens
			// only through an explicit Dispose.
			this.Dispose(true);
		}

		/// <summary>
		/// Releases all unmanaged resources and performs other cleanup operations before the
		/// render context is reclaimed by garbage collection.
		/// </summary>
		/// <param name="disposing">Whether or not we are disposing managed resources (as opposed to just unmanaged ones).</param>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
