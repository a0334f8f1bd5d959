/*
 * Hosts a connector's own web UI for defining a connection data source inside a compact prompt
 * dialog. The constructor asks the DataAccessClient for a WebUIHandler for the model's type id and
 * alias. The client then calls Load to get the handler script, style sheet and parameters built
 * from the current adapter model. It routes its own Callback calls through the handler and
 * finishes with ConnectorDataSourceDone. That step builds a view model from the submitted
 * parameters and replaces the wrapper's AdapterModel, or returns an error bundle when the adapter
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Web.Forms.Data
{
	internal class ConnectionDataSourcePromptControl : PromptControl2
	{
		private readonly ConnectionDataSourceModelWrapper model;
		private readonly WebUIHandler<DataAdapter> webUIHandler;

		public ConnectionDataSourcePromptControl(ConnectionDataSourceModelWrapper model)
		{
			this.model = model;
			var context = model.ExecutionContext;
			var dataAccessClient = context.GetService<DataAccessClient>();
			webUIHandler = dataAccessClient.CreateAdapterWebUIHandler(context, model.TypeId, model.AliasName);
		}

		public override string Title => model.Title;

		public override PromptDialogType DialogType => PromptDialogType.Compact;

		public override Size? InitialSize => new Size(900, 604);

		public override Size? MinSize => new Size(524, 450);

		public override void Initialize(Guid viewId, StringBuilder scriptBuilder)
		{
			scriptBuilder.AppendFormat("Elteno.Data.Access.ConnectorDataSource.show('{0}');", viewId);
		}

		public override void Modify(string method, string args)
		{
			// Only Cancel is handled; any other method is ignored.
			if (method == "Cancel")
				Update("Elteno.Data.Access.ConnectorDataSource.onCanceled();");
		}

		public override object Read(string method, string args)
		{
			// Every handler call here receives CancellationToken.None, so none of them can be
			// cancelled from this control.
			var cancellationToken = CancellationToken.None;
			switch (method)
			{
				case "ConnectorDataSourceDone":
					var parameters = JsonSerializer.Deserialize<Dictionary<string, string>>(args);
					return OnConnectorDataSourceDone(parameters);
				case "Load":
					var handler = webUIHandler.GetScript(cancellationToken);
					var style = webUIHandler.GetStyleSheet(cancellationToken);
					var paramsForScript = webUIHandler.BuildParameters(model.AdapterModel.Build(), cancellationToken);
					return new JsonBundle { ["handler"] = handler, ["style"] = style, ["parameters"] = paramsForScript };
				case "Callback":
					var p = JsonSerializer.Deserialize<Dictionary<string, string>>(args);
					return webUIHandler.ExecuteCallback(p, cancellationToken);
				default:
					// Unknown methods throw an argument exception naming the method.
					throw ExceptionHelper.Argument("Unknown action: '{0}'.", method);
			}
		}

		private JsonBundle OnConnectorDataSourceDone(IReadOnlyDictionary<string, string> parameters)
		{
			try
			{
				var viewInstanceModel = new WebUIHandlerViewModel(model.TypeId, model.AliasName, Title, webUIHandler);
				viewInstanceModel.Build(parameters, CancellationToken.None);
				// The adapter model is rebuilt from the new data source link with the transient
				// credentials; an empty bundle signals success.
				model.AdapterModel = viewInstanceModel.DataSourceLink.CreateViewModel(model.ExecutionContext, viewInstanceModel.TransientCredentials);
				return new JsonBundle();
			}
			catch (DataAdapterException ex)
			{
				// The client receives Error with Message and Details taken from the adapter error.
				var detailsJson = new JsonBundle { ["Message"] = ex.Error.GetShortDisplayMessage(), ["Details"] = ex.Error.GetDetailedError() };
				return new JsonBundle { ["Error"] = detailsJson };
			}
		}
	}
}
