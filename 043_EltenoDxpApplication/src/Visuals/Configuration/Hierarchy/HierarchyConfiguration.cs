/*
 * Binds a treemap's hierarchy axis expression to the properties panel. Get reads the expression,
 * Set writes a new non-empty one to the same axis, and GetAxes exposes that axis under the card
 * header key. The trigger fires when the axis Expression changes.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Hierarchy
{
  internal class HierarchyConfiguration : ConfigurableProperty<Treemap, HierarchySettings>
  {
    public static HierarchyConfiguration Create(Treemap treemap)
    {
      return new HierarchyConfiguration(treemap);
    }
    private HierarchyConfiguration(Treemap treemap) : base(treemap)
    {

    }
    public override PropertyInvariantName InvariantName => PropertyInvariantName.Hierarchy;
    public override HierarchySettings Get(Treemap modelSnapshot) => new(modelSnapshot.HierarchyAxis.Expression);
    public override Dictionary<AxisTrayKey, Axis> GetAxes() => new() { { AxisTrayKey.CardHeader, Node.HierarchyAxis } };
    public override (HierarchySettings, bool) Set(HierarchySettings settings)
    {
      var axis = Node.HierarchyAxis;
      // A null or empty expression is ignored, so the axis keeps its current expression instead of
      // being cleared; the settings are still returned as received.
      if (!string.IsNullOrEmpty(settings.Expression))
        axis.Expression = settings.Expression;
      return (settings, false);
    }
    public override Trigger GetOnChangeTrigger() => Trigger.CreatePropertyTrigger(Node.HierarchyAxis, Axis.PropertyNames.Expression);
    public override IEnumerable<string> GetSearchStrings(Treemap modelSnapshot)
    {
      yield return Resources.VisualizationPropertiesPanel_Hierarchy_Card_Header;
      yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
      yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
      // The current expression itself is yielded as a search string, so searching for text that
      // appears in the expression finds this card.
      yield return modelSnapshot.HierarchyAxis.Expression;
    }
  }  
}
