using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.WebView.Plots;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// A generic user control for web views.
	/// </summary>
	class WebViewControl<TWebView> : UserControl
		where TWebView : class, IWebView
	{
		private readonly WebViewRegistry webViewRegistry;
		private readonly TWebView view;
		private IWebBrowser browser;
		private Control concealmentControl;
		private bool isOverlayOnTop;
		private OverlayControl overlayControl;
		/// <summary>
		/// Scripts pushed by the view before the document has completed are queued here and run in
		/// order once it completes.
		/// </summary>
		private readonly List<string> scriptInvokesDuringDocumentLoad = new List<string>();

		/// <summary>
		/// Occurs when the mouse button is pressed while the mouse pointer is over the browser control.
		/// </summary>
		public event EventHandler DocumentMouseDown;

		/// <summary>
		/// Creates a new web view control given a web view.
		/// </summary>
		/// <param name="view">The web view</param>
		protected WebViewControl(TWebView view)
			: this()
		{
			Robustness.ValidateArgumentNotNull("view", view);

			this.view = view;
			this.view.ImageUrlGeneratorFactory = WebServer.UrlGeneratorFactory;
			this.view.Updated += ViewUpdated;
			this.view.Invalidated += ViewInvalidated;
			this.webViewRegistry = this.view.RequireService<WebViewRegistry>();
			this.webViewRegistry.Register(this.view);
			var url = this.view.RequireService<WebServer>().GetUrl(this.view);
			this.browser = WebBrowserFactory.Create(url);
			this.browser.DocumentCompleted += WebBrowserDocumentCompleted;
			this.browser.DocumentMouseDown += WebBrowserDocumentMouseDown;
			// Entering a drag over the browser raises the overlay, so the drag events go to the
			// overlay's handlers instead of the browser.
			this.Control.DragEnter += delegate { this.BringOverlayToFront(); };
			this.Control.PreviewKeyDown += WebBrowserPreviewKeyDown;
			// The concealment control fills the area behind the browser until the first document
			// completes, then it is removed and disposed.
			this.concealmentControl = new Control { Dock = DockStyle.Fill };
			this.Controls.Add(this.concealmentControl);
			// The browser is added after the concealment control.
			this.Controls.Add(this.Control);
		}

		/// <summary>
		/// Provides a protected parameterless constructor, which supports design-time usage.
		/// </summary>
		protected WebViewControl()
		{
		}

		#region Properties

		/// <summary>
		/// Gets the web view associated with this control.
		/// </summary>
		public TWebView View
		{
			get
			{
				return this.view;
			}
		}

		private Control Control
		{
			get
			{
				return this.browser.AsControl();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the browser associated with this view instance.
		/// </summary>
		/// <returns>
		/// The browser.
		/// </returns>
		public IWebBrowser GetBrowser()
		{
			return this.browser;
		}

		/// <summary>
		/// Brings the actual browser control in front of the invisible surrogate control.
		/// </summary>
		protected void BringBrowserToFront()
		{
			this.isOverlayOnTop = false;
			this.Control.BringToFront();
		}

		/// <summary>
		/// Brings the invisible surrogate control in front of the actual browser control.
		/// To be used when drag and drop is needed.
		/// </summary>
		protected void BringOverlayToFront()
		{
			// Does nothing before OnLoad has created the overlay, and does nothing when the
			// overlay is already on top, so repeated DragEnter events don't move it again.
			if (this.overlayControl == null || this.isOverlayOnTop)
			{
				return;
			}
			this.isOverlayOnTop = true;
			// The overlay copies the browser's bounds each time it is raised, so it covers the
			// browser exactly.
			this.overlayControl.Location = this.Control.Location;
			this.overlayControl.Size = this.Control.Size;
			this.overlayControl.BringToFront();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the Control and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// true to release both managed and unmanaged resources; false to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.browser != null)
				{
					// DocumentMouseDown is not unsubscribed here; the browser is disposed and the
					// reference cleared instead.
					this.browser.DocumentCompleted -= WebBrowserDocumentCompleted;
					this.browser.Dispose();
					this.browser = null;
				}
				if (this.view != null)
				{
					this.view.Invalidated -= ViewInvalidated;
					this.view.Updated -= ViewUpdated;
					// The view is only unregistered and disposed when a registry was obtained,
					// which is always the case outside the parameterless design-time constructor.
					if (this.webViewRegistry != null)
					{
						this.webViewRegistry.Unregister(this.view);
						this.view.Dispose();
					}
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Handle keyboard events.
		/// </summary>
		/// <returns>true if key was handled</returns>
		protected virtual bool HandleKeyDown(PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.F1)
			{
				this.LaunchHelp();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Opens the help system.
		/// Override to specfy method for launching help.
		/// </summary>
		protected virtual void LaunchHelp()
		{
		}

		/// <summary>
		/// Raises the <see cref="Control.BackColorChanged"/> event and updates <see cref="concealmentControl"/>.
		/// </summary>
		/// <param name="e">
		/// An <see cref="EventArgs"/> that contains the event data.
		/// </param>
		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			// A fully transparent back color is not copied to the concealment control.
			if (this.concealmentControl != null && this.BackColor.A > 0)
			{
				this.concealmentControl.BackColor = this.BackColor;
			}
		}

		/// <summary>
		/// Raises the <see cref="Control.GotFocus"/> event.
		/// </summary>
		/// <param name="e">
		/// An <see cref="EventArgs"/> that contains the event data.
		/// </param>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (this.browser != null)
			{
				this.browser.SetFocus();
			}
		}

		/// <summary>
		/// Raises the <see cref="Control.Load"/> event and triggers <see cref="UpdateViewSize"/>.
		/// </summary>
		/// <param name="e">
		/// An <see cref="EventArgs"/> that contains the event data.
		/// </param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The overlay is created before the first size update, and it starts on top until the
			// first document completes or the user clicks it.
			this.CreateDragDropOverlay();
			this.UpdateViewSize();
		}

		/// <summary>
		/// Raises the <see cref="Control.Resize"/> event and triggers <see cref="UpdateViewSize"/>.
		/// </summary>
		/// <param name="e">
		/// An <see cref="EventArgs"/> that contains the event data.
		/// </param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (this.overlayControl != null)
			{
				// The overlay takes the control's size but keeps its location, which
				// BringOverlayToFront sets again from the browser.
				this.overlayControl.Size = this.Size;
			}
			this.UpdateViewSize();
		}

		private void CreateDragDropOverlay()
		{
			this.overlayControl = new OverlayControl
				{
					Location = this.Bounds.Location,
					Size = this.Bounds.Size,
					AllowDrop = true
				};
			this.overlayControl.DragOver += (sender, e) =>
				{
					DragDropHelper.DispatchDragOver(this, e);
				};
			this.overlayControl.DragLeave += (sender, e) =>
				{
					this.BringBrowserToFront();
					DragDropHelper.DispatchDragLeave(this, e);
				};
			this.overlayControl.DragDrop += (sender, e) =>
				{
					this.BringBrowserToFront();
					DragDropHelper.DispatchDragDrop(this, e);
				};
			this.overlayControl.MouseDown += (sender, e) =>
				{
					// A left click on the overlay hands input back to the browser; other buttons
					// leave the overlay on top.
					if (e.Button == MouseButtons.Left)
					{
						this.BringBrowserToFront();
					}
				};
			this.Controls.Add(this.overlayControl);
			this.BringOverlayToFront();
		}

		private void Eval(string scriptCode)
		{
			// Before the document completes, the script is queued rather than evaluated; any
			// result or failure of the evaluation is ignored.
			if (this.browser.IsDocumentCompleted)
			{
				object result;
				this.browser.TryEval(scriptCode, out result);
			}
			else
			{
				this.scriptInvokesDuringDocumentLoad.Add(scriptCode);
			}
		}

		private void UpdateViewSize()
		{
			if (this.DesignMode || this.view == null)
			{
				return;
			}
			// The view size is only assigned when it differs.
			if (!this.view.Size.Equals(this.Size))
			{
				this.view.Size = this.Size;
			}
		}

		private void WebBrowserDocumentCompleted(object sender, EventArgs e)
		{
			this.BringBrowserToFront();
			// The queue is copied and cleared before replaying, because Eval may add to the same
			// list while it is enumerated.
			var initScripts = this.scriptInvokesDuringDocumentLoad.ToList();
			this.scriptInvokesDuringDocumentLoad.Clear();
			foreach (var scriptCode in initScripts)
			{
				this.Eval(scriptCode);
			}
			if (this.concealmentControl != null)
			{
				// Removed only on the first completed document; later reloads find it null.
				this.Controls.Remove(this.concealmentControl);
				this.concealmentControl.Dispose();
				this.concealmentControl = null;
			}
		}

		private void WebBrowserDocumentMouseDown(object sender, EventArgs e)
		{
			if (DocumentMouseDown != null)
			{
				DocumentMouseDown(sender, e);
			}
		}

		private void WebBrowserPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			this.HandleKeyDown(e);
		}

		private void ViewInvalidated(object sender, EventArgs e)
		{
			// A view invalidation reloads the whole page, which raises DocumentCompleted again and
			// replays any scripts queued meanwhile.
			this.browser.Reload();
		}

		private void ViewUpdated(object sender, EventArgs<string> e)
		{
			var scriptCode = e.Value;
			this.Eval(scriptCode);
		}

		#endregion
	}
}
