/*
 * Reads, writes and watches the expression of one named axis of a mod visualization. The name
 * "Color" resolves to the visualization's color axis when that exists; any other name, or "Color"
 * with no color axis, is looked up among the mod axes. Create checks up front that the axis
 * exists, and GetTrigger, Modify and Read each repeat the same lookup and throw if it no longer
 * resolves.
 */
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Mods
{
    /// <summary>
    /// Communications for axes of a mod visualization.
    /// </summary>
    internal class ModAxisQueryContext : ModQueryContext
    {
        /// <summary>
        /// Compared ordinally before the mod-axis lookup, so while ColorAxis is non-null a mod axis
        /// named "Color" is never reached.
        /// </summary>
        private const string ColorAxis = "Color";

        private readonly string axisName;
        private readonly ModVisualization modVisualization;

        /// <summary>
        /// Private, so every instance comes through Create and its existence check.
        /// </summary>
        private ModAxisQueryContext(ModVisualization context, string axisName)
        {
            this.modVisualization = context;
            this.axisName = axisName;
        }

        public static ModAxisQueryContext Create(ModVisualization context, string axisName)
        {
            // When ColorAxis is null, "Color" falls through to TryGetModAxis like any other name.
            if ((ColorAxis.EqualsOrdinal(axisName) && context.ColorAxis != null) || context.TryGetModAxis(axisName, out var axis))
                return new ModAxisQueryContext(context, axisName);
            throw ExceptionHelper.InvalidOperation($"Axis '{axisName}' does not exist.");
        }

        public override Trigger GetTrigger()
        {
            if (ColorAxis.EqualsOrdinal(axisName) && modVisualization.ColorAxis != null)
            {
                // The trigger fires only on changes to the axis Expression property.
                return Trigger.CreatePropertyTrigger(modVisualization.ColorAxis, Axis.PropertyNames.Expression);
            }
            if (modVisualization.TryGetModAxis(axisName, out var axis))
            {
                return Trigger.CreatePropertyTrigger(axis, Axis.PropertyNames.Expression);
            }
            throw ExceptionHelper.InvalidOperation($"Axis '{axisName}' does not exist.");
        }

        public override void Modify(JsonBundle args)
        {
            // The value is assigned as given, with no check here.
            var value = args.GetString("value");
            if (ColorAxis.EqualsOrdinal(axisName) && modVisualization.ColorAxis != null)
            {
                modVisualization.ColorAxis.Expression = value;
            }
            else if(modVisualization.TryGetModAxis(axisName, out var axis))
            {
                axis.Expression = value;
            }
            else
            {
                throw ExceptionHelper.InvalidOperation($"Axis '{axisName}' does not exist.");
            }
        }

        public override JsonBundle Read()
        {
            if (ColorAxis.EqualsOrdinal(axisName) && modVisualization.ColorAxis != null)
            {
                // Both branches serialize the resolved axis through ModAxis.ToBundle.
                return ModAxis.ToBundle(modVisualization.ColorAxis);
            }
            else if (modVisualization.TryGetModAxis(axisName, out var axis))
            {
                return ModAxis.ToBundle(axis);
            }
            throw ExceptionHelper.InvalidOperation($"Axis '{axisName}' does not exist.");
        }
    }
}
