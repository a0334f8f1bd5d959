/*
 * Exposes a table plot's header height as a configurable property. Get reports the current height
 * together with a fixed range of 1 to 100, and Set writes a supplied height back to the node kept
 * within that same range. The trigger watches HeaderHeight so the panel can refresh after a
 * change.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.HeaderHeight;

internal class HeaderHeightConfiguration : ConfigurableProperty<TablePlotBase, TableHeaderHeightSettings>
{
  public static HeaderHeightConfiguration Create(TablePlotBase visualization)
  {
    return new HeaderHeightConfiguration(visualization);
  }
    
  private HeaderHeightConfiguration(TablePlotBase tablePlotBase) : base(tablePlotBase)
  {
  }

  public override PropertyInvariantName InvariantName => PropertyInvariantName.TableHeaderHeight;

  public override TableHeaderHeightSettings Get(TablePlotBase tablePlotBase)
  {
    // The range sent here, 1 to 100, matches the bounds Set clamps to, so the panel limits and the
    // stored value agree.
    return new TableHeaderHeightSettings(1, 100, tablePlotBase.HeaderHeight);
  }
        
  public override (TableHeaderHeightSettings, bool) Set(TableHeaderHeightSettings settings)
  {
    // A missing height leaves the node unchanged; a present one is passed through Clamp(1, 100)
    // before storing, while the returned settings still carry the value as sent.
    if (settings.Height.HasValue)
      Node.HeaderHeight = settings.Height.Value.Clamp(1, 100);
    return (settings, false);
  }

  public override Trigger GetOnChangeTrigger()
  {
    return Trigger.CreatePropertyTrigger(Node, TablePlotBase.PropertyNames.HeaderHeight);
  }
        
  public override IEnumerable<string> GetSearchStrings(TablePlotBase modelSnapshot)
  {
    yield return Resources.VisualizationPropertiesPanel_Table_Header_Height_Header;
    yield return Resources.VisualizationPropertiesPanel_Table_Header_Height_Label;
    yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
  }
}
