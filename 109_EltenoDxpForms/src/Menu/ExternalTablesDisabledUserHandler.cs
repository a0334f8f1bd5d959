/*
 * Base for menu actions that need at least one non-external table in the open document. Subclasses
 * supply the action through Invoke and may add extra enable conditions through IsEnabledCore.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Forms.Menu {
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal abstract class ExternalTablesDisabledUserHandler : UserActionHandlerBase {
		readonly AnalysisApplication mainApp;

		protected ExternalTablesDisabledUserHandler(IServiceProvider serviceProvider) {
			// Looked up once here and reused by both the enable check and the action.
			mainApp = serviceProvider.GetService<AnalysisApplication>();
		}

		protected abstract void Invoke(AnalysisApplication mainApp);

		protected override bool IsEnabledImpl {
			get {
				if (!IsEnabledCore) {
					return false;
				}

				Document document = mainApp.Document;
				if (document is null) {
					return false;
				}
		
				// With tables of two external and one local, Any returns true; with only external
				// tables, the action stays disabled.
				DataTableCollection tables = document.Data.Tables;
				if (tables.Count > 0) {
					return tables.Any(table => !table.IsExternal);
				}
				return false;
			}
		}

		protected virtual bool IsEnabledCore { get { return true; } }

		protected override void HandleActionImpl(object sender, EventArgs e) {
			Invoke(mainApp);
		}
	}
}
