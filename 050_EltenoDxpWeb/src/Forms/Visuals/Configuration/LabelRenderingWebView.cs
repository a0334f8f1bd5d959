/*
 * Companion web view that tells the client whether an image URL template is valid and allowed. It
 * checks the template against a fixed sample integer value together with the document's immutable
 * preferences. It names no initialization function, does nothing on update, and exposes the key it
 * was given as its companion key.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Web.Typed;
using System;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal class LabelRenderingWebView: TypedWebView<Document, LabelRenderingWebView.InitArgs>, ICompanionWebView
    {
        private readonly WebViewKey webViewKey;
        private readonly Document document;
        public LabelRenderingWebView(Document document, WebViewKey webViewKey) : base(document, false)
        {
            this.webViewKey = webViewKey;
            this.document = document;
        }

        public override InitArgs InitializationArg => new InitArgs(Id);

        public override string InitializationFunction => null;

        public WebViewKey Key => webViewKey;

        [Typed.Read]
        [Synchronized]
        public bool IsUrlValid(string urlTemplate)
        {
            // The sample argument carries the integer 7 with display text "7", so placeholders in
            // the template have a concrete value to expand.
            var arg = new ValueRendererArgs(50, 50,
                new DataValueProperties(string.Empty, DataType.Integer),
                DataValue.Create(7),
                "7");
            var preferences = document.GetService<IImmutablePreferences>();

            // Only the boolean result is returned; both out values are discarded.
            return ImageFromUrlRenderer.IsUrlTemplateValidAndAllowed(urlTemplate, arg, preferences, out _, out _);
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        public class InitArgs
        {
            public InitArgs(Guid id)
            {
                Id = id;
            }

            public Guid Id { get; set; }
        }
    }
}
