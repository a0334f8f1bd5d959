/*
 * Produces the formatting companion view for KPI Y axis properties. It yields one
 * KpiAxisFormattingWebView when every property is a KpiYAxisConfiguration, and nothing otherwise.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal static class KpiYAxisConfigurationCompanions
    {
        internal static IEnumerable<ICompanionWebView> Create(Document document, ConfigurablePropertyWebView.VisualProperty[] properties)
        {
            // An empty properties array passes this check, and the view is then built with no
            // configurations.
            if (properties.Any(prop => !(prop.Property is KpiYAxisConfiguration)))
            {
                yield break;
            }

            // OfType keeps only properties that are also KpiFormattingAxisConfiguration of
            // KpiYAxis.
            var configs = properties
                .Select(prop => prop.Property)
                .OfType<KpiFormattingAxisConfiguration<KpiYAxis>>()
                .ToArray();
            yield return new KpiAxisFormattingWebView<KpiYAxis>(document, configs);
        }
    }
}
