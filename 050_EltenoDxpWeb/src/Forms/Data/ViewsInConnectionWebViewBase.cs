using System;
using System.Threading;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Provides a web-based editor for views in a connection.
	/// </summary>
	internal abstract class ViewsInConnectionWebViewBase : NonDocumentWebView
	{
		private readonly CancellationTokenSource cts;
		private readonly CancellationToken token;
		private readonly WebViewRegistry registry;
		private readonly VirtualJoinViewsModel model;
		private readonly string title;

		#region Constructors

		/// <summary>
		/// Creates an instance of the view from a virtual join views model.
		/// </summary>
		/// <param name="model">The model to use.</param>
		protected ViewsInConnectionWebViewBase(VirtualJoinViewsModel model)
			: base(model.ExecutionContext.ServiceProvider)
		{
			this.cts = new CancellationTokenSource();
			this.token = this.cts.Token;
			this.registry = this.GetService<WebViewRegistry>();
			this.model = model;
			var registry = model.ExecutionContext.GetService<GlobalDataAdapterRegistry>();
			var name = model.DataSource.DataSourceLink.GetDisplayName(registry);
			if (model.Destination == DataDestination.AddData)
				this.title = Localization.Format(Web.WebControlResources.LoadDataTitle, name);
			else
				this.title = Localization.Format(Web.WebControlResources.EditDataTitle, name);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Shows the view.
		/// </summary>
		public abstract void Show();

		/// <summary>
		/// Initializes the view for direct edit of a prompt for a credential for a (multi) source view.
		/// </summary>
		/// <param name="promptViewId">The prompt id.</param>
		public abstract void InitializePrompt(Guid promptViewId);

		/// <summary>
		/// Creates a new instance of a ViewsInConnectionWebView or CustomViewsInConnectionWebView depending on DataAdapter's capability "SupportsCustomModeling".
		/// </summary>
		/// <param name="model">the model.</param>
		public static ViewsInConnectionWebViewBase Create(VirtualJoinViewsModel model)
		{
			if (model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsCustomModeling)
				return new CustomViewsInConnectionWebView(model);
			else
				return new ViewsInConnectionWebView(model);
		}

		/// <summary>
		/// Registers with WebViewRegistry.
		/// </summary>
		public void Register()
		{
			if (this.registry == null)
				throw ExceptionHelper.InvalidOperation("Attempt to register view without a registry present.");

			this.registry.Register(this);
		}

		#endregion

		#region Private and protected methods

		/// <summary>
		/// Triggers the Close event.
		/// </summary>
		protected virtual void OnClose(WebViewResult result)
		{
			this.cts.Cancel();
			if (this.Close != null)
				this.Close(this, new EventArgs<WebViewResult>(result));
		}

		/// <summary>
		/// Releases unmanaged and—optionally—managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.cts.Cancel();
				this.cts.Dispose();

				if (this.registry != null)
					this.registry.Unregister(this);
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when the user wants to close this view. 
		/// </summary>
		public event EventHandler<EventArgs<WebViewResult>> Close;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the underlying model.
		/// </summary>
		public VirtualJoinViewsModel Model
		{
			get { return this.model; }
		}

		/// <summary>
		/// Gets the title of the view.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			get { return this.title; }
		}

		/// <summary>
		/// Gets the cancellation token for this view.
		/// </summary>
		protected CancellationToken CancellationToken
		{
			get { return this.token; }
		}

		#endregion
	}
}
