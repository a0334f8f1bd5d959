/*
 * Exposes the default and empty colors of the color axis coloring as HTML color strings and writes
 * them back. Get reads both colors, and Set converts each non-null string back to a Color. Both
 * use the base class's Node rather than a stored field.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
    internal class FixedColorsConfiguration : ConfigurableProperty<Visualization, FixedColorsSettings>
    {
        public FixedColorsConfiguration(Visualization visualization)
            : base(visualization)
        {
        }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.FixedColors;

        internal static FixedColorsConfiguration Create(Visualization visualization)
        {
            return new FixedColorsConfiguration(visualization);
        }

        /// <summary>
        /// Both colors are always sent, converted to HTML strings.
        /// </summary>
        public override FixedColorsSettings Get(Visualization visualization)
        {
            ColorAxis colorAxis = ((IColorAxis)visualization).ColorAxis;
            string emptyColor = ColorTranslator.ToHtml(colorAxis.Coloring.EmptyColor);
            return new FixedColorsSettings(
                ColorTranslator.ToHtml(colorAxis.Coloring.DefaultColor), emptyColor);
        }

        public override Trigger GetOnChangeTrigger()
        {
            return ((IColorAxis)Node).ColorAxis.Coloring.PropertyPageAppearanceTrigger;
        }

        public override IEnumerable<string> GetSearchStrings(Visualization modelSnapshot)
        {
            yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
            yield return Resources.VisualizationPropertiesPanel_FixedColor_Header;
        }

        /// <summary>
        /// A null field leaves its color unchanged. A string that ColorTranslator cannot parse
        /// throws.
        /// </summary>
        public override (FixedColorsSettings, bool) Set(FixedColorsSettings settings)
        {
            ColorAxis colorAxis = ((IColorAxis)Node).ColorAxis;
            if (settings.EmptyColor != null)
            {
                colorAxis.Coloring.EmptyColor = ColorTranslator.FromHtml(settings.EmptyColor);
            }

            if (settings.DefaultColor != null)
            {
                colorAxis.Coloring.DefaultColor = ColorTranslator.FromHtml(settings.DefaultColor);
            }

            // The second element is always false.
            return (settings, false);
        }
    }
}
