using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Gridlines;


internal sealed class BoxPlotGridlinesConfiguration : GridlineConfiguration<BoxPlot>
{
  private BoxPlotGridlinesConfiguration(BoxPlot visualization) : base(visualization)
  {
  }

  /// <summary>
  /// Creates the gridline configuration for the given box plot.
  /// </summary> 
  public static BoxPlotGridlinesConfiguration Create(BoxPlot boxPlot)
  {
    return new BoxPlotGridlinesConfiguration(boxPlot);
  }

  /// <summary>
  /// Get the current property value based settings.
  /// </summary>
  /// <param name="visualizationSnapshot">Visualization snapshot</param>
  /// <returns>Settings object</returns>
  public override GridlineSettings Get(BoxPlot visualizationSnapshot)
  {
    // Box plots expose only the Y gridline; the second flag is true when the axis labels are
    // hidden.
    return new GridlineSettings(new List<Gridline>
      {
        ConfigurationExtensions.Create(GridlineType.Y, visualizationSnapshot.YAxis.Scale.ShowGridlines, !visualizationSnapshot.YAxis.Scale.ShowLabels,
          GetTransposedData(visualizationSnapshot).Transposed)
      }.ToArray()
    );
  }

  /// <summary>
  /// The trigger for property change in the underlying visualization.
  /// </summary>
  public override Trigger GetOnChangeTrigger()
  {
    // Also watches ShowLabels because Get derives a flag from it.
    return Trigger.CreateCompositeTrigger(
      Trigger.CreatePropertyTrigger(Node.YAxis.Scale, ScaleBase.PropertyNames.ShowGridlines, ScaleBase.PropertyNames.ShowLabels)
    );
  }

  /// <summary>
  /// Set isChecked to the property represented by <see cref="GridlineType.Y"/>.
  /// </summary>
  /// <param name="isEnabled">True to enable Y</param>
  public override void SetY(bool isEnabled)
  {
    Node.YAxis.Scale.ShowGridlines = isEnabled;
  }
}

/// <summary>
/// Base for per-chart gridline cards; Set routes each checked item to the Set method for its axis,
/// and axes a chart lacks fall through to the empty defaults.
/// </summary>
internal abstract class GridlineConfiguration<TVisualization> : ConfigurableProperty<TVisualization, GridlineSettings> where TVisualization : Visualization
{
  /// <summary>
  /// Get the current property value based settings.
  /// </summary>
  /// <param name="visualizationSnapshot">Visualization snapshot</param>
  /// <returns>Settings object</returns>
  public abstract override GridlineSettings Get(TVisualization visualizationSnapshot);

  /// <summary>
  /// The trigger for property change in the underlying visualization.
  /// </summary>
  public abstract override Trigger GetOnChangeTrigger();

  protected GridlineConfiguration(TVisualization visualization) : base(visualization)
  {
  }

  public override PropertyInvariantName InvariantName => PropertyInvariantName.Gridlines;

  /// <summary>
  /// Non-transposable visualizations report not transposed and a null orientation trigger.
  /// </summary>
  public static (bool Transposed, Trigger Trigger) GetTransposedData(DocumentNode visualization)
  {
    if (visualization is ITransposable trans)
    {
      return (trans.IsTransposed, trans.GetOrientationTrigger());
    }

    return (false, null);
  }


  public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
  {
    yield return Resources.VisualizationPropertiesPanel_Gridlines_Card_Header;
    yield return Resources.VisualizationPropertiesPanel_Gridlines_Category_Axis;
    yield return Resources.VisualizationPropertiesPanel_Gridlines_Value_Axis;
    yield return Resources.VisualizationPropertiesPanel_Gridlines_X;
    yield return Resources.VisualizationPropertiesPanel_Gridlines_Y;
  }

