/*
 * Keeps a browser placed outside the visible area of the parent form. It loads a rendering of only
 * the text area's controls and reports each control's pixel bounds through PreviewReady. The
 * nested web view renders the controls and invalidates itself when the control list or a control's
 * Initialize or Update property changes; an invalidation reloads the browser. Update scripts from
 * both views are evaluated at once, or queued when evaluation fails. Document completion replays
 * that queue and starts a timer-driven render loop whose interval grows with the render time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView.Plots
{
	/// <summary>
	/// Displays the preview of an <seealso cref="HtmlTextAreaWebView"/>s controls.
	/// The preview is meant be rendered offscreen, at the same resolution as the layout editor.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class HtmlTextAreaControlPreview : IDisposable
	{
		private readonly HtmlTextAreaWebView textAreaView;
		/// <summary>
		/// Scripts that failed in ViewUpdated, such as those sent before the page finished loading;
		/// they are replayed once on the next document completion and then dropped.
		/// </summary>
		private readonly List<string> delayedEvals = new List<string>();
		private ControlRendererWebView controlView;
		private IWebBrowser previewBrowser;
		private Timer renderTimer;

		/// <summary>
		/// The event handler for the PreviewReady event.
		/// </summary>
		public event EventHandler<List<Preview>> PreviewReady;

		public HtmlTextAreaControlPreview(Form parent, HtmlTextAreaWebView textAreaView)
		{
			this.textAreaView = textAreaView;

			var webserver = this.textAreaView.Model.Context.GetService<WebServer>();

			this.controlView = new ControlRendererWebView(this.textAreaView);
			this.controlView.Register();
			var url = webserver.GetUrl(this.controlView);
			this.previewBrowser = WebBrowserFactory.Create(url);
			this.previewBrowser.DocumentCompleted += this.PreviewBrowserDocumentCompleted;
			var control = this.previewBrowser.AsControl();
			// The browser must sit in the parent's control tree to be hosted, and the negative
			// location keeps it out of the visible client area.
			control.Location = new Point(-1000, -1000);
			control.Size = new Size(400, 800);
			parent.Controls.Add(control);

			// Not started here; the first start happens after the document completes, and
			// RenderPreviews resets the interval after each render.
			this.renderTimer = new Timer { Interval = 1000 };
			this.renderTimer.Tick += this.RenderTimerTick;

			this.controlView.Invalidated += this.ViewInvalidated;
			this.controlView.Updated += this.ViewUpdated;
			// Both views' update scripts go to the same handler, but only the renderer view's
			// invalidation reloads the browser.
			this.textAreaView.Updated += this.ViewUpdated;
		}

		/// <summary>
		/// Releases resources used by this <see cref="HtmlTextAreaControlPreview"/>.
		/// </summary>
		public void Dispose()
		{
			// The text area view is not owned here, so it is only unsubscribed, never disposed.
			this.textAreaView.Updated -= this.ViewUpdated;

			if (this.renderTimer != null)
			{
				this.renderTimer.Tick -= this.RenderTimerTick;
				this.renderTimer.Dispose();
				this.renderTimer = null;
			}
			if (this.controlView != null)
			{
				this.controlView.Invalidated -= this.ViewInvalidated;
				this.controlView.Updated -= this.ViewUpdated;
				this.controlView.Dispose();
				this.controlView = null;
			}
			if (this.previewBrowser != null)
			{
				this.previewBrowser.DocumentCompleted -= this.PreviewBrowserDocumentCompleted;
				this.previewBrowser.Dispose();
				this.previewBrowser = null;
			}
		}

		/// <summary>
		/// A single control preview entry in the PreviewReady event.
		/// </summary>
		public class Preview
		{
			/// <summary>
			/// Creates a control preview entry.
			/// </summary>
			/// <param name="id">The identifier of the control.</param>
			/// <param name="bounds">The bounds of the control.</param>
			public Preview(string id, Rectangle bounds)
			{
				this.Id = id;
				this.Bounds = bounds;
			}

			/// <summary>
			/// Gets the actual bounds of the control in pixels.
			/// </summary>
			public Rectangle Bounds { get; }

			/// <summary>
			/// The identifier of the control.
			/// </summary>
			public string Id { get; }
		}

		private void PreviewBrowserDocumentCompleted(object sender, EventArgs e)
		{
			// The queue is copied and cleared before evaluation; scripts that fail during this
			// replay are not queued again.
			var scriptCodes = this.delayedEvals.ToArray();
			this.delayedEvals.Clear();
			foreach (var scriptCode in scriptCodes)
			{
				object result;
				this.previewBrowser.TryEval(scriptCode, out result);
			}

			// If the loop is already running, a reload leaves rendering to the next tick.
			if (this.renderTimer != null && !this.renderTimer.Enabled)
			{
				this.RenderPreviews();
				this.renderTimer.Start();
			}
		}

		/// <summary>
		/// Renders each of the controls to images and sends them to any registered event handlers.
		/// </summary>
		private void RenderPreviews()
		{
			var browser = this.previewBrowser;
			var applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
			// Returns when not on an application thread or after Dispose has cleared the browser.
			if (applicationThread == null || browser == null)
			{
				return;
			}

			var startTimestamp = DateTime.UtcNow;

			this.renderTimer?.Stop();

			var controlIds = this.textAreaView.Model.Controls.Select(c => c.FormattedId).ToList();

			// The control ids are passed as a JSON array, and the result is read as a bundle keyed
			// by id.
			var boundsInJs = Localization.FormatInvariant("Elteno.HtmlTextArea.getControlBounds({0})", JsonSerializer.Serialize(controlIds));

			var previews = new List<Preview>();
			object boundsVar;
			if (browser.TryEval(boundsInJs, out boundsVar))
			{
				var boundsArray = boundsVar as JsonBundle;
				if (boundsArray != null)
				{
					// Ids missing from the script's result are skipped, so the list can be shorter
					// than the control count or empty.
					foreach (var controlId in controlIds)
					{
						var controlBounds = boundsArray.GetBundle(controlId);
						if (controlBounds != null)
						{
							var controlRectangle = controlBounds.ToRectangle();
							previews.Add(new Preview(controlId, controlRectangle));
						}
					}
				}
			}

			// Raised even with an empty list, for example when the bounds script fails.
			this.PreviewReady?.Invoke(this, previews);

			if (this.renderTimer != null)
			{
				var renderTime = (int)(DateTime.UtcNow - startTimestamp).TotalMilliseconds;
				// Example: a 250 ms render gives 2500 ms, and a 50 ms render gives 500, which is
				// raised to the 1000 ms floor.
				this.renderTimer.Interval = Math.Max(1000, renderTime * 10);
				this.renderTimer.Start();
			}
		}

		private void RenderTimerTick(object sender, EventArgs e)
		{
			this.RenderPreviews();
		}

		private void ViewInvalidated(object sender, EventArgs e)
		{
			this.previewBrowser.Reload();
		}

		private void ViewUpdated(object sender, EventArgs<string> args)
		{
			var scriptCode = args.Value;
			object result;
			// A failed evaluation is kept for replay when the document next completes.
			if (!this.previewBrowser.TryEval(scriptCode, out result))
			{
				this.delayedEvals.Add(scriptCode);
			}
		}

		private class ControlRendererWebView : WebView<HtmlTextArea>
		{
			readonly HtmlTextAreaWebView baseView;

			public ControlRendererWebView(HtmlTextAreaWebView baseView)
				: base(baseView.Model)
			{
				this.baseView = baseView;

				// The container box is set to the area's visual content and locked.
				this.LiveContainerBox = Box.CreatePath(ContainmentModel.VisualContent, baseView.Model);
				this.LockContainerBox();

				var collectionTrigger = Trigger.CreatePropertyTrigger(this.baseView.Model.Controls, DocumentNodeListBase<HtmlTextAreaControl>.PropertyNames.Items);
				var controlTrigger = Trigger.CreateSubTreeTrigger(this.baseView.Model.Controls, typeof(HtmlTextAreaControl), HtmlTextAreaControl.PropertyNames.Initialize, HtmlTextAreaControl.PropertyNames.Update);

				// A change to the control list, or to Initialize or Update on any control below
				// it, invalidates this view.
				this.AddEventHandler(this.Invalidate, collectionTrigger, controlTrigger);
			}

			protected override HtmlRenderContext CreateContext()
			{
				return this.baseView.CreateTextAreaContext();
			}

			protected override string GetContentCore(HtmlTextArea snapshotNode)
			{
				var htmlSb = new StringBuilder();
				// The wrapper carries the base view's id rather than this view's own.
				htmlSb.AppendFormat("<div viewId=\"{0}\">", this.baseView.Id);
				htmlSb.AppendLine();
				var context = this.CreateContext();
				foreach (var control in snapshotNode.Controls)
				{
					htmlSb.AppendLine(control.Render(context));
					// A break after each control stacks the controls vertically.
					htmlSb.AppendLine("<br/>");
				}
				htmlSb.AppendLine("</div>");

				return htmlSb.ToString();
			}

			protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, HtmlTextArea snapshotNode)
			{
				var context = this.CreateContext();
				foreach (var control in snapshotNode.Controls)
				{
					control.Initialize(scriptBuilder, context);
				}
			}

			protected override void OnUpdateRequired(bool isStreaming)
			{
			}
		}
	}
}
