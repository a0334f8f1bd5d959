using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Base class for extensions of the ExpandablePlotContainer's title bar
	/// </summary>
	internal abstract class TitleBarExtension : IDisposable
	{
		private ExternalEventManager eventManager;

		/// <summary>
		/// When overridden in a derived class, produces the buttons to display in the title bar of the container
		/// </summary>
		/// <returns>An enumeration of the title bar buttons</returns>
		public abstract IEnumerable<TitleBarButton> CreateButtons();

		/// <summary>
		/// The title bar button definition
		/// </summary>
		public sealed class TitleBarButton : ButtonWebControl
		{
			private bool visible;

			/// <summary>
			/// Buttons are a fixed 24 by 25 size and start visible.
			/// </summary>
			public TitleBarButton(string imageUrl) : base(new Size(24, 25))
			{
				this.visible = true;
				this.ImageUrl = imageUrl;
				this.BackgroundPosition = "top";
			}

			/// <summary>
			/// Visibility is kept in a local field, so setting it only records the value for this
			/// button.
			/// </summary>
			public override bool Visible
			{
				get { return visible; }
				set { visible = value; }
			}
		}

		/// <summary>
		/// The event manager for real external events
		/// </summary>
		protected ExternalEventManager EventManager
		{
			get { return this.eventManager; }
		}

		/// <summary>
		/// Event called when the buttons should be asked for again.
		/// </summary>
		public event EventHandler Invalidated;

		/// <summary>
		/// Constructor
		/// </summary>
		protected TitleBarExtension()
		{
			this.eventManager = new ExternalEventManager();
		}

		/// <summary>
		/// Disposing twice is harmless because the manager is cleared after the first call;
		/// afterwards EventManager returns null.
		/// </summary>
		public void Dispose()
		{
			if (this.eventManager != null)
			{
				this.eventManager.Dispose();
				this.eventManager = null;
			}
		}

		/// <summary>
		/// Raises the title bar buttons invalidation event.
		/// </summary>
		protected void Invalidate()
		{
			// The handler is copied to a local first so a subscriber removed on another thread
			// between the check and the call cannot cause a null invocation.
			EventHandler handler = Invalidated;

			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
