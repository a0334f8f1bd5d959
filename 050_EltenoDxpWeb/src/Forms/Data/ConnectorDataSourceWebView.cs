/*
 * Runs a web dialog in which a connector's own script collects the settings for a data source, and
 * turns the result into a data source link and optional transient credentials. The view sends
 * script to the client through Update. The client answers through InvokeModifyCore for Cancel and
 * Done, and through InvokeReadOnBackgroundThreadCore to load the handler and run its callbacks. On
 * Done the handler builds a DataAdapter, the link and credentials are stored, and Close is raised.
 * One CancellationTokenSource is shared by the reads and is cancelled in Dispose, which also
 * unregisters the view.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
	[DoNotUseOutsideAssembly]
	sealed class ConnectorDataSourceWebView : NonDocumentWebView
	{
		private readonly WebViewRegistry registry;
		private readonly string connectorId;
		private readonly string title;
		private readonly CancellationTokenSource cts;
		/// <summary>
		/// Captured once at construction, so background reads can check for cancellation without
		/// going through cts.
		/// </summary>
		private readonly CancellationToken cancellationToken;
		private readonly WebUIHandler<DataAdapter> webUIHandler;
		private DataAccessDataSourceLink dataSourceLink;
		private AdapterCredentials transientCredentials;
		
		public event EventHandler<EventArgs<WebViewResult>> Close;

		/// <summary>
		/// registry may be null here, and Register checks it before use.
		/// </summary>
		public ConnectorDataSourceWebView(IServiceProvider serviceProvider, DataAdapterTypeIdentifier connectorId, DataAdapterAliasName aliasName, string title)
			: base(serviceProvider)
		{
			registry = serviceProvider.GetService<WebViewRegistry>();
			this.connectorId = connectorId.Name;
			this.title = title;
			cts = new CancellationTokenSource();
			cancellationToken = cts.Token;
			var dataAccessService = serviceProvider.GetService<DataAccessClient>();
			webUIHandler = dataAccessService.CreateAdapterWebUIHandler(new DataAdapterExecutionContext(serviceProvider),
															connectorId, aliasName);
		}

		/// <summary>
		/// The chained constructor already sets every other field. This one also keeps the existing
		/// link and credentials, so Load sends the current adapter's parameters to the client for
		/// editing.
		/// </summary>
		public ConnectorDataSourceWebView(VirtualJoinViewsModel model, string title)
			: this(model.ExecutionContext.ServiceProvider, model.DataSource.DataSourceLink.TypeId, model.DataSource.DataSourceLink.AliasName, title)
		{
			this.title = title;
			dataSourceLink = model.DataSource.DataSourceLink;
			transientCredentials = model.TransientCredentials;
		}
		
		public DataAccessDataSourceLink DataSourceLink { get { return dataSourceLink; } }

		public AdapterCredentials TransientCredentials { get { return transientCredentials; } }

		public void Show()
		{
			// The title is serialized as JSON so it reaches the script as a quoted, escaped
			// literal, while the Guid Id is wrapped in single quotes.
			Update(Localization.FormatInvariant("Elteno.Data.Access.ConnectorDataSource.show('{0}', {1});", Id, JsonSerializer.Serialize((object)title)));
		}

		public string GetPromptInitializationScript(Guid viewId)
		{
			// This is the same script as Show, but it is returned with the caller's view id
			// instead of being sent.
			return Localization.FormatInvariant("Elteno.Data.Access.ConnectorDataSource.show('{0}', {1});", viewId, JsonSerializer.Serialize((object)title));
		}

		public void ReOpen()
		{
			Update("Elteno.Data.Access.ConnectorDataSource.reopen();");
		}

		public void Register()
		{
			if (registry == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to register view without a registry present.");
			}
			registry.Register(this);
		}

		#region Overrides

		protected override void InitializeCore(System.Text.StringBuilder scriptBuilder)
		{
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			switch (method)
			{
				case "Cancel":
					OnClose(WebViewResult.Cancel);
					break;

				case "ConnectorDataSourceDone":
					// args is a JSON object of string values, for example
					// {"Username":"u","Password":"p"}.
					var parameters = JsonSerializer.Deserialize<Dictionary<string, string>>(args);
					OnConnectorDataSourceDone(parameters);
					break;

				default:
					throw ExceptionHelper.Argument("Unknown action: '{0}'.", method);
			}
		}

		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			var token = cancellationToken;
			// Once Dispose has cancelled the source, every read returns null.
			if (token.IsCancellationRequested)
			{
				return null;
			}
			switch (method)
			{
				case "Load":
					var script = webUIHandler.GetScript(cancellationToken);
					var style = webUIHandler.GetStyleSheet(cancellationToken);
					// This stays empty for a new data source and is filled from the existing
					// adapter when one was preloaded.
					IReadOnlyDictionary<string, string> parameters = new Dictionary<string, string>();
					if (dataSourceLink != null)
					{
						parameters = webUIHandler.BuildParameters(dataSourceLink.DataAdapter, cts.Token);
					}

					// The handler script, the stylesheet and the parameters go back in a single
					// bundle under these keys.
					return new JsonBundle
					{
						["handler"] = script,
						["style"] = style,
						["parameters"] = parameters,
					}.AsReadResult();

				case "Callback":
					var callbackParameters = JsonSerializer.Deserialize<Dictionary<string, string>>(args);
					var result = webUIHandler.ExecuteCallback(callbackParameters, cts.Token);
					if (result == null)
					{
						return null;
					}
					return result.AsReadResult();

				default:
					throw ExceptionHelper.Argument("Unknown action: '{0}'.", method);
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The source is cancelled before it is disposed, so handler calls still running on
				// the token see the cancellation.
				cts.Cancel();
				cts.Dispose();
				if (registry != null)
				{
					registry.Unregister(this);
				}
			}

			base.Dispose(disposing);
		}

		private void OnConnectorDataSourceDone(IReadOnlyDictionary<string, string> parameters)
		{
			try
			{
				// CancellationToken.None means that Dispose cannot stop this build.
				DataAdapter connectorDataAdapter = webUIHandler.Build(parameters, CancellationToken.None);

				// A missing key counts as true, and otherwise only "True" in any case does. For
				// example, "false" gives false and no key gives true.
				bool useDatabaseCredentials = !parameters.TryGetValue("UseDatabaseCredentials", out string useDatabaseCredentialsValue) || bool.TrueString.Equals(useDatabaseCredentialsValue, StringComparison.OrdinalIgnoreCase);
				var authMethod = connectorDataAdapter.CompatibilityGetAuthenticationMethod(useDatabaseCredentials);
				var credentialsSettings = DataAdapterCredentialsSettings.Create(authMethod);
				var typeIdentifier = new DataAdapterTypeIdentifier(connectorId);

				dataSourceLink = new DataAccessDataSourceLink(
					connectorDataAdapter,
					typeIdentifier,
					credentialsSettings,
					adapterAliasName: null);

				// Credentials are derived only when a Password key exists. The basic and none
				// branches then index "Username", which throws if that key is absent. The token
				// branch reads the password as token JSON.
				if (parameters.TryGetValue("Password", out var password))
				{
					transientCredentials = authMethod
						.Handle<AdapterCredentials>(
							windows: null,
							basic: () => new BasicAdapterCredentials(parameters["Username"], password),
							none: () => new BasicAdapterCredentials(parameters["Username"], password),
							token: () => AdapterToken.FromJson(password));
				}

				OnClose(WebViewResult.Ok);
			}
			catch (DataAdapterException ex)
			{
				// On an adapter error, the client shows an error dialog titled with this view's
				// title, and the view then closes as canceled.
				var bundle = new JsonBundle();
				bundle["Message"] = ex.Error.GetShortDisplayMessage();
				bundle["Details"] = ex.Error.GetDetailedError();
				string errorDialogScript = Localization.FormatInvariant("Elteno.Framework.ErrorDialog.show({0}, {1});",
					JsonSerializer.Serialize((object)title),
					JsonSerializer.Serialize((object)bundle));
				Update(errorDialogScript);
				OnClose(WebViewResult.Cancel);
			}
		}

		private void OnClose(WebViewResult result)
		{
			// The client is told the outcome first, and then subscribers receive Close.
			if (result == WebViewResult.Ok)
			{
				Update("Elteno.Data.Access.ConnectorDataSource.onConfirmed();");
			}
			else
			{
				Update("Elteno.Data.Access.ConnectorDataSource.onCanceled();");
			}
			if (Close != null)
			{
				Close(this, new EventArgs<WebViewResult>(result));
			}
		}
	}
}
