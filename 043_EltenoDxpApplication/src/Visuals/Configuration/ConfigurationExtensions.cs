/*
 * Extension helpers that build gridline and zoom-slider configuration objects from their enum
 * types, read a ScaleAxis snapshot together with its ColorAxis service, and test whether a plot
 * expression is categorical.
 */
using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    static class ConfigurationExtensions
    {
        public static Gridline Create(this GridlineType gridlineType, bool isChecked, bool isDisabled = false, bool? isTransposed = null)
        {
            // isTransposed is always wrapped, so a null keeps the value out of the JSON while the
            // wrapper itself is still passed to Gridline.
            return new Gridline(gridlineType, new IgnoreObjectValueType<bool>(isTransposed), isChecked, isDisabled);
        }

        public static ZoomSlider Create(this AxisType zoomType, bool isEnabled)
        {
            return new ZoomSlider(zoomType, isEnabled);
        }

        public static TResult Read<TResult>(this StreamingSnapshotResult<ScaleAxis, System.Collections.Generic.List<CategoryKey>> streamingSnapshotResult, Func<ColorAxis, ScaleAxis, TResult> func)
        {
            // result stays default(TResult) in three cases: the snapshot is null, the axis context
            // has no ColorAxis service, or Read does not invoke the callback. Callers cannot tell
            // these cases apart from a func that returned the default.
            TResult result = default(TResult);
            streamingSnapshotResult?.Read(axis =>
            {
                var colorAxis = axis.Context.GetService<ColorAxis>();
                if (colorAxis == null)
                {
                    return;
                }
                result = func(colorAxis, axis);
            });
            return result;
        }

        /// <summary>
        /// Gets whether <paramref name="expression"/> is a valid, non-empty axis expression whose
        /// parts are all categorical.
        /// </summary>
        public static bool IsCategorical(this string expression)
        {
            // The expression is parsed with a null DocumentNode. An empty parse gives false;
            // otherwise every axis expression must be categorical.
            var parsed = Elteno.Dxp.Data.Expressions.PlotExpressionParsed.Create(expression, (DocumentNode)null);
            return !parsed.IsEmpty && parsed.AxisExpressions.All(axisExpression => axisExpression.IsCategorical);
        }
    }
}
