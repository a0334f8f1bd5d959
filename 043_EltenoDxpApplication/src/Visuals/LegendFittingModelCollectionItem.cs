/*
 * Builds the legend section for enabled fitting models. For each model, every fit result that has
 * entries adds a line sub item per visible curve and a shape sub item per visible point, headed by
 * a "Name:" caption. OnGetPreferredSize and OnRender rebuild the box tree through
 * CreateSubItemSectionRender, while the client path takes the group from CreateSubItemSection
 * directly. Within one model, repeated entries are suppressed by a text key built from the
 * description, the color and the line style or marker type. The item has content when any model is
 * enabled. Its content trigger combines changes to model names with the visualization's render
 * trigger and is declared once through a static ReferenceTriggerDeclarer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// An item in the legend that shows the visible curves and points of the enabled fitting models.
    /// </summary>
    [Serializable, ApiVersion("2.1.0"), PersistenceVersion(3, 0)]
    public sealed class LegendFittingModelCollectionItem : LegendItem, IClientRenderedLegendItem
    {
        /// <summary>
        /// The collection is looked up from the context on every access rather than stored.
        /// </summary>
        private FittingModelCollection FittingModels
        {
            get { return Context.GetAncestor<FittingModelCollection>(); }
        }

        [DoNotUseOutsideAssembly]
        internal LegendFittingModelCollectionItem(bool visible)
            : base(visible)
        { }

        /// <summary>
        /// Gets the name of the legend item
        /// </summary>
        public override string Title
        {
            get
            {
                return Resources.FittingModelLegendItem;
            }
        }

        internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
        {
            return new LegendViewContext<RenderedLabel>(markerSizeState);
        }

        internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
        {
            // Height is the section's preferred outer height, and the proposed width passes
            // through unchanged.
            var subItemSection = CreateSubItemSectionRender(itemBox);
            int contentHeight = subItemSection.GetPreferredOuterSize(proposedSize).Height;
            return new Size(proposedSize.Width, contentHeight);
        }

        internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
        {
            var subItemSection = CreateSubItemSectionRender(itemBox);

            if(subItemSection == null)
            {
                return;
            }

            // Placement and drawing of the section are delegated to
            // LegendShapeUtilities.RenderSubItemSection.
            LegendShapeUtilities.RenderSubItemSection(viewContext, graphics, bounds, subItemSection);
        }

        internal VerticalSequenceContainerBox CreateSubItemSectionRender(Box itemBox)
        {
            var subItemSectionBox = new VerticalSequenceContainerBox(Framework.Styles.ContainmentModel.SubItemSection, itemBox);
            var subItemSection = CreateSubItemSection(subItemSectionBox);
            subItemSectionBox.AddChild(subItemSection);
            // Pseudo classes are assigned across the wrapper and its group here. The client path
            // through CreateSubItemSection does not do this step.
            subItemSectionBox.AssignPseudoClassesInSubtree();
            return subItemSectionBox;
        }

        internal VerticalSequenceContainerBox CreateSubItemSection(Box itemBox)
        {
            var subItemGroupBox = new VerticalSequenceContainerBox(Framework.Styles.ContainmentModel.SubItemGroup, itemBox);
            // Only enabled models contribute entries.
            foreach (FittingModel model in from f in FittingModels where f.Enabled select f)
            {
                // The duplicate-key list is shared by all results of one model. Suppose two
                // results both have a negative category, so their curve descriptions match, and
                // their colors also match. The second result then adds no entries and gets no
                // caption.
                List<string> previousSubItems = new List<string>();
                foreach (ICurveFitResultContainer result in model.InternalResults)
                {
                    // Results with no fitted entries are skipped, along with their caption.
                    if (result.Result.Results.Count == 0)
                    {
                        continue;
                    }
                    List<Box> curveSubItemBoxes = new List<Box>();
                    List<Box> pointSubItemBoxes = new List<Box>();

                    //Show one more than maximum to see if there are more to show than the maximum showing
                    var maxValuesPerLegendItem = Context.GetAncestor<Visualization>().Legend.MaxValuesPerLegendItem;
                    // The limit plus one is taken before duplicates are removed, so duplicates
                    // count toward the cap. One extra item lets truncation detect overflow.
                    foreach (ReferenceCurve curve in model.Curves.Where(c => c.Visible).Take(maxValuesPerLegendItem + 1))
                    {
                        // The model's feature color for the result's category is used, with the
                        // curve's own color as the fallback.
                        ColorInfo color = curve.FittingModel.GetFeatureColor(result.Category, ColorInfo.FromColor(curve.GetColor(subItemGroupBox)));
                        string curveDescription = GetCurveDescription(curve, result);
                        // The key joins the description, the color text and the LineStyle name, so
                        // curves that differ only in width are still treated as duplicates.
                        string previousSubItemDescription = Localization.FormatInvariant("{0} {1} {2}", curveDescription, color, Enum.GetName(typeof(LineStyle), curve.LineStyle));

                        if (!previousSubItems.Contains(previousSubItemDescription))
                        {
                            previousSubItems.Add(previousSubItemDescription);
                            LegendShapeUtilities.LineAttributes lineInfo = new LegendShapeUtilities.LineAttributes(curve.LineStyle, curve.Width, color, curveDescription);
                            Box subItemBox = LegendShapeUtilities.CreateLineSubItem(subItemGroupBox, lineInfo);
                            JsonBundle jsonBundle = new JsonBundle();
                            jsonBundle["legendName"] = lineInfo.Label;
                            jsonBundle["hasIcon"] = true;
                            jsonBundle["dimmed"] = false;
                            jsonBundle["colorpicker"] = false;
                            // The curve object's hash code serves as the client id for this entry.
                            jsonBundle["id"] = curve.GetHashCode();
                            subItemBox.Tag = jsonBundle;
                            curveSubItemBoxes.Add(subItemBox);
                        }
                    }
                    // Curves and points are truncated separately, so each list can reach the limit
                    // on its own.
                    TruncateSubItems(subItemGroupBox, curveSubItemBoxes, maxValuesPerLegendItem);

                    foreach (ReferencePoint point in model.Points.Where(p => p.Visible).Take(maxValuesPerLegendItem + 1))
                    {
                        // Points take their color the same way as curves, and their key uses the
                        // MarkerType name in place of the line style.
                        ColorInfo color = point.FittingModel.GetFeatureColor(result.Category, ColorInfo.FromColor(point.GetColor(subItemGroupBox)));
                        string description = GetPointDescription(point, result);
                        string previousSubItemDescription = Localization.FormatInvariant("{0} {1} {2}", description, color, Enum.GetName(typeof(MarkerType), point.MarkerShape.MarkerType));

                        if (!previousSubItems.Contains(previousSubItemDescription))
                        {
                            previousSubItems.Add(previousSubItemDescription);
                            ShapeInfo shapeInfo = new ShapeInfo(point.MarkerShape, description, color);
                            Box subItemBox = LegendShapeUtilities.CreateShapeSubItem(subItemGroupBox, shapeInfo);
                            JsonBundle jsonBundle = new JsonBundle();
                            jsonBundle["legendName"] = shapeInfo.text;
                            jsonBundle["hasIcon"] = true;
                            jsonBundle["dimmed"] = false;
                            jsonBundle["colorpicker"] = false;
                            // The point object's hash code serves as the client id for this entry.
                            jsonBundle["id"] = point.GetHashCode();
                            subItemBox.Tag = jsonBundle;
                            pointSubItemBoxes.Add(subItemBox);
                        }
                    }
                    TruncateSubItems(subItemGroupBox, pointSubItemBoxes, maxValuesPerLegendItem);

                    // A caption is added for each result that produced entries, so a model with
                    // several such results shows its caption several times.
                    if (curveSubItemBoxes.Count > 0 || pointSubItemBoxes.Count > 0)
                    {
                        string modelDescription = Localization.FormatInvariant("{0}:", model.DisplayName);

                        Box caption = new TextValueBox(Framework.Styles.ContainmentModel.SubItem, subItemGroupBox, modelDescription);
                        subItemGroupBox.AddChild(caption);
                        subItemGroupBox.AddChildren(curveSubItemBoxes);
                        subItemGroupBox.AddChildren(pointSubItemBoxes);
                    }
                }
            }
            return subItemGroupBox;
        }

        /// <summary>
        /// For a category of 0 or more with a non-empty feature description, the result is "feature
        /// - name", for example "Group A - Fit". A negative category or an empty description gives
        /// just the curve's display name.
        /// </summary>
        private static string GetCurveDescription(ReferenceCurve curve, ICurveFitResultContainer result)
        {
            if (result.Category >= 0)
            {
                string featureDescription = curve.FittingModel.GetFeatureDescription(result.Category);

                if (!string.IsNullOrEmpty(featureDescription))
                {
                    return Localization.FormatInvariant("{0} - {1}", featureDescription, curve.DisplayName);
                }
            }

            return curve.DisplayName;
        }

        /// <summary>
        /// Follows the same rules as GetCurveDescription, applied to a reference point.
        /// </summary>
        private static string GetPointDescription(ReferencePoint point, ICurveFitResultContainer result)
        {
            if (result.Category >= 0)
            {
                string featureDescription = point.FittingModel.GetFeatureDescription(result.Category);

                if (!string.IsNullOrEmpty(featureDescription))
                {
                    return Localization.FormatInvariant("{0} - {1}", featureDescription, point.DisplayName);
                }
            }

            return point.DisplayName;
        }

        [DoNotUseOutsideAssembly]
        internal override bool GetHasContentCore()
        {
            // True as soon as any model in the collection is enabled.
            return this.FittingModels.Any(fm => fm.Enabled);
        }

        [DoNotUseOutsideAssembly]
        internal override Trigger GetHasContentTriggerCore()
        {
            return RenderTriggerDeclarer.Invoke(this);
        }

        /// <summary>
        /// Wraps HeaderTrigger in a single static declarer that every instance shares.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<LegendItem> RenderTriggerDeclarer = new ReferenceTriggerDeclarer<LegendItem>(HeaderTrigger);

        /// <summary>
        /// Returns NeverTrigger for any item that is not of this type. Without a visualization the
        /// render part stays NeverTrigger. The subtree part fires when the Name property of any
        /// FittingModel in the collection changes.
        /// </summary>
        private static Trigger HeaderTrigger(LegendItem legendItem)
        {
            var thisObject = legendItem as LegendFittingModelCollectionItem;
            if (thisObject == null)
            {
                return Trigger.NeverTrigger;
            }

            var fittingModels = thisObject.FittingModels;

            var renderTrigger = Trigger.NeverTrigger;
            var visualization = legendItem.Context.GetAncestor<Visualization>();
            if (visualization != null)
            {
                renderTrigger = visualization.GetRenderTrigger();
            }

            var fittingModelTrigger = Trigger.CreateSubTreeTrigger(fittingModels, typeof(FittingModel), FittingModel.PropertyNames.Name);

            return Trigger.CreateCompositeTrigger(fittingModelTrigger, renderTrigger);
        }

        /// <summary>
        /// Deserialization constructor that hands all state to the LegendItem base.
        /// </summary>
        private LegendFittingModelCollectionItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}

        /// <summary>
        /// Only the fitting model group is yielded. The mapper, flags, axis-tray callback and view
        /// context are not used.
        /// </summary>
        IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox, Func<CategoryKey, long> categoryKeyMapper,
            bool renderValues, bool renderAxisTrays, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext)
        {
            yield return CreateSubItemSection(subItemSectionBox);
        }
    }
}
