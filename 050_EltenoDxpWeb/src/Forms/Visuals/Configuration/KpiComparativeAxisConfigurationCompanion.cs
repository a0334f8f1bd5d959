/*
 * Produces the formatting companion view for KPI comparative axis properties. It yields one
 * KpiAxisFormattingWebView when every property is a KpiComparativeAxisConfiguration, and nothing
 * otherwise.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal static class KpiComparativeAxisConfigurationCompanion
    {
        internal static IEnumerable<ICompanionWebView> Create(Elteno.Dxp.Application.Document document, ConfigurablePropertyWebView.VisualProperty[] properties)
        {
            // An empty properties array passes this check, and the view is then built with no
            // configurations.
            if (properties.Any(prop => !(prop.Property is KpiComparativeAxisConfiguration)))
            {
                yield break;
            }

            // OfType keeps only properties that are also KpiFormattingAxisConfiguration of
            // KpiComparativeAxis.
            var configs = properties
                .Select(prop => prop.Property)
                .OfType<KpiFormattingAxisConfiguration<KpiComparativeAxis>>()
                .ToArray();
            yield return new KpiAxisFormattingWebView<KpiComparativeAxis>(document, configs);
        }
    }
}
