/*
 * Reports and sets gridline visibility for an XY visualization's X and Y axes. Get builds one X
 * entry and then either a single Y entry or, when the Y axis uses dual scales, separate near and
 * far entries. Each entry records whether gridlines are shown and whether the axis counts as
 * continuous, and only the Y entries also carry the transposed flag. The trigger watches the
 * scales' gridline and label flags, the axis modes, Y individual scaling and the transposed data.
 * Each of the four setters writes one flag.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Gridlines {
    internal sealed class XyPlotGridlinesConfiguration<T> : GridlineConfiguration<T> where T : Visualization, IXyAxes {
        private XyPlotGridlinesConfiguration(T visualization) : base(visualization) { }

        public static XyPlotGridlinesConfiguration<T> Create(T visualization) =>
            new XyPlotGridlinesConfiguration<T>(visualization);

        public override GridlineSettings Get(T visualizationSnapshot) {
            var yScale = visualizationSnapshot.YAxis.Scale;
            var xScale = visualizationSnapshot.XAxis.Scale;
            // X counts as continuous only when its scale hides labels and its expression is
            // continuous, so a continuous expression with labels shown gives false.
            var isXContinuous = !xScale.ShowLabels && visualizationSnapshot.XAxis.PlotExpression.IsContinuous;
            var gridlines = new List<Gridline> { ConfigurationExtensions.Create(GridlineType.X, xScale.ShowGridlines, isXContinuous) };
            var isYContinuous = visualizationSnapshot.YAxis.PlotExpression.IsContinuous;

            // With dual scales, labels and gridlines are read per dock through the indexed maps
            // keyed by ScaleDock.Near and ScaleDock.Far. The expression's continuity is shared by
            // both docks.
            if (visualizationSnapshot.YAxis.IsDualScalesEnabled) {
                var isYNearContinuous = !yScale.IndexedShowLabels[new CategoryKey(ScaleDock.Near)] && isYContinuous;
                var isYFarContinuous = !yScale.IndexedShowLabels[new CategoryKey(ScaleDock.Far)] && isYContinuous;
                gridlines.Add(ConfigurationExtensions.Create(GridlineType.YNear, yScale.IndexedShowGridlines[new CategoryKey(ScaleDock.Near)], isYNearContinuous, GetTransposedData(visualizationSnapshot).Transposed));
                gridlines.Add(ConfigurationExtensions.Create(GridlineType.YFar, yScale.IndexedShowGridlines[new CategoryKey(ScaleDock.Far)], isYFarContinuous, GetTransposedData(visualizationSnapshot).Transposed));
            } else {
                var isYContinuousIndividual = !yScale.ShowLabels && isYContinuous;
                gridlines.Add(ConfigurationExtensions.Create(GridlineType.Y, yScale.ShowGridlines, isYContinuousIndividual, GetTransposedData(visualizationSnapshot).Transposed));
            }

            return new GridlineSettings(gridlines.ToArray());
        }

        public override Trigger GetOnChangeTrigger() =>
            Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Node.XAxis.Scale, ScaleBase.PropertyNames.ShowGridlines,
                    ScaleBase.PropertyNames.ShowLabels),
                Trigger.CreatePropertyTrigger(Node.XAxis, Axis.PropertyNames.AxisMode),
                Trigger.CreatePropertyTrigger(Node.YAxis.Scale, ScaleBase.PropertyNames.ShowGridlines,
                    ScaleBase.PropertyNames.ShowLabels),
                Trigger.CreatePropertyTrigger(Node.YAxis, ScaleAxisBase.PropertyNames.IndividualScaling, ScaleAxisBase.PropertyNames.IndividualScalingMode, Axis.PropertyNames.AxisMode),
                GetTransposedData(Node).Trigger);

        /// <summary>
        /// SetX and SetY write the scale-wide flag. SetYNear and SetYFar write the per-dock values
        /// that match the entries Get builds in dual-scale mode.
        /// </summary>
        public override void SetX(bool isEnabled) => Node.XAxis.Scale.ShowGridlines = isEnabled;

        public override void SetY(bool isEnabled) => Node.YAxis.Scale.ShowGridlines = isEnabled;

        public override void SetYFar(bool isEnabled) => Node.YAxis.Scale.SetShowGridlines(new CategoryKey(ScaleDock.Far), isEnabled);

        public override void SetYNear(bool isEnabled) => Node.YAxis.Scale.SetShowGridlines(new CategoryKey(ScaleDock.Near), isEnabled);
    }
}
