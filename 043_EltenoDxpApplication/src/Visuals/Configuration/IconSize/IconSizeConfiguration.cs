/*
 * Exposes an icon miniature visualization's icon size as a configurable property with a fixed
 * range of 0 to 100. Get reports that range with the current size, Set only stores values inside
 * it, and the trigger watches IconSize.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Visuals.Configuration.IconSize;

internal class IconSizeConfiguration : ConfigurableProperty<IconMiniatureVisualization, IconSizeSettings>
{
  public IconSizeConfiguration(IconMiniatureVisualization visualization) : base(visualization)
  {
  }
  
  private const double MinimumIconSize = 0;

  private const double MaximumIconSize = 100;
  
  public override PropertyInvariantName InvariantName => PropertyInvariantName.IconSize;

  public override IconSizeSettings Get(IconMiniatureVisualization visualizationSnapshot)
  {
    return new IconSizeSettings(MinimumIconSize, MaximumIconSize, visualizationSnapshot.IconSize);
  }
  
  public override IEnumerable<string> GetSearchStrings(IconMiniatureVisualization modelSnapshot)
  {
    yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
    yield return Resources.VisualizationPropertiesPanel_Graphical_Table_Icon_Size_Label;
  }

  public override (IconSizeSettings, bool) Set(IconSizeSettings settings)
  {
    // The pattern fails for a null value as well as for out-of-range ones, so 120 or null leave
    // the node untouched while 0 and 100 are accepted; the double is narrowed to float for
    // storage.
    if (settings.Value is >= MinimumIconSize and <= MaximumIconSize)
    {
      Node.IconSize = (float)settings.Value.Value;  
    }
    
    return (settings, false);
  }

  public override Trigger GetOnChangeTrigger() => Trigger.CreatePropertyTrigger(Node, IconMiniatureVisualization.PropertyNames.IconSize);
}
