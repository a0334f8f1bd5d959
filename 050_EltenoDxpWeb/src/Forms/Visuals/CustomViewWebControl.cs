using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using System;
using System.Text;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// WebControl for custom view.
	/// </summary>
	/// <typeparam name="TModel">Type of model.</typeparam>
	[DoNotUseOutsideAssembly]
	internal sealed class CustomViewWebControl<TModel> : WebControlBase where TModel : DocumentNode
	{
		/// <summary>
		/// Facade for corresponding custom view.
		/// </summary>
		private ICustomViewFacade<TModel> facade;

		/// <summary>
		/// Constructs a new instance of <see cref="CustomViewWebControl{TModel}"/>.
		/// </summary>
		/// <param name="facade">Facade.</param>
		public CustomViewWebControl(ICustomViewFacade<TModel> facade)
		{
			Robustness.ValidateArgumentNotNull("facade", facade);
			this.facade = facade;

			// Handlers are hooked to the view's events here and unhooked in Dispose; without that
			// the view would keep this control alive.
			var view = facade.GetImplWebView();
			view.Invalidated += this.ViewInvalidated;
			view.ClientEventInvoked += this.ViewClientEventInvoked;
		}

		/// <summary>
		/// Creates the box.
		/// </summary>
		/// <param name="parentBox">Parent box.</param>
		protected override Box CreateBoxCore(Box parentBox)
		{
			return new Box(this.facade.GetImplWebView().StyleNode, parentBox, null);
		}

		protected override void Dispose(bool disposing)
		{
			// The facade is disposed and cleared together with the handler removal, so a repeated
			// Dispose skips this block.
			if (this.facade != null)
			{
				var view = this.facade.GetImplWebView();
				view.Invalidated -= this.ViewInvalidated;
				view.ClientEventInvoked -= this.ViewClientEventInvoked;
				// This control owns the facade and disposes it.
				this.facade.Dispose();
				this.facade = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets content initialization scripts.
		/// </summary>
		/// <param name="scriptBuilder">ScriptBuilder.</param>
		protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
		{
			base.GetContentInitializationScripts(scriptBuilder);
			scriptBuilder.Append(this.facade.GetImplWebView().CreateInitializationScript(this.Id));
		}

		/// <summary>
		/// Sets up the box.
		/// </summary>
		/// <param name="closestBox">Clones box.</param>
		protected override void OnBoxCreated(Box closestBox)
		{
			base.OnBoxCreated(closestBox);
			// The view needs the live container box so it can lay out against it, and later lock
			// it in OnBoxLocked.
			this.facade.GetImplWebView().LiveContainerBox = closestBox;
		}

		/// <summary>
		/// Visualization is locked.
		/// </summary>
		protected override void OnBoxLocked()
		{
			base.OnBoxLocked();
			this.facade.GetImplWebView().LockContainerBox();
		}

		/// <summary>
		/// Invokes client event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Args.</param>
		private void ViewClientEventInvoked(object sender, JsonBundle args)
		{
			var json = args.ToJson();
			// The JSON text is also the queue key, so identical pending events can be merged into
			// one script.
			this.EnqueueScript(json, sb => sb.AppendFormat("Elteno.Visuals.CustomView.invokeEventHandler('{0}',{1});", this.Id, json));
		}

		/// <summary>
		/// Invalidates custom view.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">EventArgs.</param>
		private void ViewInvalidated(object sender, EventArgs e)
		{
			this.InvalidateContent();
		}
	}
}
