/*
 * Adds one named entry to an HTML tooltip from an asynchronous value renderer result. The
 * displaysImage flag fixed at construction picks the form: the name prefix followed by an embedded
 * image, or a name-and-text line built through TextPlotDetail with a limit of 100. Both paths
 * HTML-encode the text, and the caller's callback is hooked to the result's completion event.
 */
using System;
using System.Text;
using System.Web;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal class AsyncResultPlotDetail : IPlotDetail
    {
        private readonly string name;
        private readonly AsyncValueRendererResult asyncResult;
        private readonly bool displaysImage;

        public AsyncResultPlotDetail(string name, AsyncValueRendererResult asyncResult, bool displaysImage)
        {
            this.name = name;
            this.asyncResult = asyncResult;
            this.displaysImage = displaysImage;
        }

        public string Name
        {
            get { return this.name; }
        }

        public string FormatForDisplay()
        {
            // The name is cut by TextPlotDetail.TruncateString with a limit of 100; a null or
            // empty name gives no prefix at all.
            return string.IsNullOrEmpty(Name) ? string.Empty : Localization.Format("{0}: ", TextPlotDetail.TruncateString(Name, 100));
        }

        public void AppendToTooltip(StringBuilder tooltip, Action resultReadyCallback)
        {
            // The callback is added on every call, before the result is read below.
            this.asyncResult.CompletedCallback += resultReadyCallback;

            if (this.displaysImage)
            {
                tooltip.AppendFormat("{0}<br/>", HttpUtility.HtmlEncode(this.FormatForDisplay()));
                using (SfImage image = this.asyncResult.GetResultImage(null))
                {
                    string encodedImage = image.ToEmbeddedImageUrl(false);
                    tooltip.AppendFormat("<img src=\"{0}\" alt=\"Rendering image...\"/><br/>", encodedImage);
                }
            }
            else
            {
                string text = this.asyncResult.GetResultText();
                var textPlotDetail = new TextPlotDetail(this.Name, text, 100);
                tooltip.AppendFormat("{0}<br/>", HttpUtility.HtmlEncode(textPlotDetail.FormatForDisplay()));
            }
        }
    }
}
