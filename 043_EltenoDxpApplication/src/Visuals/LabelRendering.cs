/*
 * Builds the label-rendering settings for a scale axis: one item per axis expression, each with a
 * dropdown of renderer choices that carries the label image size and the image-from-URL dialog
 * state. A fixed sample value is used to check whether the current URL template is valid and
 * allowed.
 */
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals;

internal class LabelRendering
{
    internal static LabelRenderingSettings? GetLabelRenderingSettings(ScaleAxis scaleAxis, IEnumerable<TypeIdentifier> availableValueRenderers)
    {
        // A continuous axis without axis-mode support gets no settings at all (null), while a
        // continuous axis that supports modes still gets settings but with the label hidden.
        if (!scaleAxis.Configuration.SupportsAxisModes && scaleAxis.AxisMode == AxisMode.Continuous)
        {
            return null;
        }

        var hideLabel = scaleAxis.Configuration.SupportsAxisModes && scaleAxis.AxisMode == AxisMode.Continuous;

        // Each axis expression's display name fills both text fields of its item, and its position
        // in the list selects which expression the dropdown describes.
        return new LabelRenderingSettings(scaleAxis.PlotExpression.AxisExpressions.Select((expr, index) =>
        new LabelRenderingItem(expr.GetDisplayName(null, false), expr.GetDisplayName(null, false), GetDropdownItems(scaleAxis, availableValueRenderers, index)))
        .ToArray(), hideLabel);
    }

    private static LabelRenderingDropdownItem[] GetDropdownItems(ScaleAxis scaleAxis, IEnumerable<TypeIdentifier> availableIdentifiers, int index)
    {
        // The adapter is pointed at one expression index, so the selected renderer and size values
        // below belong to that expression only.
        var adapter = new ScaleLabelsRendererSettingsAdapter(scaleAxis) { AxisExpressionIndex = index };
        var immutableWebLinkPreferences = scaleAxis.Context.GetService<IImmutablePreferences>();
        // Flattens every whitelist entry's patterns into allowed URLs; stays null when no
        // preferences service is registered.
        var allowedUrls = immutableWebLinkPreferences?.WhitelistForSecuritySensitiveUris.SelectMany(pattern => pattern.Patterns).Select(url => new AllowedUrl(url, url)).ToArray();

        // Null unless the current renderer settings are image-from-URL settings.
        var urlTemplate = (adapter.ValueRenderer as ImageFromUrlRendererSettings)?.UrlTemplate;
        var isImageFromUrl = adapter.SelectedValueRenderer.Name == "Elteno.ImageFromUrlRenderer";
        // All dropdown items share the same size and image-from-URL flag; only the identifier
        // equal to the selected renderer is marked selected.
        return availableIdentifiers.Select(identifier =>
           new LabelRenderingDropdownItem(identifier.Name, identifier.DisplayName,
           new LabelSize(adapter.LabelImageSizeMinimum, adapter.LabelImageSizeMaximum, adapter.LabelImageSize),
           GetImageFromUrlDialogSettings(identifier), isImageFromUrl, identifier == adapter.SelectedValueRenderer)).ToArray();

        ImageFromUrlDialogSettings GetImageFromUrlDialogSettings(TypeIdentifier identifier) =>
            new(identifier.DisplayName,
            allowedUrls,
            urlTemplate,
            IsUrlTemplateValid());

        // Runs the template check with fixed sample arguments; it is re-evaluated for each
        // identifier.
        bool IsUrlTemplateValid()
        {
            var args = new ValueRendererArgs(50, 50, new DataValueProperties(string.Empty, DataType.Integer), DataValue.Create(7), "7");

            return ImageFromUrlRenderer.IsUrlTemplateValidAndAllowed(urlTemplate, args, immutableWebLinkPreferences, out _, out _);
        }
    }
}
