/*
 * Hosts one nested formatting dialog for axis configuration. A derived class calls
 * CreateFormattingWebView, which builds the dialog, adds it as a child and pushes its
 * initialization scripts to the client. When the dialog closes, its handler disposes it, detaches
 * it and clears the field. GetFormatter and SetFormatter pass through to the dialog only while it
 * is open; otherwise they return null or do nothing.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Web.Forms.Data;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal abstract class AxisFormattingWebView : NestingWebView<Document>, ICompanionWebView
    {
        protected AxisFormattingWebView(Document document) : base(document)
        {
        }

        public WebViewKey Key => WebViewKey.AxisFormatting;

        /// <summary>
        /// The open dialog, or null before creation and after the close handler runs.
        /// </summary>
        FormattingWebView<DocumentNode> formattingWebView;
        protected void CreateFormattingWebView(DocumentNode documentNode, EventHandler action, DataFormatterBase formatter, FormattingTypes formattingType, DataType dataType, List<Elteno.Dxp.Data.FormattingControl.FormatterKey> supportedFormatterTypes)
        {
            formattingWebView = FormattingWebView<DocumentNode>.CreateForOther(documentNode, action, formatter, formattingType, dataType, true, supportedFormatterTypes);
            ((IDialogWebView)formattingWebView).AssignOnClosedHandler(() =>
            {
                formattingWebView.Dispose();
                RemoveChild(formattingWebView);
                formattingWebView = null;
            });

            AddChild(formattingWebView);

            // The dialog reaches the client only through these scripts, sent once at creation.
            Update(formattingWebView.GetInitializationScripts());
        }

        /// <summary>
        /// Left empty: this view refreshes nothing itself, because its content comes from the
        /// nested dialog's initialization scripts.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        protected DataFormatterBase GetFormatter()
        {
            return formattingWebView?.Formatter;
        }

        protected void SetFormatter(DataFormatterBase formatter, FormattingTypes formattingType, DataType dataType)
        {
            formattingWebView?.SetFormatter(formatter, formattingType, dataType);
        }
    }
}
