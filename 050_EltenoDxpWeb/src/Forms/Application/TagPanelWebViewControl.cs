/*
 * Hosts the tag panel's web view as a control. After the base content scripts, it appends a client
 * initialize call with this control's Id and then its view's Id as quoted arguments.
 */
namespace Elteno.Dxp.Web.Forms.Application
{
    using System.Text;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Web.Forms.Visuals.Plots;
    using Elteno.Dxp.Web.Forms.Visuals;

    [DoNotUseOutsideAssembly]
    internal sealed class TagPanelWebViewControl : WebViewControl<TagPanel, TagPanelWebView>
    {
        public TagPanelWebViewControl(TagPanel tagPanel)
            : base(tagPanel)
        {
        }

        protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
        {
            base.GetContentInitializationScripts(scriptBuilder);
            scriptBuilder.AppendFormat("Elteno.Application.TagPanel.initialize('{0}','{1}');", Id, View.Id);
        }
    }
}
