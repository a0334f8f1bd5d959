/*
 * Turns a cell's formatted value into a link result: the shown text is the value itself, the href
 * comes from the settings' LinkTemplate with every "{$}" replaced by the value, and the tooltip
 * shows both when they differ.
 */
using System;
using Elteno.Dxp.Application.Extension;


namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    internal class LinkValueRenderer : ValueRenderer
    {
        internal LinkValueRenderer()
        {
        }

        protected override void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs renderingArgs, ValueRendererResult renderingResult)
        {
            // Settings of any other type leave the result empty, with no text, href or tooltip
            // set.
            if (!(rendererSettings is LinkValueRendererSettings) || renderingArgs.FormattedValue == null)
            {
                return;
            }

            string s = renderingArgs.FormattedValue;
            string url = s;
            if (!string.IsNullOrEmpty((rendererSettings as LinkValueRendererSettings).LinkTemplate))
            {
                // For example, template "id={$}" with value "42" gives href "id=42" and tooltip
                // "42" plus a line break plus "id=42".
                url = (rendererSettings as LinkValueRendererSettings).LinkTemplate.Replace("{$}", s);
            }

            renderingResult.SetText(s);
            renderingResult.SetHref(url);
            if (url != s)
            {
                renderingResult.SetTooltip(s + "\r\n" + url);
            }
            else
            {
                renderingResult.SetTooltip(url);
            }

        }
    }
}
