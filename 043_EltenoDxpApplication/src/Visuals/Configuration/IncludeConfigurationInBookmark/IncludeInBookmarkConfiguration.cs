using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.IncludeConfigurationInBookmark;

/// <summary>
/// Implements IConfigurableProperty directly and exchanges settings as JSON rather than typed
/// objects.
/// </summary>
internal sealed class IncludeInBookmarkConfiguration : IConfigurableProperty
{
  private readonly VisualContent visualContent;

  private IncludeInBookmarkConfiguration(VisualContent visualContent)
  {
    this.visualContent = visualContent;
  }

  /// <summary>
  /// Creates an instance for the given visual content.
  /// </summary>  
  /// <returns>New instance bound to the visual content.</returns>
  public static IncludeInBookmarkConfiguration Create(VisualContent htmlTextArea)
  {
    return new IncludeInBookmarkConfiguration(htmlTextArea);
  }

  /// <summary>
  /// Get the current property value based settings.
  /// </summary>
  /// <param name="documentNode">DocumentNode instance</param>
  /// <returns>Settings object</returns>
  public object Get(DocumentNode documentNode)
  {
    return GetSettings(documentNode);
  }

  /// <summary>
  /// This setting has no axis, so null is returned instead of an empty dictionary.
  /// </summary>
  public Dictionary<AxisTrayKey, Axis> GetAxes()
  {
    return null;
  }

  public string GetJson(DocumentNode documentNode)
  {
    return GetSettings(documentNode).ToJson();
  }

  public Trigger GetOnChangeTrigger()
  {
    return Trigger.CreatePropertyTrigger(visualContent, VisualContent.PropertyNames.IncludeInBookmark);
  }

  /// <summary>
  /// Gets a sequence of search strings for this instance of <see cref="IConfigurableProperty"/>.
  /// </summary>
  /// <returns>A sequence of search strings.</returns>
  public IEnumerable<string> GetSearchStrings(DocumentNode documentNode)
  {
    yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
    yield return Resources.VisualizationPropertiesPanel_IncludeInBookmark_Card_Header;
  }

  /// <summary>
  /// Set the specified settings to the property and return the updated settings.
  /// Note that Custom Visuals may add restrictions to the settings.
  /// </summary>
  /// <param name="json">Clean json settings</param>
  /// <returns>Updated settings object</returns>
  public (string invalidProperty, bool restoreValue) Set(string json)
  {
    // A missing IsEnabled value leaves the flag unchanged, while the parsed settings are still
    // returned as normalized JSON.
    var includeInBookmark = IncludeInBookmark.FromJson(json);
    if (includeInBookmark.IsEnabled.HasValue)
    {
      visualContent.IncludeInBookmark = includeInBookmark.IsEnabled.Value;
    }
    return (includeInBookmark.ToJson(), restoreValue: false);
  }

  /// <summary>
  /// The property offers no multi-select fields, so this only round-trips the JSON through the
  /// settings type.
  /// </summary>
  public string StripMultiSelectProperties(string json)
  {
    //No Multi-select
    return IncludeInBookmark.FromJson(json).ToJson();
  }

  private IncludeInBookmark GetSettings(DocumentNode visualizationSnapshot)
  {
    // The cast throws if the node passed in is not a VisualContent.
    var snapshot = (VisualContent)visualizationSnapshot;
    return new IncludeInBookmark(snapshot.IncludeInBookmark);
  }

  /// <summary>
  /// The invariant name of the property.
  /// </summary>    
  public PropertyInvariantName InvariantName => PropertyInvariantName.IncludeInBookmark;

  /// <summary>
  /// The invariant name doubles as the multi-select key, so renaming it changes both.
  /// </summary>
  public string MultiSelectId => InvariantName.ToString();
  public DocumentNode Node => visualContent;
}
