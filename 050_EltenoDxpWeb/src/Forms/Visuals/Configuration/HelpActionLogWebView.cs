/*
 * Logs help popout events sent from the client. Initialization passes this view's id to the client
 * script, and a "Log" modify call is parsed from JSON and recorded as a HelpPopout action.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using System;
using System.Text;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal class HelpActionLogWebView : NonDocumentWebView
    {
        public HelpActionLogWebView(IServiceProvider provider) : base(provider) { }

        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            scriptBuilder.AppendFormat("Elteno.Visuals.Configuration.HelpActionLogging.initialize('{0}');", Id);
        }

        /// <summary>
        /// Any method name other than "Log" is ignored.
        /// </summary>
        protected override void InvokeModifyCore(string method, string args)
        {
            if (method.EqualsOrdinal("Log"))
            {
                var logArgs = HelpActionLog.FromJson(args);
                var identifier = logArgs.Identifier;
                // The detail text joins the node type ids without duplicates, then adds the
                // invariant name and tooltip id. The tooltip id and the event type are also passed
                // as separate arguments.
                AnalysisApplication.LogAction(AnalysisAction.HelpPopout, true, 
                    $"{Internal.StringExtensions.JoinWithoutDuplicates(identifier.NodeTypeIds, ", ")} - {identifier.InvariantName} - {identifier.TooltipId}",
                    identifier.TooltipId, 
                    logArgs.EventType.ToString());
            }
        }
    }
}
