using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
    /// <summary>
    /// The base class for the PlotInteraction<typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The that extends from <see cref="Visualization"/>.</typeparam>
    internal abstract class PlotInteractionBase<T> where T : Visualization
    {
        protected PlotInteractionBase(T visualization, Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl)
        {
            // All three arguments are required, so members can read LivePlot, PickInfo and
            // FormattingControl without null checks.
            Robustness.ValidateArgumentNotNull("visualization", visualization);
            Robustness.ValidateArgumentNotNull("pickInfo", pickInfo);
            Robustness.ValidateArgumentNotNull("formattingWebControl", formattingWebControl);

            LivePlot = visualization;
            PickInfo = pickInfo;
            FormattingControl = formattingWebControl;
        }

        /// <summary>
        /// Gets the Formatting Control
        /// </summary>
        protected FormattingWebControl FormattingControl { get; private set; }

        /// <summary>
        /// Gets the live plot.
        /// </summary>
        protected T LivePlot { get; private set; }

        /// <summary>
        /// Gets the pick context.
        /// </summary>
        protected Plot2dPickInfo PickInfo { get; private set; }

        /// <summary>
        /// Gets the plot area of an interaction.
        /// </summary>
        protected IPlot2dArea PlotArea
        {
            // Null when the picked node is not a plot area, for example when a scale was clicked.
            get { return PickInfo.PickedNode as IPlot2dArea; }
        }

        /// <summary>
        /// Gets a scale of an interaction. Note that this is not always an actual scale, as it may be a superclass that is used in many interactions.
        /// </summary>
        protected Scale Scale
        {
            // Null unless the picked node is a Scale; most members check this before touching
            // scale settings.
            get { return PickInfo.PickedNode as Scale; }
        }

        /// <summary>
        /// Gets the scale axis of an interaction.
        /// </summary>
        protected ScaleAxis ScaleAxis
        {
            get
            {
                if (Scale == null)
                {
                    return null;
                }

                // The axis is found by walking up from the scale's context, so a scale that is not
                // under an axis gives null.
                return Scale.Context.GetAncestor<ScaleAxis>();
            }
        }

        /// <summary>
        /// Gets the ScaleAreaBase.
        /// </summary>
        private ScaleAreaBase ScaleAreaBase
        {
            get { return PickInfo.ScaleAreaBase; }
        }

        /// <summary>
        /// Subclasses get the first chance at the property; the common gridline, label and reverse
        /// handling runs only when ApplyChangesCore returns false.
        /// </summary>
        public void ApplyChanges(JsonBundle args)
        {
            string prop = args.GetString("property", null);

            if (ApplyChangesCore(prop, args))
            {
                return;
            }

            if (Scale != null)
            {
                if ("showGridlinesVertical".Equals(prop) || "showGridlinesHorizontal".Equals(prop))
                {
                    // Gridline visibility is stored per category key of the clicked scale area, so
                    // both gridline properties write the same entry; which name arrives depends on
                    // orientation.
                    CategoryKey key = PickInfo.ScaleAreaBase.CategoryKey;
                    // A missing "value" turns the setting off rather than leaving it unchanged.
                    Scale.IndexedShowGridlines[key] = args.GetBool("value", false);
                }
                else if ("showLabels".Equals(prop))
                {
                    Scale.ShowLabels = args.GetBool("value", false);
                }
            }

            if (ScaleAxis != null)
            {
                if ("reversed".Equals(prop))
                {
                    ScaleAxis.Reversed = args.GetBool("value", false);
                }
            }
        }

        /// <summary>
        /// Creates settings.
        /// </summary>
        public JsonBundle GetSettings()
        {
            // Subclass settings are added first, then the common keys, so a subclass that adds one
            // of those keys with Add may collide.
            JsonBundle bundle = new JsonBundle();

            // Let subclasses override this method and modify the bundle
            CreateSettingsCore(bundle);

            // Common
            bundle.Add("documentNodeId", LivePlot.DocumentNodeId);
            // A scale area takes precedence over a plot area when both could give an alignment.
            if (ScaleAreaBase != null)
            {
                bundle.Add("alignment", ScaleAreaBase.Alignment.ToString());
            }
            else if (PlotArea != null)
            {
                bundle.Add("alignment", PlotArea.Alignment.ToString());
            }

            if (Scale != null)
            {
                GetSettingsScale(bundle);
            }

            return bundle;
        }
        protected virtual bool ApplyChangesCore(string property, JsonBundle args)
        {
            return false;
        }

        protected virtual void CreateSettingsCore(JsonBundle bundle)
        {
            // No default implementation
        }

        protected void GetSettingsScale(JsonBundle bundle)
        {
            bundle.Add("typeName", "Scale");

            ScaleAxis scaleAxis = ScaleAxis;
            if (scaleAxis != null)
            {
                // Reversal is only reported for continuous axes, though ApplyChanges accepts it
                // for any axis.
                if (scaleAxis.AxisMode == AxisMode.Continuous)
                {
                    bundle.Add("reversed", scaleAxis.Reversed);
                }

                if (scaleAxis.AxisMode == AxisMode.Categorical)
                {
                    // With no scale area, the empty category key is used to look up gridlines.
                    CategoryKey key = ScaleAreaBase != null ? ScaleAreaBase.CategoryKey : CategoryKey.Empty;
                    bool showGridlines = Scale != null && Scale.IndexedShowGridlines[key];
                    bool isHorizontal = ScaleAreaBase != null && ScaleAreaBase.IsHorizontal;
                    // A horizontal scale area reports its gridlines as vertical and vice versa,
                    // matching the names ApplyChanges accepts.
                    bundle.Add(isHorizontal ? "showGridlinesVertical" : "showGridlinesHorizontal", showGridlines);
                }
            }
        }
    }
}
