/*
 * Provides a hidden web control that lets the parent page run Python in the document. On content
 * initialization it installs executePython on the parent window; that function queues an Ajax
 * request carrying this control's Id, the "ExecutePython" action and the code. ApplyActionCore
 * receives that action and runs the code as IronPython 2.7, with the application, document and
 * active page, visual and table bound as variables.
 */
using System;
using System.Collections.Generic;
using System.Text;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms;

namespace Elteno.Dxp.Web.Forms.Framework {
	/// <summary>
	/// A scriptnode is a WebView with no visible content.
	/// It lets the parent page execute Python scripts in the document.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PythonScriptNode : WebControlBase {

		private static readonly ILog Log = LogManager.GetLogger(typeof(PythonScriptNode));

		private readonly Document document;

		public PythonScriptNode(Document document) {
			this.document = document;
		}

		protected override bool IsScriptNode {
			get { return true; }
		}

		protected override bool ApplyActionCore(string callbackIdentifier, string arguments) {
			// Script failures are logged together with the script text and not rethrown. The
			// method returns true so that the base class never sees this action.
			if ("ExecutePython".Equals(callbackIdentifier, StringComparison.Ordinal)) {
				var parameters = new Dictionary<string, object> {
					{ "Application", this.document.GetService<AnalysisApplication>() },
					{ "Document", this.document },
					{ "ActivePage", this.document.ActivePageReference },
					{ "ActiveVisual", this.document.ActiveVisualReference },
					{ "ActiveDataTable", this.document.ActiveDataTableReference },
				};
				try {
					document.ScriptManager.ExecuteScript(arguments, ScriptLanguage.IronPython27, parameters);
				}
				catch (Exception ex) {
					var logMsg = Localization.FormatInvariant("The python script '{0}' failed to execute.", arguments);
					Log.Error(logMsg, ex);
				}
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		protected override void GetContentInitializationScripts(ScriptChanges scripts) {
			base.GetContentInitializationScripts(scripts);

			var start = new StringBuilder();
			// The function is installed only when a parent window exists and exposes the elteno
			// object.
			start.Append("if(window.parent && window.parent.elteno) { ");
			start.Append("window.parent.elteno.webPlayer.executePython = function(code) {");
			start.AppendFormat("Ajax.enqueueRequest('{0}', 'ExecutePython', code);", Id);
			start.Append(" };");
			start.Append(" }");

			scripts.Add(new ScriptChange(start.ToString()));
		}
	}
}