  /// <summary>
  /// Set the specified settings to the property and return the updated settings.
  /// Note that Custom Visuals may add restrictions to the settings.
  /// </summary>
  /// <param name="settings">Settings object</param>
  /// <returns>
  /// Updated settings object
  /// IsLoadComplete property of the returned tuple should always be false,
  /// </returns>
  public override (GridlineSettings, bool) Set(GridlineSettings settings)
  {
    foreach (var gridline in settings.Items)
    {
      // Items with a null IsChecked are skipped, so only explicit choices change the chart.
      if (gridline.IsChecked is { } isChecked)
      {
        // Unknown merge keys match no case and are ignored; duplicate keys apply in order, so the
        // last one wins.
        switch (gridline.MergeKey)
        {
          case GridlineType.X:
            SetX(isChecked);
            break;
          case GridlineType.Y:
            SetY(isChecked);
            break;
          case GridlineType.Z:
            SetZ(isChecked);
            break;
          case GridlineType.YNear:
            SetYNear(isChecked);
            break;
          case GridlineType.YFar:
            SetYFar(isChecked);
            break;
        }
      }
    }

    return (settings, false);
  }

  /// <summary>
  /// No-op by default so that charts without this axis silently ignore the request.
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

  public virtual void SetYNear(bool isEnabled)
  {
  }

  public virtual void SetYFar(bool isEnabled)
  {
  }
}

internal sealed class PcpGridlinesConfiguration : GridlineConfiguration<ParallelCoordinatePlot>
{
  private PcpGridlinesConfiguration(ParallelCoordinatePlot parallelCoordinatePlot) : base(parallelCoordinatePlot)
  {
  }

  /// <summary>
  /// Creates the gridline configuration for the given parallel coordinate plot.
  /// </summary> 
  public static PcpGridlinesConfiguration Create(ParallelCoordinatePlot parallelCoordinatePlot)
  {
    return new PcpGridlinesConfiguration(parallelCoordinatePlot);
  }

  /// <summary>
  /// Get the current property value based settings.
  /// </summary>
  /// <param name="visualizationSnapshot">Visualization snapshot</param>
  /// <returns>Settings object</returns>
  public override GridlineSettings Get(ParallelCoordinatePlot visualizationSnapshot)
  {
    // X maps to the bottom scale and Y to the left scale; the second flag is true when that
    // scale's labels are hidden.
    return new GridlineSettings(new List<Gridline>
      {
        ConfigurationExtensions.Create(GridlineType.X, visualizationSnapshot.BottomScale.ShowGridlines, !visualizationSnapshot.BottomScale.ShowLabels),
        ConfigurationExtensions.Create(GridlineType.Y, visualizationSnapshot.LeftScale.ShowGridlines, !visualizationSnapshot.LeftScale.ShowLabels,
          GetTransposedData(visualizationSnapshot).Transposed)
      }.ToArray()
    );
  }

  /// <summary>
  /// Get the trigger for property change in the underlying visualization.
  /// </summary>
  public override Trigger GetOnChangeTrigger()
  {
    // The bottom scale uses its own property names type, so its names come from
    // ParallelCoordinatePlotColumnScale rather than ScaleBase.
    return Trigger.CreateCompositeTrigger(
      Trigger.CreatePropertyTrigger(Node.BottomScale, ParallelCoordinatePlotColumnScale.PropertyNames.ShowGridlines, ParallelCoordinatePlotColumnScale.PropertyNames.ShowLabels),
      Trigger.CreatePropertyTrigger(Node.LeftScale, ScaleBase.PropertyNames.ShowGridlines, ScaleBase.PropertyNames.ShowLabels)
    );
  }

  /// <summary>
  /// Set isChecked to the property represented by <see cref="GridlineType.X"/>.
  /// </summary>
  /// <param name="isEnabled">True to enable X</param>
  public override void SetX(bool isEnabled)
  {
    Node.BottomScale.ShowGridlines = isEnabled;
  }

