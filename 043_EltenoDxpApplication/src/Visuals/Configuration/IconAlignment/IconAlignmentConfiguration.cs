using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Configuration.Hierarchy;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.IconAlignment
{
  /// <summary>
  /// Configurable property for icon alignment setting.
  /// </summary>
  internal class IconAlignmentConfiguration : ConfigurableProperty<IconMiniatureVisualization, IconAlignmentSettings>
  {
    /// <summary>
    /// Creates the configurable property for the given visualization.
    /// </summary> 
    public IconAlignmentConfiguration(IconMiniatureVisualization visualization) : base(visualization)
    {
    }

    /// <summary>
    /// Gets a sequence of search strings for this instance of <see cref="IConfigurableProperty"/>.
    /// </summary>
    /// <returns>A sequence of search strings.</returns>
    public override System.Collections.Generic.IEnumerable<string> GetSearchStrings(IconMiniatureVisualization modelSnapshot)
    {
      yield return Resources.VisualizationPropertiesPanel_Icon_Alignment_Help_Header;
      yield return Resources.VisualizationPropertiesPanel_Icon_Alignment_Label;
      yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
    }

    /// <summary>
    /// Converts framework text alignment to icon text alignment.
    /// </summary>
    public static IconTextAlignment FromTextAlign(TextAlign alignment)
    {
      // Only Left, Right and Center are supported; any other TextAlign value throws, so Get fails
      // for a visualization holding another alignment.
      return alignment switch
      {
        TextAlign.Left => IconTextAlignment.Left,
        TextAlign.Right => IconTextAlignment.Right,
        TextAlign.Center => IconTextAlignment.Center,
        _ => throw new ArgumentException("Unsupported alignment, no corresponding member in enum IconTextAlignment."),
      };
    }
    
    /// <summary>
    /// Converts icon text alignment to framework text alignment.
    /// </summary>
    public static TextAlign ToTextAlign(IconTextAlignment alignment)
    {
      // Inverse of FromTextAlign; both switches must stay in step when either enum gains a member.
      return alignment switch
      {
        IconTextAlignment.Left => TextAlign.Left,
        IconTextAlignment.Right => TextAlign.Right,
        IconTextAlignment.Center => TextAlign.Center,
        _ => throw new ArgumentException("Unsupported alignment, no corresponding member in enum TextAlign."),
      };
    }

    /// <summary>
    /// Get the current property value based settings.
    /// </summary>
    /// <param name="visualizationSnapshot">Visualization snapshot.</param>
    /// <returns>Settings object</returns>
    public override IconAlignmentSettings Get(IconMiniatureVisualization visualizationSnapshot)
    {
      return new IconAlignmentSettings(FromTextAlign(visualizationSnapshot.TextAlignment));
    }

    /// <summary>
    /// The invariant name of the property.
    /// </summary>
    public override PropertyInvariantName InvariantName => PropertyInvariantName.IconAlignment;

    /// <summary>
    /// Set the specified settings to the property and return the updated settings.
    /// Note that Custom Visuals may add restrictions to the settings.
    /// </summary>
    /// <param name="settings">Settings object</param>
    /// <returns>
    /// Updated settings object
    /// IsLoadComplete property of the returned tuple should always be false,
    /// </returns>  
    public override (IconAlignmentSettings, bool) Set(IconAlignmentSettings settings)
    {
      // A null alignment means no change was requested, so the node is left as is.
      if (!settings.Alignment.HasValue)
      {
        return (settings, false);
      }
      
      Node.TextAlignment = ToTextAlign(settings.Alignment.Value);
      return (settings, false);
    }
    
    /// <summary>
    /// The trigger for property change in the underlying visualization.
    /// </summary>
    public override Trigger GetOnChangeTrigger() => Trigger.CreatePropertyTrigger(Node, IconMiniatureVisualization.PropertyNames.Alignment); 
  }
}
