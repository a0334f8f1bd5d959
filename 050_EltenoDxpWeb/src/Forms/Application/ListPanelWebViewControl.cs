using System;
using System.Text;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Forms.Visuals;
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
            // Only the ReadWrite access mode counts as writable, so a new or unknown mode
            // grants no edit rights. The value is read once here and is not refreshed if the
            // portfolio's mode changes later.
            this.hasWriteAccess = portfolioController.AccessMode == Elteno.Dxp.Application.Portfolio.Model.PortfolioAccessMode.ReadWrite;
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
