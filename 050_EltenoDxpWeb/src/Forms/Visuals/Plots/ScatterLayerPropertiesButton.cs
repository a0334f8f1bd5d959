/*
 * Turns a scatter layer's settings into a JSON bundle of named values for the web client, and
 * writes named values sent back by the client onto the same layer. CreateSettings fills the
 * bundle, and ApplyAction accepts most of the same key names as callback identifiers, parsing the
 * argument string back into the layer property. Two keys, MaxNumberOfLabelsUpperLimit and
 * ReverseDrawingOrderEnabled, are only sent to the client and have no matching callback.
 * GetDefaultShapeBundle supplies both the DefaultShape entry and the shape numbers that the
 * DefaultShape callback later parses.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// Plot layer specific helper class that handles the scatter layer properties button.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class ScatterLayerPropertiesButton
    {
        internal static void CreateSettings(JsonBundle bundle, ScatterLayer scatterLayer)
        {
            // Each key written here is read back by the branch in ApplyAction with the same
            // identifier, so renaming a key on one side breaks that round trip.
            bundle["XJitter"] = scatterLayer.XJitter;
            bundle["YJitter"] = scatterLayer.YJitter;
            bundle["MarkerSize"] = scatterLayer.MarkerSize;
            bundle["DefaultShape"] = GetDefaultShapeBundle(scatterLayer.ShapeAxis);
            bundle["LabelBy"] = scatterLayer.LabelColumn.Expression;
            bundle["LabelVisibility"] = scatterLayer.LabelVisibility.ToString();
            bundle["MaxNumberOfLabels"] = scatterLayer.MaxNumberOfLabels;
            // Upper limit is 3000 when the toggle is on and 200 otherwise. It is only reported to
            // the client: ApplyAction stores MaxNumberOfLabels without comparing it to this limit.
            bundle["MaxNumberOfLabelsUpperLimit"] = FeatureToggles.ScatterLayerNoLimitOnNumberOfLabels ? 3000 : 200;
            // Only Center reports true. ApplyAction maps false to Auto, so any other layout
            // becomes Auto once the client sends false.
            bundle["CenterLabels"] = scatterLayer.MarkerLabelLayout == MarkerLabelLayout.Center;
            bundle["ShowEmptyLabels"] = scatterLayer.ShowEmptyLabels;
            // Sent as one of two strings rather than a bool. ApplyAction tests for the exact
            // string "UseMarkerColor", so any other value, including "UseCustomColor", turns the
            // setting off.
            bundle["UseMarkerColor"] = scatterLayer.LineConnection.UseMarkerColor ? "UseMarkerColor" : "UseCustomColor";
            bundle["IsBackground"] = scatterLayer.LineConnection.IsBackground;
            // Rounds half up to an integer for the client, e.g. 2.5 + 0.5 = 3.0 gives 3 and 2.4 +
            // 0.5 = 2.9 gives 2. The stored float may therefore differ from the value shown.
            bundle["LineConnectionWidth"] = (int)(scatterLayer.LineConnection.Width + 0.5);
            bundle["ShowArrows"] = scatterLayer.LineConnection.ShowArrows;
            bundle["LineConnectionColor"] = ColorTranslator.ConvertToJavaScriptColor(scatterLayer.LineConnection.Color);

            var drawingOrderAxis = scatterLayer.DrawingOrderAxis;
            bundle["ReverseDrawingOrder"] = drawingOrderAxis.Reversed;
            // Reversing is offered only when the drawing order expression is valid and non-empty.
            // The Reversed flag itself is still reported in either case.
            bundle["ReverseDrawingOrderEnabled"] = drawingOrderAxis.PlotExpression.IsValid && !drawingOrderAxis.PlotExpression.IsEmpty;
        }

        /// <summary>
        /// Matches the identifier ordinally and case-sensitively. Returns true whenever the
        /// identifier is recognised, even when a TryParse branch rejects the argument and changes
        /// nothing. Returns false only for unknown identifiers.
        /// </summary>
        internal static bool ApplyAction(string callbackIdentifier, string arguments, ScatterLayer scatterLayer)
        {
            if ("XJitter".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Parse uses the invariant culture, so "0.5" is expected. A non-numeric argument
                // makes Parse throw, unlike the TryParse branches, which silently keep the old
                // value.
                scatterLayer.XJitter = double.Parse(arguments, CultureInfo.InvariantCulture);
                return true;
            }
            if ("YJitter".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                scatterLayer.YJitter = double.Parse(arguments, CultureInfo.InvariantCulture);
                return true;
            }
            if ("MarkerSize".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                scatterLayer.MarkerSize = float.Parse(arguments, CultureInfo.InvariantCulture);
                return true;
            }
            if ("LabelBy".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                scatterLayer.LabelColumn.Expression = arguments;
                return true;
            }
            if ("LabelVisibility".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                LabelVisibility visiblity;
                // Enum.TryParse accepts member names case-sensitively and also numeric strings. A
                // failed parse leaves the visibility unchanged.
                if (Enum.TryParse(arguments, out visiblity))
                {
                    scatterLayer.LabelVisibility = visiblity;
                }
                return true;
            }
            if ("MaxNumberOfLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                int maxNumber;
                if (int.TryParse(arguments, out maxNumber))
                {
                    scatterLayer.MaxNumberOfLabels = maxNumber;
                }
                return true;
            }
            if ("CenterLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                bool centered;
                if (bool.TryParse(arguments, out centered))
                {
                    scatterLayer.MarkerLabelLayout = centered ? MarkerLabelLayout.Center : MarkerLabelLayout.Auto;
                }
                return true;
            }
            if ("ShowEmptyLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                bool showEmptyLabels;
                if (bool.TryParse(arguments, out showEmptyLabels))
                {
                    scatterLayer.ShowEmptyLabels = showEmptyLabels;
                }
                return true;
            }
            if ("UseMarkerColor".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Exact string comparison against the value CreateSettings sends; a null or
                // unrecognised argument gives false.
                scatterLayer.LineConnection.UseMarkerColor = arguments == "UseMarkerColor";
                return true;
            }
            if ("IsBackground".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                bool isBackground;
                if (bool.TryParse(arguments, out isBackground))
                {
                    scatterLayer.LineConnection.IsBackground = isBackground;
                }
                return true;
            }
            if ("ShowArrows".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                bool showArrows;
                if (bool.TryParse(arguments, out showArrows))
                {
                    scatterLayer.LineConnection.ShowArrows = showArrows;
                }
                return true;
            }
            if ("LineConnectionWidth".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Stored as a float, although CreateSettings reports it rounded to an int.
                scatterLayer.LineConnection.Width = float.Parse(arguments, CultureInfo.InvariantCulture);
                return true;
            }
            if ("LineConnectionColor".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // The counterpart of ConvertToJavaScriptColor in CreateSettings. FromHtml accepts
                // "#RRGGBB" strings and known color names.
                scatterLayer.LineConnection.Color = System.Drawing.ColorTranslator.FromHtml(arguments);
                return true;
            }
            if ("DefaultShape".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // The argument is the integer MarkerType value, the same number as the middle
                // field of the "current" string built by GetDefaultShapeBundle. The cast does not
                // check that the number is a defined MarkerType.
                scatterLayer.ShapeAxis.DefaultShape = new MarkerShape(
                    (MarkerType)Convert.ToInt32(arguments, CultureInfo.InvariantCulture));
                return true;
            }

            if ("ReverseDrawingOrder".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                bool reverse;
                if (bool.TryParse(arguments, out reverse))
                {
                    scatterLayer.DrawingOrderAxis.Reversed = reverse;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds "current" as "color|type|url" from the neutral marker color, the integer marker
        /// type and its marker URL. For example, a type value of 3 gives "&lt;css
        /// color&gt;|3|&lt;url&gt;". Also builds "palette" as the list of selectable shapes.
        /// </summary>
        internal static JsonBundle GetDefaultShapeBundle(ShapeAxis shapeAxis)
        {
            MarkerType currentType = shapeAxis.DefaultShape.MarkerType;
            var bundle = new JsonBundle
            {
                ["current"] = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}|{1}|{2}",
                    ColorPalette.NeutralMarkerColor.ToCssColor(),
                    (int)currentType,
                    Dxp.Application.Visuals.Components.LegendShapeUtilities.GetMarkerUrl(currentType))
            };
            List<JsonBundle> shapes = new List<JsonBundle>();
            // Adds one bundle per shape of the default palette, in palette order.
            MarkerShapePalette.Default.Shapes.ToList().ForEach(marker => shapes.Add(Dxp.Application.Visuals.Components.LegendShapeUtilities.GetMarkerBundle(marker)));
            bundle["palette"] = shapes;
            return bundle;
        }
    }
}
