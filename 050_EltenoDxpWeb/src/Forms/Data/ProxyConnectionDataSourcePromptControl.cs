/*
 * Hosts a connector's web UI in a compact prompt dialog and relays the client's calls to the
 * handler model. Load returns the handler's script and style sheet, Callback forwards parameters
 * to the handler, and ConnectorDataSourceDone builds the data source from the final parameters.
 * Build failures of the data adapter kind come back as an Error bundle instead of propagating.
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

namespace Elteno.Dxp.Web.Forms.Data {
	internal sealed class ProxyConnectionDataSourcePromptControl : PromptControl2 {
		private readonly WebUIHandlerViewModel model;

		public ProxyConnectionDataSourcePromptControl(WebUIHandlerViewModel model) {
			this.model = model;
		}

		public override string Title => this.model.Title;

		public override PromptDialogType DialogType => PromptDialogType.Compact;

		public override Size? InitialSize => new Size(900, 604);

		public override Size? MinSize => new Size(524, 450);

		public override void Initialize(Guid viewId, StringBuilder scriptBuilder) {
			scriptBuilder.AppendFormat("Elteno.Data.Access.ConnectorDataSource.show('{0}');", viewId);
		}

		/// <summary>
		/// Only Cancel has an effect; any other method name is ignored without error.
		/// </summary>
		public override void Modify(string method, string args) {
			if (method == "Cancel") {
				this.Update("Elteno.Data.Access.ConnectorDataSource.onCanceled();");
			}
		}

		public override object Read(string method, string args) {
			switch (method) {
				case "ConnectorDataSourceDone":
					var parameters = JsonSerializer.Deserialize<Dictionary<string, string>>(args);
					return OnConnectorDataSourceDone(parameters);
				case "Load":
					var webUIHandler = this.model.WebUIHandler;
					var script = webUIHandler.GetScript(CancellationToken.None);
					var style = webUIHandler.GetStyleSheet(CancellationToken.None);
					// Parameters always start as an empty dictionary.
					var settings = new JsonBundle {
						["handler"] = script,
						["style"] = style,
						["parameters"] = new Dictionary<string, string>(),
					};
					return settings;
				case "Callback":
					var callbackParameters = JsonSerializer.Deserialize<Dictionary<string, string>>(args);
					return this.model.WebUIHandler.ExecuteCallback(callbackParameters, CancellationToken.None);
				default:
					// Any action name other than the three handled above is rejected with an
					// argument exception.
					throw ExceptionHelper.Argument("Unknown action: '{0}'.", method);
			}
		}

		private JsonBundle OnConnectorDataSourceDone(IReadOnlyDictionary<string, string> parameters) {
			try {
				// An empty bundle signals success to the client.
				this.model.Build(parameters, CancellationToken.None);
				return new JsonBundle();
			} catch (DataAdapterException ex) {
				// The client receives a short message and a detailed error text under Message and
				// Details, nested in Error.
				var error = new JsonBundle {
					["Message"] = ex.Error.GetShortDisplayMessage(),
					["Details"] = ex.Error.GetDetailedError(),
				};
				var result = new JsonBundle {
					["Error"] = error,
				};
				return result;
			}
		}
	}
}