  /// <summary>
  /// Set isChecked to the property represented by <see cref="GridlineType.Y"/>.
  /// </summary>
  /// <param name="isEnabled">True to enable Y</param>
  public override void SetY(bool isEnabled)
  {
    Node.LeftScale.ShowGridlines = isEnabled;
  }
}

internal sealed class ScatterPlot3DGridlinesConfiguration : GridlineConfiguration<ScatterPlot3D>
{
  private ScatterPlot3DGridlinesConfiguration(ScatterPlot3D scatterPlot3D) : base(scatterPlot3D)
  {
  }

  /// <summary>
  /// Creates the gridline configuration for the given 3D scatter plot.
  /// </summary> 
  public static ScatterPlot3DGridlinesConfiguration Create(ScatterPlot3D scatterPlot3D)
  {
    return new ScatterPlot3DGridlinesConfiguration(scatterPlot3D);
  }

  /// <summary>
  /// Get the current property value based settings.
  /// </summary>
  /// <param name="visualizationSnapshot">Visualization snapshot</param>
  /// <returns>Settings object</returns>
  public override GridlineSettings Get(ScatterPlot3D visualizationSnapshot)
  {
    // The second flag for Y is always false here; X and Z take only the gridline state.
    return new GridlineSettings(new List<Gridline>
      {
        ConfigurationExtensions.Create(GridlineType.X, visualizationSnapshot.XAxis.Scale.ShowGridlines),
        ConfigurationExtensions.Create(GridlineType.Y, visualizationSnapshot.YAxis.Scale.ShowGridlines, false,
          GetTransposedData(visualizationSnapshot).Transposed),
        ConfigurationExtensions.Create(GridlineType.Z, visualizationSnapshot.ZAxis.Scale.ShowGridlines)
      }.ToArray()
    );
  }

  /// <summary>
  /// Gets a sequence of search strings for this instance of <see cref="IConfigurableProperty"/>, including the Z-axis as this is specific for 3D.
  /// </summary>
  /// <returns>A sequence of search strings.</returns>
  public override IEnumerable<string> GetSearchStrings(ScatterPlot3D modelSnapshot)
  {
    // Reuses the shared terms and then adds Z, which only this 3D chart has.
    foreach (var searchString in base.GetSearchStrings(modelSnapshot))
      yield return searchString;
    yield return Resources.VisualizationPropertiesPanel_Gridlines_Z;
  }

  /// <summary>
  /// Get the trigger for property change in the underlying visualization.
  /// </summary>
  public override Trigger GetOnChangeTrigger()
  {
    // Only gridline visibility is watched, because Get here does not read the label state.
    return Trigger.CreateCompositeTrigger(
      Trigger.CreatePropertyTrigger(Node.XAxis.Scale, ScaleBase.PropertyNames.ShowGridlines),
      Trigger.CreatePropertyTrigger(Node.YAxis.Scale, ScaleBase.PropertyNames.ShowGridlines),
      Trigger.CreatePropertyTrigger(Node.ZAxis.Scale, ScaleBase.PropertyNames.ShowGridlines)
    );
  }

  /// <summary>
  /// Set isChecked to the property represented by <see cref="GridlineType.X"/>.
  /// </summary>
  /// <param name="isEnabled">True to enable X</param>
  public override void SetX(bool isEnabled)
  {
    Node.XAxis.Scale.ShowGridlines = isEnabled;
  }

  /// <summary>
  /// Set isChecked to the property represented by <see cref="GridlineType.Y"/>.
  /// </summary>
  /// <param name="isEnabled">True to enable Y</param>
  public override void SetY(bool isEnabled)
  {
    Node.YAxis.Scale.ShowGridlines = isEnabled;
  }

  /// <summary>
  /// Set isChecked to the property represented by <see cref="GridlineType.Z"/>.
  /// </summary>
  /// <param name="isEnabled">True to enable Z</param>
  public override void SetZ(bool isEnabled)
  {
    Node.ZAxis.Scale.ShowGridlines = isEnabled;
  }
}
