/*
 * Shared base for zoom slider configurations. It fixes the property name and search strings and
 * implements Set by routing each slider that has a value to SetX, SetY or SetZ according to its
 * merge key. Those setters do nothing by default, so subclasses override only the axes they have,
 * while Get and the trigger stay abstract.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders
{
    internal abstract class ZoomConfiguration<TVisualization> : ConfigurableProperty<TVisualization, ZoomSettings>
        where TVisualization : Visualization
    {
        protected ZoomConfiguration(TVisualization visualization) : base(visualization)
        {
        }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.ZoomSliders;

        /// <inheritdoc />
        public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
        {
            // The category and value axis labels are offered alongside the X and Y labels for
            // every subclass.
            yield return Resources.VisualizationPropertiesPanel_Zoom_Slider_Card_Header;
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;

            yield return Resources.VisualizationPropertiesPanel_Zoom_Sliders_X_Axis;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Sliders_Y_Axis;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Sliders_Category_Axis;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Sliders_Value_Axis;
        }

        public override (ZoomSettings, bool) Set(ZoomSettings settings)
        {
            // Sliders are applied in order, so when keys repeat the last entry wins; an entry with
            // a null IsEnabled is skipped.
            foreach (var zoomSlider in settings.Items)
            {
                if (zoomSlider.IsEnabled.HasValue)
                {
                    var isEnabled = zoomSlider.IsEnabled.Value;
                    // A key other than X, Y or Z matches no case and is ignored.
                    switch (zoomSlider.MergeKey)
                    {
                        case AxisType.X:
                            SetX(isEnabled);
                            break;
                        case AxisType.Y:
                            SetY(isEnabled);
                            break;
                        case AxisType.Z:
                            SetZ(isEnabled);
                            break;
                    }
                }
                
            }
            // The settings come back as received, with false as the second element.
            return (settings, false);
        }

        /// <inheritdoc />
        public abstract override ZoomSettings Get(TVisualization visualizationSnapshot);

        /// <inheritdoc />
        public abstract override Trigger GetOnChangeTrigger();

        /// <summary>
        /// Empty default: an axis whose setter is not overridden ignores its slider.
        /// </summary>
        public virtual void SetX(bool isEnabled)
        {
        }

        public virtual void SetY(bool isEnabled)
        {
        }

        public virtual void SetZ(bool isEnabled)
        {
        }
    }
}
