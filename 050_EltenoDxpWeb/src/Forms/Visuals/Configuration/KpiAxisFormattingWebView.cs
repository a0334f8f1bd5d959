/*
 * Formatting web view shared by several KPI axis configurations of one axis type. The constructor
 * points each configuration's formatter getter and setter at this view's methods.
 * ShowFormattingDialog finds the configuration whose node matches the requested id and opens its
 * formatting dialog over all the configurations' axes together. Every other modify call goes to
 * the base view.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Typed;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal class KpiAxisFormattingWebView<TAxis> : AxisFormattingWebView
        where TAxis : Axis, IFormattingAxis, IFormattingHost
    {
        private readonly KpiFormattingAxisConfiguration<TAxis>[] valueAxisConfigurations;

        public KpiAxisFormattingWebView(Document document, KpiFormattingAxisConfiguration<TAxis>[] valueAxisConfigurations) : base(document)
        {
            this.valueAxisConfigurations = valueAxisConfigurations;

            // After this loop, reading or setting a formatter through any configuration goes
            // through this view's GetFormatter and SetFormatter.
            this.valueAxisConfigurations.ForEach(conf =>
            {
                conf.GetFormatter = GetFormatter;
                conf.SetFormatter = SetFormatter;
            });
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            if (method == "ShowFormattingDialog")
            {
                ShowFormattingSettings showFormattingSettings = ShowFormattingSettings.FromJson(args);
                // First throws InvalidOperationException when no configuration has the requested
                // node id.
                var selectedConfiguration = valueAxisConfigurations.First( configuration => configuration.Node.DocumentNodeId == showFormattingSettings.NodeId );
                var axes = valueAxisConfigurations.Select( valueAxisConfiguration => valueAxisConfiguration.Axis ).ToArray();
                // No dialog opens when the configuration has no formatting node. The dialog gets
                // every configuration's axis, not only the selected one.
                selectedConfiguration.GetFormattingNode()?.ShowFormattingDialog( CreateFormattingWebView, GetFormatter, CategoryKey.Empty, axes.Cast<IFormattingAxis>().ToArray() );
            }
            else
            {
                base.InvokeModifyImpl(method, args);
            }
        }
    }
}
