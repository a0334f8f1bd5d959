/*
 * Maps a map chart's interaction state to panel settings and back. Get turns the chart's
 * InteractionMode into a pan flag, converts MarkingMode to the matching settings enum and adds
 * ShowInteractionMode. Set reverses these mappings, and the trigger covers all three properties so
 * the panel refreshes when any of them changes.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.InteractionMode;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;

internal class InteractionModeConfiguration : ConfigurableProperty<MapChart, InteractionModeSettings>
{
  public static InteractionModeConfiguration Create(MapChart mapChart)
  {
    return new InteractionModeConfiguration(mapChart);
  }

  public InteractionModeConfiguration(MapChart visualization) : base(visualization)
  {
  }
  
  public override PropertyInvariantName InvariantName => PropertyInvariantName.InteractionMode;
  
  public override InteractionModeSettings Get(MapChart visualizationSnapshot)
  {
    // Any mode other than Panning is reported as not panning.
    var pan = visualizationSnapshot.InteractionMode == Maps.InteractionMode.Panning;
    
    // Only Circle, Rectangle and Lasso have a matching settings value; any other marking mode
    // throws instead of being reported.
    var marking = visualizationSnapshot.MarkingMode switch
    {
      MarkingMode.Circle => InteractionMarkingModeSettings.Circle,
      MarkingMode.Rectangle => InteractionMarkingModeSettings.Rectangle,
      MarkingMode.Lasso => InteractionMarkingModeSettings.Lasso,
      _ => throw new ArgumentException("Invalid InteractionMarkingModeSetting")
    };

    return new InteractionModeSettings(marking, pan, visualizationSnapshot.ShowInteractionMode);
  }
  
  public override IEnumerable<string> GetSearchStrings(MapChart modelSnapshot)
  {
    yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
    yield return Resources.VisualizationPropertiesPanel_InteractionMode_Card_Header;
    yield return Resources.VisualizationPropertiesPanel_InteractionMode_Interaction_Header;
    yield return Resources.VisualizationPropertiesPanel_InteractionMode_UI_Description;
    yield return Resources.VisualizationPropertiesPanel_InteractionMode_Panning_Mode;
    yield return Resources.VisualizationPropertiesPanel_InteractionMode_Marking_Mode;
    yield return Resources.VisualizationPropertiesPanel_InteractionMode_Rectangle_marking;
    yield return Resources.VisualizationPropertiesPanel_InteractionMode_Lasso_marking;
    yield return Resources.VisualizationPropertiesPanel_InteractionMode_Radius_marking;
  }

  public override (InteractionModeSettings, bool) Set(InteractionModeSettings settings)
  {
    if (settings.InteractionMode is { } interactionMode)
    {
      // True maps to Panning and false to Default, so a chart in some other non-panning mode,
      // which Get reports as false, becomes Default once false is written back.
      Node.InteractionMode = interactionMode ? Maps.InteractionMode.Panning : Maps.InteractionMode.Default;
    }

    // A null UiElement leaves ShowInteractionMode as it is.
    if (settings.UiElement is { } uiElement)
    {
      Node.ShowInteractionMode = uiElement;
    }
    
    // Unlike the two optional fields above, the marking mode is always written; a value outside
    // the three known ones throws ArgumentException after the interaction mode and UI flag have
    // already been applied.
    Node.MarkingMode = settings.MarkingMode switch
    {
      InteractionMarkingModeSettings.Circle => MarkingMode.Circle,
      InteractionMarkingModeSettings.Rectangle => MarkingMode.Rectangle,
      InteractionMarkingModeSettings.Lasso => MarkingMode.Lasso,
      _ => throw new ArgumentException("Invalid InteractionModeSettings passed to set method")
    };
    return (settings, false);
  }

  public override Trigger GetOnChangeTrigger()
  {
    return Trigger.CreatePropertyTrigger(Node, MapChart.PropertyNames.MarkingMode, MapChart.PropertyNames.InteractionMode, MapChart.PropertyNames.ShowInteractionMode);
  }
}
