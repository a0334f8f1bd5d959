using System;
using System.Text;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application
{
    [DoNotUseOutsideAssembly]
    internal sealed class ListPanelWebViewControl : WebViewControl<PortfolioPanel, ListPanelWebView>
    {
        private readonly bool hasWriteAccess;

        public ListPanelWebViewControl(PortfolioPanel listPanel)
            : base(listPanel)
        {
            PortfolioController portfolioController = listPanel.Context.GetService<PortfolioService>().GetPortfolioController();
            // Any access mode other than Readable counts as writable, so a new or unknown mode
            // grants edit rights. The value is read once here and is not refreshed if the
            // portfolio's mode changes later.
            this.hasWriteAccess = portfolioController.AccessMode != Elteno.Dxp.Application.Portfolio.Model.PortfolioAccessMode.Readable;
        }

        #region WebViewControl overrides

        protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
        {
            base.GetContentInitializationScripts(scriptBuilder);
            // bool.ToString() yields "True"/"False"; lowering it makes a valid JavaScript boolean
            // literal, which is written unquoted unlike the two ids.
            scriptBuilder.AppendFormat("Elteno.Application.ListPanel.initialize('{0}','{1}', {2});", Id, View.Id, this.hasWriteAccess.ToString().ToLower());
        }

        #endregion
    }
}
