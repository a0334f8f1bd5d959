/*
 * Builds search commands that, when invoked, make a chosen visual the active visual of its page
 * and that page the active page of its document. GetAllSetVisualCommands visits the active page
 * first and then the other pages, all of them or only the visible ones. For each visual,
 * AddVisualizationsFromPage builds a command named "page title > visual title", made unique across
 * the whole document. Each constructor fills a case-insensitive property map and a search name by
 * running a visitor that collects the axis expressions of the visual and of any nested
 * visualizations. GetPropertyValue and HasPropertyValue check that map before the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.SearchCommands
{
  /// <summary>
  /// Represents a command that switches the current visual to a specified visual.
  /// </summary>
  /// <seealso cref="SearchableCommand" />
  internal class SetActiveVisualCommand : SearchableCommand
  {
    /// <summary>
    /// A handle is kept rather than the visual. DisplayDescription reads Node and treats null as a
    /// visual that no longer exists; Invoke uses LiveNode.
    /// </summary>
    private readonly DocumentNodeHandle<Visual> visualHandle;
    private readonly string displayName;
    /// <summary>
    /// Keys are resource display names and axis names, compared case-insensitively under the
    /// current culture. The map is filled only during construction, by GetSearchName and its
    /// visitor.
    /// </summary>
    private readonly Dictionary<string, string> properties;

    /// <summary>
    /// Initializes a new instance of the <see cref="SetActiveVisualCommand"/> class.
    /// </summary>
    /// <param name="displayName">The display name.</param>
    /// <param name="visualHandle">The visual handle.</param>
    public SetActiveVisualCommand(string displayName, DocumentNodeHandle<Visual> visualHandle)
      : base(displayName)
    {
      properties = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
      this.visualHandle = visualHandle;
      // The search name is the display name followed by each axis expression, with a space on each
      // side. For example, "P > V" with axis expressions A and B gives "P > V A  B ".
      Name = displayName + GetSearchName(visualHandle.Node);
      this.displayName = displayName;
    }

    private string GetSearchName(Visual visual)
    {
      // Add is safe here because the map is still empty at this point; the visitor later uses the
      // indexer instead.
      properties.Add(Elteno.Dxp.Application.Properties.Resources.SetActiveVisualVisualizationType, visual.TypeId.DisplayName);
      // Only visuals that are a Visualization add a description entry; As returns null for any
      // other visual.
      var simpleVisual = visual.As<Visualization>();
      if (simpleVisual != null)
      {
        properties.Add(Elteno.Dxp.Application.Properties.Resources.CommandPropertyDescription, simpleVisual.Description);
      }

      // The visitor writes into the same dictionary, so axis entries end up in this command's
      // properties. An axis whose name is already present overwrites the earlier value.
      var visitor = new GetSearchNameVisitor(properties);
      visual.InternalContent.Accept(visitor);
      return visitor.SearchName;
    }

    /// <summary>
    /// Double dispatch over the visual types. Container types (graphical table, KPI chart, HTML
    /// text area, map chart) call Accept(this) on their child visualizations, so all axes go into
    /// one builder and one map. Types without axes add nothing.
    /// </summary>
    private class GetSearchNameVisitor : IVisualizationVisitor
    {
      private readonly Dictionary<string, string> properties;
      /// <summary>
      /// The builder grows across every Visit call made on this visitor, including the recursive
      /// ones.
      /// </summary>
      private StringBuilder sb = new StringBuilder();

      public GetSearchNameVisitor(Dictionary<string, string> properties)
      {
        this.properties = properties;
      }

      public string SearchName => sb.ToString();

      public void Visit(CrossTablePlot plot)
      {
        AddAxisInformation(plot.RowAxis);
        AddAxisInformation(plot.ColumnAxis);
        AddAxisInformation(plot.MeasureAxis);
      }

      public void Visit(GraphicalTable plot)
      {
        AddAxisInformation(plot.RowAxis);
        foreach (var column in plot.Columns)
        {
          // Each column's visualization is dispatched to its own overload, such as the miniature
          // overloads below.
          column.Visualization.Accept(this);
        }
      }

      public void Visit(BulletGraphMiniatureVisualization plot)
      {
        AddAxisInformation(plot.ValueAxis);
      }

      public void Visit(CalculatedValueMiniatureVisualization plot)
      {
        AddAxisInformation(plot.ValueAxis);
      }

      public void Visit(IconMiniatureVisualization plot)
      {
        AddAxisInformation(plot.IconAxis);
      }

      public void Visit(SparklineMiniatureVisualization plot)
      {
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
      }

      public void Visit(SummaryTable plot)
      {
        AddAxisInformation(plot.CategoryAxis);
      }

      public void Visit(DetailsOnDemandTablePlot plot)
      {
      }

      public void Visit(TablePlot plot)
      {
      }

      public void Visit(BarChart plot)
      {
        // The trellis axes are added first, so they come before the chart's own axes in the search
        // name.
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
      }


      public void Visit(WaterfallChart plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
      }

      public void Visit(BoxPlot plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
      }

      public void Visit(CombinationChart plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
        AddAxisInformation(plot.ColorAxis);
      }

      public void Visit(HeatMap plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
      }

      public void Visit(Visuals.Maps.FeatureLayerVisualization plot)
      {
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.GeocodingAxis);
        AddAxisInformation(plot.GeometryByAxis);
      }

      public void Visit(Visuals.Maps.MarkerLayerVisualization plot)
      {
        AddAxisInformation(plot.ScatterLayer.ColorAxis);
        AddAxisInformation(plot.ScatterLayer.XAxis);
        AddAxisInformation(plot.ScatterLayer.YAxis);
        AddAxisInformation(plot.ScatterLayer.ShapeAxis);
        AddAxisInformation(plot.ScatterLayer.SizeAxis);
        AddAxisInformation(plot.ScatterLayer.MarkerByAxis);
      }

      /// <summary>
      /// This overload reads the scatter layer directly. The Visuals.Maps.MapChart overload below
      /// walks its layers instead.
      /// </summary>
      public void Visit(MapChart plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ScatterLayer.ColorAxis);
        AddAxisInformation(plot.ScatterLayer.XAxis);
        AddAxisInformation(plot.ScatterLayer.YAxis);
        AddAxisInformation(plot.ScatterLayer.ShapeAxis);
        AddAxisInformation(plot.ScatterLayer.SizeAxis);
        AddAxisInformation(plot.ScatterLayer.MarkerByAxis);
      }

      public void Visit(Visuals.Maps.MapChart plot)
      {
        HandleTrellisVisualization(plot);
        // Feature layers are visited before marker layers, and this sets their order in the search
        // name.
        foreach (var layer in plot.FeatureLayerVisualizations)
        {
          layer.Accept(this);
        }
        foreach (var layer in plot.MarkerLayerVisualizations)
        {
          layer.Accept(this);
        }
      }

      public void Visit(LineChart plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
        AddAxisInformation(plot.LineByAxis);
      }

      public void Visit(ParallelCoordinatePlot plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.LineByAxis);
      }

      public void Visit(PieChart plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.SectorSizeAxis);
        AddAxisInformation(plot.SizeAxis);
      }

      public void Visit(ScatterPlot plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
        AddAxisInformation(plot.ShapeAxis);
        AddAxisInformation(plot.SizeAxis);
        AddAxisInformation(plot.MarkerByAxis);
      }

      public void Visit(ScatterPlot3D plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.YAxis);
        AddAxisInformation(plot.ZAxis);
        AddAxisInformation(plot.MarkerByAxis);
      }

      public void Visit(Treemap plot)
      {
        HandleTrellisVisualization(plot);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.SizeAxis);
        AddAxisInformation(plot.HierarchyAxis);
      }

      public void Visit(Extension.CustomVisual plot)
      {
      }

      public void Visit(HtmlTextArea plot)
      {
        // Only miniature visualization controls contribute axes; all other controls are ignored.
        foreach (var ctrl in plot.Controls.Where(c => c is HtmlTextAreaControls.MiniatureVisualizationControl).Cast<HtmlTextAreaControls.MiniatureVisualizationControl>())
        {
          ctrl.Visual.InternalContent.Accept(this);
        }
      }

      public void Visit(TextArea plot)
      {
      }

      public void Visit(VisualStandIn plot)
      {
      }

      public void Visit(KpiChart plot)
      {
        foreach (var kpiContent in plot.KpiCollection)
        {
          kpiContent.Visualization.Accept(this);
        }
      }

      public void Visit(KpiVisualization plot)
      {
        AddAxisInformation(plot.TileAxis);
        AddAxisInformation(plot.YAxis);
        AddAxisInformation(plot.XAxis);
        AddAxisInformation(plot.ColorAxis);
        AddAxisInformation(plot.ComparativeAxis);
      }

      /// <summary>
      /// Adds the page, panel, row and column axes, in that order.
      /// </summary>
      private void HandleTrellisVisualization(TrellisVisualization trellisVisualization)
      {
        AddAxisInformation(trellisVisualization.Trellis.PageAxis);
        AddAxisInformation(trellisVisualization.Trellis.PanelAxis);
        AddAxisInformation(trellisVisualization.Trellis.RowAxis);
        AddAxisInformation(trellisVisualization.Trellis.ColumnAxis);
      }

      /// <summary>
      /// The map gets the axis name mapped to its expression, overwriting any earlier entry. The
      /// search name gets the expression wrapped in spaces, so " A " followed by " B " becomes " A
      /// B ".
      /// </summary>
      private void AddAxisInformation(Axis axis)
      {
        properties[axis.Name] = axis.Expression;
        sb.Append(' ');
        sb.Append(axis.Expression);
        sb.Append(' ');
      }
    }

    public override string DisplayName
    {
      get { return displayName; }
    }

    public override string DisplayDescription
    {
      get
      {
        // Node is read on every access, so the description follows the visual's current
        // description.
        Visual visual = visualHandle.Node;
        if (visual == null)
          return string.Empty;
        var simpleVisual = visual.As<Visualization>();
        if (simpleVisual != null)
        {
          return simpleVisual.Description;
        }
        return string.Empty;
      }
    }

    public override string Category
    {
      get
      {
        return SearchableCommandCategory.Visualization;
      }
    }

    /// <summary>
    /// The page and the visual are switched inside one transaction, so both reference changes are
    /// made as a single step. The page is found from the visual's own ancestors, not from the
    /// active page.
    /// </summary>
    public override void Invoke(IServiceProvider serviceProvider)
    {
      var visual = visualHandle.LiveNode;
      visual.Transactions.ExecuteTransaction(new Executor(() =>
      {
        var doc = visual.Context.GetAncestor<Document>();
        var page = visual.Context.GetAncestor<Page>();
        doc.ActivePageReference = page;
        page.ActiveVisualReference = visual;
      }));
    }

    /// <summary>
    /// Gets the property value for the specified property.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <returns>The property value.</returns>
    public override object GetPropertyValue(string propertyName)
    {
      string propertyValue;
      // Entries collected at construction take precedence over the base class's properties.
      if (properties.TryGetValue(propertyName, out propertyValue))
      {
        return propertyValue;
      }
      return base.GetPropertyValue(propertyName);
    }

    public override bool HasPropertyValue(string propertyName)
    {
      // Returns true when either this command's map or the base class knows the property.
      return properties.ContainsKey(propertyName) || base.HasPropertyValue(propertyName);
    }

    /// <summary>
    /// Gets the set visual commands for the visuals of the document, those of the active page first.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="useAllPages">Whether to include pages that are not visible to the users.</param>
    /// <returns>The commands.</returns>
    public static IList<SearchableCommand> GetAllSetVisualCommands(Document document, bool useAllPages = true)
    {
      var results = new List<SearchableCommand>();
      // A null document gives an empty list, not null.
      if (document == null)
      {
        return results;
      }

      // One generator is shared by all pages, so the display names are unique across the whole
      // document, even when page and visual titles repeat.
      var generator = new UniqueNameGenerator();

      // The active page's commands come first in the result.
      if (document.ActivePageReference != null)
      {
        AddVisualizationsFromPage(results, generator, document.ActivePageReference);
      }

      foreach (var page in useAllPages ? document.Pages.AllPages : document.Pages.OnlyVisible)
      {
        // The active page was already added above, so it is skipped here to avoid duplicate
        // commands.
        if (page != document.ActivePageReference)
        {
          AddVisualizationsFromPage(results, generator, page);
        }
      }
      return results;
    }

    private static void AddVisualizationsFromPage(List<SearchableCommand> results, UniqueNameGenerator generator, Page page)
    {
      foreach (var visual in page.Visuals)
      {
        try
        {
          // Builds "page title > visual title", which is then made unique.
          var nameBuilder = new StringBuilder();
          nameBuilder.Append(page.Title);
          nameBuilder.Append(' ');
          nameBuilder.Append('>');
          nameBuilder.Append(' ');
          nameBuilder.Append(visual.Title);
          var name = generator.CreateUniqueName(nameBuilder.ToString());
          // Construction runs the visitor. If an ArgumentException is thrown while building the
          // name or the command, that visual gets no command and the loop moves on to the next
          // visual.
          results.Add(new SetActiveVisualCommand(name, new DocumentNodeHandle<Visual>(visual)));
        }
        catch (ArgumentException)
        {
        }
      }
    }
  }
}
