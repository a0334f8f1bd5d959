/*
 * Defines one layer of a map chart: it binds a shape-file data table whose columns are tagged as
 * geometry, bounding-box and center columns, and links that table to the chart's plot table
 * through a data relation. Values derived from the table are runtime properties, each declared
 * with a dependency trigger and a computer. These include the tagged column ids, the x/y ranges,
 * the shape type, the relation columns, the map-to-view row index mappings and a geometry render
 * cache. The undoable table, relation, pending columns and label settings are written by
 * GetObjectData and read back by the deserialization constructor. Marking, picking and
 * bounding-box queries read the tagged columns through row cursors and skip rows whose stored
 * bounds cannot match before decoding any WKB geometry. They then translate map-table rows to plot
 * view rows through the index mappings.
 */
using System;
using HitTestUtilities = Elteno.Dxp.Internal.Utilities.HitTestUtilities;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Point = Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals {
  /// <summary>
  /// Map layer
  /// </summary>
  [Serializable]
[PersistenceVersion(17, 0)]
  [DoNotUseOutsideAssembly]
  internal sealed class MapLayer : DocumentNode {
    /// <summary>
    /// Contains the property names of the map layer.
    /// </summary>
    public abstract class PropertyNames : DocumentNode.PropertyNames {
      /// <summary>
      /// The protected constructor on an abstract class keeps this type a holder of static names
      /// that is never instantiated.
      /// </summary>
      protected PropertyNames() {
      }
      

      /// <summary>
      /// These names key the layer's properties in CreateProperty, DeserializeProperty,
      /// CreateRuntimeProperty and the triggers below, so each name must stay paired with its one
      /// property.
      /// </summary>
      public static readonly PropertyName Columns = CreatePropertyName("Columns");
      public static readonly PropertyName DataRelation = CreatePropertyName("DataRelation");
      public static readonly PropertyName DataTable = CreatePropertyName("DataTable");
      /// <summary>
      /// LabelFont is a FontPropertyName in the OtherLabels font category, and the font accessors
      /// cast it back to FontPropertyName to use the nullable font property methods.
      /// </summary>
      public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.OtherLabels);
      public static readonly PropertyName LabelVisibility = CreatePropertyName("LabelVisibility");
      public static readonly PropertyName MovedMapLabelsDictionary = CreatePropertyName("MovedMapLabelsDictionary");
      public static readonly PropertyName Name = CreatePropertyName("Name");
      public static readonly PropertyName PendingMapColumn = CreatePropertyName("PendingMapColumn");
      public static readonly PropertyName PendingPlotColumn  = CreatePropertyName("PendingPlotColumn");
      public static readonly PropertyName ShapeType = CreatePropertyName("ShapeType");
      public static readonly PropertyName XRange = CreatePropertyName("XRange");
      public static readonly PropertyName YRange = CreatePropertyName("YRange");      
    }

    /// <summary>
    /// Names for runtime and internal properties that are kept out of the public PropertyNames.
    /// DataRelationInvariant names the invariant keeper registered in DeclareInternalEventHandlers,
    /// not a stored value.
    /// </summary>
    private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
      protected PrivatePropertyNames() {
      }

      public static readonly PropertyName DataRelationInvariant = CreatePropertyName("DataRelationInvariant");      
      public static readonly PropertyName GeometryColumn = CreatePropertyName("GeometryColumn");
      public static readonly PropertyName GeometryXCenterColumn = CreatePropertyName("GeometryXCenterColumn");
      public static readonly PropertyName GeometryXMaxColumn = CreatePropertyName("GeometryXMaxColumn");
      public static readonly PropertyName GeometryXMinColumn = CreatePropertyName("GeometryXMinColumn");
      public static readonly PropertyName GeometryYCenterColumn = CreatePropertyName("GeometryYCenterColumn");
      public static readonly PropertyName GeometryYMaxColumn = CreatePropertyName("GeometryYMaxColumn");
      public static readonly PropertyName GeometryYMinColumn = CreatePropertyName("GeometryYMinColumn");
      public static readonly PropertyName LabelColumn = CreatePropertyName("LabelColumn");
      public static readonly PropertyName MapToViewIndexes = CreatePropertyName("MapToViewIndexes");
      public static readonly PropertyName ViewToMapIndexes = CreatePropertyName("ViewToMapIndexes");
      public static readonly PropertyName MapAndViewIndexes = CreatePropertyName("MapAndViewIndexes");            
      public static readonly PropertyName RelationMapColumn = CreatePropertyName("RelationMapColumn");
      public static readonly PropertyName RelationPlotColumn = CreatePropertyName("RelationPlotColumn");      
      public static readonly PropertyName RenderCache = CreatePropertyName("RenderCache");
    }
        
    /// <summary>
    /// The extensions are given without a leading dot because Path.ChangeExtension adds the dot
    /// itself.
    /// </summary>
    internal const string DBF_EXTENSION = "dbf";
    internal const string SHP_EXTENSION = "shp";
    internal const string PRJ_EXTENSION = "prj";
    
    /// <summary>
    /// Every NonSerialized runtime property is rebuilt by InitRuntimeProperties in both
    /// constructors, so none of them is persisted; only the undoable properties pass through
    /// GetObjectData.
    /// </summary>
    [NonSerialized]
    private readonly RuntimeProperty<ImmutableList<string>> columns;
    /// <summary>
    /// Relation between the plot base table and this layer's table. ResolveDataRelation sets it by
    /// lookup, and SetupRelation sets it when it creates a new relation.
    /// </summary>
    private readonly UndoableCrossReferenceProperty<DataRelation> dataRelation;    
    private readonly UndoableCrossReferenceProperty<DataTable> dataTable;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> geometryColumnId;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> geometryXCenterColumnId;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> geometryXMaxColumnId;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> geometryXMinColumnId;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> geometryYCenterColumnId;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> geometryYMaxColumnId;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> geometryYMinColumnId;
    /// <summary>
    /// Read-only label column, created with an empty expression in the public constructor and in
    /// old saves, and serialized like the undoable properties.
    /// </summary>
    private readonly LabelColumn labelColumn;    
    private readonly UndoableProperty<LabelVisibility> labelVisibility;
    [NonSerialized]
    private readonly RuntimeProperty<ImmutableList<ImmutableChunkedList>> mapToViewIndexes;
    [NonSerialized]
    private readonly RuntimeProperty<ImmutableChunkedList> viewToMapIndexes;
    [NonSerialized]
    private readonly RuntimeProperty<MapAndViewIndexesContainer> mapAndViewIndexes;
    private readonly UndoableProperty<MovedMapLabelsDictionary> movedMapLabelsDictionary; 
    /// <summary>
    /// A pending column holds one side of a relation the user has chosen until the other side is
    /// chosen; SetupRelation clears both pending columns.
    /// </summary>
    private readonly UndoableCrossReferenceProperty<DataColumn> pendingMapColumn;
    private readonly UndoableCrossReferenceProperty<DataColumn> pendingPlotColumn;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> relationMapColumn;
    [NonSerialized]
    private readonly RuntimeProperty<Guid> relationPlotColumn;
    [NonSerialized]
    private readonly RuntimeProperty<ImmutableObjectCache<int, RenderableGeometry>> renderCache;
    [NonSerialized]
    private readonly RuntimeProperty<ShapeFileType> shapeFileType;
    [NonSerialized]
    private readonly RuntimeProperty<Range> xRange;
    [NonSerialized]
    private readonly RuntimeProperty<Range> yRange;

    /// <summary>
    /// Column-derived ids depend on which columns the table holds and on their data types.
    /// </summary>
    private static readonly StatelessDependencyDeclarer ColumnTrigger = CreateColumnTrigger;

    /// <summary>
    /// Lists the current table's column names; when there is no table the result is an empty list
    /// rather than null.
    /// </summary>
    private static readonly StatelessPropertyComputer<ImmutableList<string>> ColumnsCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer) node;
          var builder = new ImmutableListBuilder<string>();
          if(mapLayer.DataTable != null) {
            builder.AddRange(mapLayer.DataTable.Columns.Names);
          }
          return builder.Build();
        };

    /// <summary>
    /// Each of the seven geometry computes below looks in the current table for the column tagged
    /// with the matching MapDataSourceColumn name and data type. When no column matches, the result
    /// is Guid.Empty, and the Geometry* column properties then resolve to null.
    /// </summary>
    private static readonly StatelessPropertyComputer<Guid> GeometryColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer) node;
          return mapLayer.FindMapColumn(MapDataSourceColumn.Geometry.Name, MapDataSourceColumn.Geometry.DataType);
        };    
        
    private static readonly StatelessPropertyComputer<Guid> GeometryXCenterColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer) node;
          return mapLayer.FindMapColumn(MapDataSourceColumn.XCenter.Name, MapDataSourceColumn.XCenter.DataType);
        };    
        
    private static readonly StatelessPropertyComputer<Guid> GeometryXMaxColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer) node;
          return mapLayer.FindMapColumn(MapDataSourceColumn.XMax.Name, MapDataSourceColumn.XMax.DataType);
        };    
        
    private static readonly StatelessPropertyComputer<Guid> GeometryXMinColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer) node;
          return mapLayer.FindMapColumn(MapDataSourceColumn.XMin.Name, MapDataSourceColumn.XMin.DataType);
        };    
        
    private static readonly StatelessPropertyComputer<Guid> GeometryYCenterColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer) node;
          return mapLayer.FindMapColumn(MapDataSourceColumn.YCenter.Name, MapDataSourceColumn.YCenter.DataType);
        };    
        
    private static readonly StatelessPropertyComputer<Guid> GeometryYMaxColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer) node;
          return mapLayer.FindMapColumn(MapDataSourceColumn.YMax.Name, MapDataSourceColumn.YMax.DataType);
        };    
        
    private static readonly StatelessPropertyComputer<Guid> GeometryYMinColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer) node;
          return mapLayer.FindMapColumn(MapDataSourceColumn.YMin.Name, MapDataSourceColumn.YMin.DataType);
        };    
            
    /// <summary>
    /// The three index computes delegate to the static Create methods below. The map-to-view and
    /// view-to-map mappings both read MapAndViewIndexes, so that container is computed before
    /// either list.
    /// </summary>
    private static readonly StatelessPropertyComputer<ImmutableList<ImmutableChunkedList>> MapToViewIndexesCompute =
        delegate(DocumentNode node)
        {
          return CreateMapToViewIndexes((MapLayer) node);
        };

    private static readonly StatelessPropertyComputer<ImmutableChunkedList> ViewToMapIndexesCompute =
        delegate(DocumentNode node)
        {
          return CreateViewToMapIndexes((MapLayer)node);
        };

    private static readonly StatelessPropertyComputer<MapAndViewIndexesContainer> MapAndViewIndexesCompute =
        delegate(DocumentNode node)
        {
          return CreateMapAndViewIndexes((MapLayer)node);
        };

    /// <summary>
    /// Number of detail-level slots reserved per row in the render cache key built by
    /// GetRenderableGeometry.
    /// </summary>
    internal static int LEVELCOUNT = 12;

    /// <summary>
    /// Builds the per-feature map-to-view mappings from the parallel map and view row lists held in
    /// MapAndViewIndexes. This requires a MapChart ancestor.
    /// </summary>
    private static ImmutableList<ImmutableChunkedList> CreateMapToViewIndexes(MapLayer mapLayer)
    {
      bool isTrellising = mapLayer.Context.GetAncestor<MapChart>().Trellis.IsTrellising;
      FeatureMap trellisFeatureMap = mapLayer.GetFeatureMap();
      ChunkedList<int> mapRows = mapLayer.MapAndViewIndexes.MapRows.List;
      ChunkedList<int> viewRows = mapLayer.MapAndViewIndexes.ViewRows.List;

      // A trellis feature map is passed only when trellising is on and a map exists; otherwise
      // null is passed.
      return MapDataModel.ComputeMapToViewIndexesForAllFeatures(mapLayer, (isTrellising && trellisFeatureMap != null) ? trellisFeatureMap : null, mapRows, viewRows);
    }

    /// <summary>
    /// Inverts the parallel MapRows/ViewRows lists into a list indexed by view row. For example,
    /// with 3 view rows, viewIndexes [0,2,0] and mapIndexes [4,7,9], the result is [4,-1,7] and
    /// oneToOne is false, because view row 0 is hit a second time by map row 9.
    /// </summary>
    private static ImmutableChunkedList CreateViewToMapIndexes(MapLayer mapLayer)
    {
      IList<int> mapIndexes = mapLayer.MapAndViewIndexes.MapRows.List;
      IList<int> viewIndexes = mapLayer.MapAndViewIndexes.ViewRows.List;
      PlotDataModel plotDataModel = mapLayer.Context.GetAncestor<Visualization>().PlotDataModel;
      // With no plot view the count is 0, and the result is an empty list flagged one-to-one.
      int cnt = plotDataModel.View?.GetRowCount() ?? 0;
      ChunkedList<int> mapViewIndexToMapIndexMapping = new ChunkedList<int>(cnt);
      var oneToOne = true;

      // Every view row starts unmapped at -1, so rows that no pair reaches stay -1.
      for(int i = 0; i < cnt; i++) {
        mapViewIndexToMapIndexMapping.Add(-1);
      }

      // The two lists are parallel: position i pairs viewIndexes[i] with mapIndexes[i]. Pairs with
      // a negative side on either list are skipped.
      for(int i = 0; i < viewIndexes.Count; i++) {
        var viewRowIndex = viewIndexes[i];

        if(viewRowIndex >= 0) {
          var mapRowIndex = mapIndexes[i];

          if(mapRowIndex >= 0) {
            // The first map row seen for a view row wins. A later map row for the same view row
            // only clears oneToOne and does not replace the value.
            if(mapViewIndexToMapIndexMapping[viewRowIndex] == -1) {
              mapViewIndexToMapIndexMapping[viewRowIndex] = mapRowIndex;                    
            } else {
              oneToOne = false;
            }            
          }
        }
      }

      return new ImmutableChunkedList(mapViewIndexToMapIndexMapping, oneToOne);
    }

    /// <summary>
    /// The container is constructed from the layer itself; CreateMapToViewIndexes and
    /// CreateViewToMapIndexes both read its MapRows and ViewRows lists.
    /// </summary>
    private static MapAndViewIndexesContainer CreateMapAndViewIndexes(MapLayer mapLayer)
    {
      return new MapAndViewIndexesContainer(mapLayer);
    }

    /// <summary>
    /// Creates a new map layer.
    /// </summary>
    public MapLayer() {
      // The label font default comes from the user's visualization preferences, so the
      // PreferenceManager service must be reachable through Context when the layer is constructed.
      PreferenceManager preferencesManager = Context.GetService<PreferenceManager>();

      VisualizationPreferences visualizationPreferences = preferencesManager.GetPreference<VisualizationPreferences>();

      // Table, relation and pending columns start empty. The relation is later filled by
      // ResolveDataRelation or SetupRelation.
      CreateProperty(PropertyNames.DataTable, out dataTable, null);
      CreateProperty(PropertyNames.DataRelation, out dataRelation, null);
      CreateProperty(PropertyNames.PendingMapColumn, out pendingMapColumn, null);
      CreateProperty(PropertyNames.PendingPlotColumn, out pendingPlotColumn, null);
      CreateReadOnlyProperty(PrivatePropertyNames.LabelColumn, new LabelColumn(string.Empty), out labelColumn);      
      // Seeds the nullable label font with the preference's other-labels font.
      SetNullableProperty((FontPropertyName)PropertyNames.LabelFont, (FontInfo?)visualizationPreferences.OtherLabelFontInfo);
      // Labels start visible for all items, and the moved-labels dictionary starts empty.
      CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, Visuals.LabelVisibility.All);
      CreateProperty(PropertyNames.MovedMapLabelsDictionary, out movedMapLabelsDictionary, new MovedMapLabelsDictionary());
           
      // Runtime properties are created after the undoable ones; the same call ends the
      // deserialization constructor, so both paths end with the same derived properties.
      InitRuntimeProperties(out geometryColumnId, out geometryXMinColumnId, out geometryYMinColumnId, out geometryXMaxColumnId, out geometryYMaxColumnId, out geometryXCenterColumnId, out geometryYCenterColumnId, out shapeFileType, out xRange, out yRange, out columns, out relationMapColumn, out relationPlotColumn, out mapToViewIndexes, out viewToMapIndexes, out mapAndViewIndexes, out renderCache);
    }

    /// <summary>
    /// Reads the properties in the same order as GetObjectData writes them. Saves older than
    /// persistence version 8 carry no label data.
    /// </summary>
    private MapLayer(SerializationInfo info, StreamingContext context)
      : base(info, context) {
      PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(MapLayer));

      DeserializeProperty(info, context, PropertyNames.DataTable, out dataTable);
      DeserializeProperty(info, context, PropertyNames.DataRelation, out dataRelation);
      DeserializeProperty(info, context, PropertyNames.PendingMapColumn, out pendingMapColumn);
      DeserializeProperty(info, context, PropertyNames.PendingPlotColumn, out pendingPlotColumn);      
      // From version 8 on, the label column, label font, label visibility and moved labels are
      // read from the save.
      if(persistedVersion.GreaterThanOrEqual(8, 0)) {
        DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LabelColumn, out labelColumn);
        DeserializeProperty(info, context, (FontPropertyName)PropertyNames.LabelFont);
        DeserializeProperty(info, context, PropertyNames.LabelVisibility, out labelVisibility);
        DeserializeProperty(info, context, PropertyNames.MovedMapLabelsDictionary, out movedMapLabelsDictionary);
      } else {
        // Add properties filled up with default values when deserializing an old save.
        CreateReadOnlyProperty(PrivatePropertyNames.LabelColumn, new LabelColumn(string.Empty), out labelColumn);
        // Old saves get the same label defaults as the public constructor. The label font is not
        // set on this branch.
        CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, Visuals.LabelVisibility.All);
        CreateProperty(PropertyNames.MovedMapLabelsDictionary, out movedMapLabelsDictionary, new MovedMapLabelsDictionary());
      }      

      InitRuntimeProperties(out geometryColumnId, out geometryXMinColumnId, out geometryYMinColumnId, out geometryXMaxColumnId, out geometryYMaxColumnId, out geometryXCenterColumnId, out geometryYCenterColumnId, out shapeFileType, out xRange, out yRange, out columns, out relationMapColumn, out relationPlotColumn, out mapToViewIndexes, out viewToMapIndexes, out mapAndViewIndexes, out renderCache);      
    }

    /// <summary>
    /// Names of all columns of the current table, recomputed when the table's row count trigger
    /// fires.
    /// </summary>
    public ImmutableList<string> Columns {
      get { return columns.Value; }
    }
    
    public SfFont LabelFont {
      // The getter resolves the font through LabelFontMetadata, so the containment lookup below
      // also applies here, and returns a cached font instance.
      get { return LabelFontMetadata.ToFontInfo().ToCachedFont(); }
      set {
        // Null is rejected before a FontInfo is built from the value.
        Robustness.ValidateArgumentNotNull("value", value);
        LabelFontInfo = new FontInfo(value);
      }
    }

    public FontMetadata LabelFontMetadata {
      // The font is resolved with the TrellisPanelContent containment model rather than read
      // straight from this node's own nullable property.
      get { return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata(); }
      set {
        Robustness.ValidateArgumentNotNull("value", value);
        LabelFontInfo = value.ToFontInfo();
      }
    }

    /// <summary>
    /// Raw nullable font stored on this node. Both public font setters end here.
    /// </summary>
    internal FontInfo? LabelFontInfo {
      get { return GetNullableProperty((FontPropertyName)PropertyNames.LabelFont); }
      set { SetNullableProperty((FontPropertyName)PropertyNames.LabelFont, value); }
    }

    public LabelVisibility LabelVisibility {
      get { return labelVisibility.Value; }
      set { labelVisibility.Value = value; }
    }

    /// <summary>
    /// The layer has no name of its own: it reads and renames the bound data table, so a data table
    /// must be assigned.
    /// </summary>
    public string Name {
      get { return DataTable.Name; }
      set { DataTable.Name = value; }
    }

    /// <summary>
    /// Overall x extent of the map data, or Range.InvalidRange when the bound columns are missing
    /// or hold no valid values.
    /// </summary>
    public Range XRange {
      get { return xRange.Value; }
    }

    public Range YRange {
      get { return yRange.Value; }
    }
    
    /// <summary>
    /// Gets the data relation.
    /// </summary>    
    [DoNotUseOutsideAssembly]
    internal DataRelation DataRelation
    {
      get { return dataRelation.Value; }
      private set { dataRelation.Value = value; }
    }

    /// <summary>
    /// Gets the data table.
    /// </summary>
    internal DataTable DataTable
    {
      get { return dataTable.Value; }
      private set { dataTable.Value = value; }
    }

    /// <summary>
    /// Gets the geometry column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal DataColumn GeometryColumn
    {
      // Each Geometry* getter resolves its runtime column id against the current table. The result
      // is null when there is no table or no column with that id, so callers check for null or
      // call ValidateColumns first.
      get
      {
        DataColumn column;
        if (DataTable != null && DataTable.Columns.TryGetValue(geometryColumnId.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the geometry xCenter column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal DataColumn GeometryXCenterColumn
    {
      get
      {
        DataColumn column;
        if (DataTable != null && DataTable.Columns.TryGetValue(geometryXCenterColumnId.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the geometry xMax column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal DataColumn GeometryXMaxColumn
    {
      get
      {
        DataColumn column;
        if (DataTable != null && DataTable.Columns.TryGetValue(geometryXMaxColumnId.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the geometry xMin column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal DataColumn GeometryXMinColumn
    {
      get
      {
        DataColumn column;
        if (DataTable != null && DataTable.Columns.TryGetValue(geometryXMinColumnId.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the geometry yCenter column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal DataColumn GeometryYCenterColumn
    {
      get
      {
        DataColumn column;
        if (DataTable != null && DataTable.Columns.TryGetValue(geometryYCenterColumnId.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the geometry yMax column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal DataColumn GeometryYMaxColumn
    {
      get
      {
        DataColumn column;
        if (DataTable != null && DataTable.Columns.TryGetValue(geometryYMaxColumnId.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the geometry yMin column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal DataColumn GeometryYMinColumn
    {
      get
      {
        DataColumn column;
        if (DataTable != null && DataTable.Columns.TryGetValue(geometryYMinColumnId.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the data values to draw as label on the map layer
    /// </summary>
    /// <value>The data values to draw as label on the map layer</value>    
    internal LabelColumn LabelColumn {
      get { return labelColumn; }
    }

    /// <summary>
    /// Gets the mapping from the rows in the map data table to the rows in the plot view, per trellis feature.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal ImmutableList<ImmutableChunkedList> MapToViewIndexes
    {
      get { return mapToViewIndexes.Value; }
    }
    
    /// <summary>
    /// Gets the mapping between the rows in the data view and the rows in the map data table.  
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal IList<int> ViewToMapIndexes
    {
      // Exposes only the list inside the cached ImmutableChunkedList; its one-to-one flag is not
      // exposed here.
      get { return viewToMapIndexes.Value.List;}
    }

    [DoNotUseOutsideAssembly]
    internal MapAndViewIndexesContainer MapAndViewIndexes
    {
      get { return mapAndViewIndexes.Value; }
    }

    internal MovedMapLabelsDictionary MovedMapLabelsDictionary { get { return movedMapLabelsDictionary.Value; } }

    [DoNotUseOutsideAssembly]
    internal DataCache<int, RenderableGeometry> RenderCache
    {
      // Returns the object cache inside the runtime property. A new one replaces it whenever
      // RenderCacheTrigger fires.
      get { return renderCache.Value.ObjectCache; }
    }

    /// <summary>
    /// Gets the map shape file type.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal ShapeFileType ShapeFileType
    {
      get { return shapeFileType.Value; }
    }

    /// <summary>
    /// Relation-side column in this layer's table. It is null when there is no table, no relation
    /// column id, or the id is not found.
    /// </summary>
    private DataColumn RelationMapColumn
    {
      get
      {
        DataColumn column;
        if (DataTable != null && relationMapColumn.Value != Guid.Empty && DataTable.Columns.TryGetValue(relationMapColumn.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    private DataColumn RelationPlotColumn
    {
      get
      {
        // The plot side is looked up in the PlotDataModel service's base table rather than in this
        // layer's table.
        PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
        DataColumn column;
        if (plotDataModel != null && plotDataModel.BaseTable != null && relationPlotColumn.Value != Guid.Empty && plotDataModel.BaseTable.Columns.TryGetValue(relationPlotColumn.Value, out column))
        {
          return column;
        }
        return null;
      }
    }

    private static readonly StatelessDependencyDeclarer RelationColumnsTrigger = CreateRelationColumnsTrigger;
    
    /// <summary>
    /// Finds which side of the relation is this layer's table and returns the id of the first
    /// column that the relation expression names for that table, or Guid.Empty if neither side
    /// matches.
    /// </summary>
    private static readonly StatelessPropertyComputer<Guid> RelationMapColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer)node;
          DataRelation relation = mapLayer.DataRelation;
          if(mapLayer.DataTable != null && relation != null) {
		        // The expression is parsed again on each computation; GetColumnName(0, tableName)
		        // takes the first column qualified by that table's name.
		        RelationExpressionParsed relationExpression = RelationExpressionParsed.Create(relation.Expression);

            if(mapLayer.DataTable == relation.RightTable) {
              QualifiedName columnName = relationExpression.GetColumnName(0, relation.RightTable.Name);
              return relation.RightTable.Columns[columnName.Name].Id;
            } else if(mapLayer.DataTable == relation.LeftTable) {
              QualifiedName columnName = relationExpression.GetColumnName(0, relation.LeftTable.Name);
              return relation.LeftTable.Columns[columnName.Name].Id;
            } 
          }
          return Guid.Empty;
        };    
        
    /// <summary>
    /// Mirror of RelationMapColumnCompute for the plot base table. It additionally requires
    /// relation.IsValid, which the map-side compute does not check.
    /// </summary>
    private static readonly StatelessPropertyComputer<Guid> RelationPlotColumnCompute =
        delegate(DocumentNode node) 
        {
          MapLayer mapLayer = (MapLayer)node;
          DataRelation relation = mapLayer.DataRelation;
          PlotDataModel plotDataModel = mapLayer.Context.GetService<PlotDataModel>();

          if(plotDataModel != null && plotDataModel.BaseTable != null && relation != null && relation.IsValid) {
		        RelationExpressionParsed relationExpression = RelationExpressionParsed.Create(relation.Expression);

            if(plotDataModel.BaseTable == relation.RightTable) {
              QualifiedName columnName = relationExpression.GetColumnName(0, relation.RightTable.Name);
              return relation.RightTable.Columns[columnName.Name].Id;
            } else if(plotDataModel.BaseTable == relation.LeftTable) {
              QualifiedName columnName = relationExpression.GetColumnName(0, relation.LeftTable.Name);
              return relation.LeftTable.Columns[columnName.Name].Id;
            } 
          }
          return Guid.Empty;
        };

    /// <summary>
    /// Each time RenderCacheTrigger fires, the cache is replaced by a fresh empty one, so
    /// geometries cached for an earlier table or row count are dropped.
    /// </summary>
    private static readonly StatelessPropertyComputer<ImmutableObjectCache<int, RenderableGeometry>> RenderCacheCompute =
        delegate(DocumentNode node) {
          return new ImmutableObjectCache<int, RenderableGeometry>(false);
        };

    /// <summary>
    /// Fires when the DataTable property changes or when the row count of the current table
    /// changes.
    /// </summary>
    private static readonly StatelessDependencyDeclarer RenderCacheTrigger = delegate(DocumentNode node) {
          return Trigger.CreateMutablePropertyTrigger<DataTable>(node, PropertyNames.DataTable, DataTable.PropertyNames.RowCount);
        };

    /// <summary>
    /// Fires on a new layer table or chart table reference, on additions and removals of tables or
    /// relations, and on any relation's IsValid or Expression change.
    /// </summary>
    private Trigger GetDataRelationTrigger(MapChart mapChart, DataManager dataManager) {
      return Trigger.CreateCompositeTrigger(
          Trigger.CreatePropertyTrigger(this, PropertyNames.DataTable),
          Trigger.CreatePropertyTrigger(mapChart.Data, VisualizationData.PropertyNames.DataTableReference),
          Trigger.CreatePropertyTrigger(dataManager.Tables, DataTableCollection.PropertyNames.Items),
          Trigger.CreatePropertyTrigger(dataManager.Relations, DataRelationCollection.PropertyNames.Items),
          Trigger.CreateSubTreeTrigger(dataManager.Relations, typeof(DataRelation), DataRelation.PropertyNames.IsValid),
          Trigger.CreateSubTreeTrigger(dataManager.Relations, typeof(DataRelation), DataRelation.PropertyNames.Expression));
    }

    /// <summary>
    /// Keeps DataRelation equal to the relation that the data manager holds between the plot base
    /// table and this layer's table.
    /// </summary>
    private void ResolveDataRelation() {
      // The relation is cleared first, so it stays null when a service, the layer table or the
      // base table is missing.
      DataRelation = null;

      DataManager dataManager = Context.GetService<DataManager>();
      PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
      if(dataManager != null && plotDataModel != null) {
        DataTable dataTable = DataTable;
        DataTable baseTable = plotDataModel.BaseTable;        
        if(dataTable != null && baseTable != null) {
          // The base table is passed first, matching the plot-then-map order used by
          // SetupRelation.
          DataRelation relation = dataManager.Relations.FindRelation(baseTable, dataTable);

          DataRelation = relation;
        }
      }
    }

    /// <summary>
    /// Retrieves the geometry for the specified row, at the specified level of detail.
    /// </summary>
    /// <param name="cache">The cache to use.</param>
    /// <param name="rowIndex">The row index.</param>
    /// <param name="geometryCursor">The geometry data cursor.</param>
    /// <param name="mapBoundingBox">The map geometry bounding box.</param>
    /// <param name="level">The level of detail.</param>
    internal static RenderableGeometry GetRenderableGeometry(DataCache<int, RenderableGeometry> cache, int rowIndex, ExpressionCursor<BinaryLargeObject> geometryCursor, BoundingBox mapBoundingBox, int level) {
      // Decodes and caches one row's geometry at one detail level, keyed as rowIndex * LEVELCOUNT
      // + level. For example, row 5 at level 3 gives key 63. A cache hit returns without decoding
      // the WKB blob; the cursor must already be positioned on rowIndex.
      var ignoreNegativeRing = level <= LEVELCOUNT;

      int cacheIdx = rowIndex * LEVELCOUNT + level;
      RenderableGeometry renderableGeometry;

      // Have we already cached the renderable geometry?
      if (!cache.TryGetValue(cacheIdx, out renderableGeometry))
      {
        // No, so create it and add it to the cache.
        renderableGeometry = RenderableGeometryFactory.Create(WKBGeometry.CreateSlow(geometryCursor.CurrentValue), mapBoundingBox, level, ignoreNegativeRing);
        // The new geometry is stored before it is returned, so later calls for the same row and
        // level return this same instance.
        cache.Set(cacheIdx, renderableGeometry);
        return renderableGeometry;
      }

      return renderableGeometry;
    }

    /// <summary>
    /// A table is accepted only if all seven tagged map columns are found, and a null table is
    /// rejected. ValidateColumns applies the same test to the bound table.
    /// </summary>
    internal static bool ValidateDataTable(DataTable table)
    {
      if (table == null)
      {
        return false;
      }

      return
          FindMapColumn(table, MapDataSourceColumn.Geometry.Name, MapDataSourceColumn.Geometry.DataType) != Guid.Empty &&
          FindMapColumn(table, MapDataSourceColumn.XMin.Name, MapDataSourceColumn.XMin.DataType) != Guid.Empty &&
          FindMapColumn(table, MapDataSourceColumn.XMax.Name, MapDataSourceColumn.XMax.DataType) != Guid.Empty &&
          FindMapColumn(table, MapDataSourceColumn.YMin.Name, MapDataSourceColumn.YMin.DataType) != Guid.Empty &&
          FindMapColumn(table, MapDataSourceColumn.YMax.Name, MapDataSourceColumn.YMax.DataType) != Guid.Empty &&
          FindMapColumn(table, MapDataSourceColumn.XCenter.Name, MapDataSourceColumn.XCenter.DataType) != Guid.Empty &&
          FindMapColumn(table, MapDataSourceColumn.YCenter.Name, MapDataSourceColumn.YCenter.DataType) != Guid.Empty;
    }

    [DoNotUseOutsideAssembly]
    internal static DataTable CreateMapDataTable(string filePath, DataManager dataManager)
    {
      // A sibling .dbf file, such as roads.dbf next to roads.shp, is passed as the attribute file
      // when it exists; otherwise only the shape file is read.
      var dbfFilePath = Path.ChangeExtension(filePath, DBF_EXTENSION);

      DataSource dataSource = File.Exists(dbfFilePath) ?
        new ShapeFileDataSource(filePath, new[] { dbfFilePath }) :
        new ShapeFileDataSource(filePath);

      // The table name comes from the data source's title and is made unique among the existing
      // tables before the table is added to the data manager.
      string tableName = dataManager.Tables.CreateUniqueName(dataSource.DocumentTitle);
      DataTable dataTable = dataManager.Tables.Add(tableName, dataSource);

      return dataTable;
    }

    /// <summary>
    /// Assigns the data table if it contains the required map columns.
    /// </summary>
    /// <param name="table">The table with the map data.</param>
    internal void AssignDataTable(DataTable table)
    {
      // A table that fails ValidateDataTable is ignored without notice, and the current table
      // stays bound.
      if (ValidateDataTable(table))
      {
        // The assignment runs in an internal transaction, inside which triggers on DataTable
        // respond to the change.
        InternalTransaction(delegate()
        {
          DataTable = table;
        });
      }
    }  

    /// <summary>
    /// Gets references to both center-columns, if there are any.
    /// </summary>
    /// <returns>True if there are references to both center-columns.</returns>
    internal bool GetCenterColumns(out DataColumn xCenter, out DataColumn yCenter)
    {
      // Both out values are always assigned, possibly null; the result is true only when both
      // center columns resolve.
      xCenter = GeometryXCenterColumn;
      yCenter = GeometryYCenterColumn;

      return xCenter != null && yCenter != null;
    }

    /// <summary>
    /// Gets the plot expression contained in the relation expression.
    /// </summary>
    internal PlotExpressionParsed GetColumnRelationExpression()
    {
      // Builds a categorical plot expression from every column that the relation expression names
      // in the plot column's own table. It returns EmptyCategorical when no plot column or table
      // is found, or when the parsed relation is invalid.
      DataColumn plotColumn = GetPlotColumn();
      if (plotColumn == null)
      {
        return PlotExpressionParsed.EmptyCategorical;
      }

      DataTable dataTable = plotColumn.Context.GetAncestor<DataTable>();
      if (dataTable == null)
      {
        return PlotExpressionParsed.EmptyCategorical;
      }      

      if (DataRelation.ParsedExpression.IsValid)
      {
        PlotExpressionParsed retVal = PlotExpressionParsed.EmptyCategorical;
        // For a relation on Sales.Region and Sales.Year, for example, this adds Region and then
        // Year as categorical columns.
        foreach (QualifiedName columnName in DataRelation.ParsedExpression.GetColumnNames(dataTable.Name))
        {
          retVal = retVal.Add(PlotExpressionParsed.ColumnCategorical(columnName));
        }
        return retVal;
      }

      return PlotExpressionParsed.EmptyCategorical;
    }    

    /// <summary>
    /// Gets the feature map for the trellis case.
    /// </summary>
    /// <returns>The trellis feature map of the plot data model.</returns>
    [DoNotUseOutsideAssembly]
    internal FeatureMap GetFeatureMap() {
      // Asks the PlotDataModel service for its feature map under a fixed key;
      // CreateMapToViewIndexes uses it only while trellising.
      PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
      return plotDataModel.GetFeatureMap("TRELLIS_FEATURE_MAP");
    }

    /// <summary>
    /// Computes the filtered bounding box from the data columns
    /// </summary>
    /// <param name="filteredBoundingBox">If the call succeed, contains the filtered bounding box, otherwise it's an empty bounding box</param>
    /// <returns>True, if the map bounding box could be computed otherwise returns false</returns>
    [DoNotUseOutsideAssembly]
    internal bool GetFilteredBoundingBox(out BoundingBox filteredBoundingBox) {
      // Computes the bounds over the filtered rows of the four bound columns. If any of the four
      // has no valid value, the method returns false with an empty box.
      filteredBoundingBox = new BoundingBox();

      Page page = this.Context.GetAncestor<Page>();
      DataManager dataManager = this.Context.GetService<DataManager>();

      IndexSet filterSelections = null; 
      
      // The page's active filtering is used when the page has one; otherwise the data manager's
      // default filtering decides which rows count.
      if(page != null && page.ActiveFilteringSelectionReference != null) {
        filterSelections = page.ActiveFilteringSelectionReference.GetSelection(DataTable).AsIndexSet();
      } else {
        filterSelections = dataManager.Filterings.DefaultFilteringReference.GetSelection(DataTable).AsIndexSet();
      }

      // Sentinels mark a bound that is still unset: a min stays at Double.MaxValue and a max at
      // Double.MinValue until a valid value replaces it.
      double xMin = Double.MaxValue;
      double yMin = Double.MaxValue;
      double xMax = Double.MinValue;
      double yMax = Double.MinValue;

      var xMinValue = GeometryXMinColumn.RowValues.GetMinNumericValue(filterSelections);
      if (xMinValue.HasValidValue)
      {
        xMin = xMinValue.ValidValue;
      }

      var xMaxValue = GeometryXMaxColumn.RowValues.GetMaxNumericValue(filterSelections);
      if (xMaxValue.HasValidValue)
      {
        xMax = xMaxValue.ValidValue;
      }

      var yMinValue = GeometryYMinColumn.RowValues.GetMinNumericValue(filterSelections);
      if (yMinValue.HasValidValue)
      {
        yMin = yMinValue.ValidValue;
      }

      var yMaxValue = GeometryYMaxColumn.RowValues.GetMaxNumericValue(filterSelections);
      if (yMaxValue.HasValidValue)
      {
        yMax = yMaxValue.ValidValue;
      }

      // For example, if only the filtered x values are valid (xMin 2, xMax 8), yMin and yMax stay
      // at their sentinels, valid is false, and the box stays empty.
      var valid = xMin < Double.MaxValue && xMax > Double.MinValue && yMin < Double.MaxValue && yMax > Double.MinValue;
 
      if (valid) {
        filteredBoundingBox = new BoundingBox(new Range(xMin, xMax), new Range(yMin, yMax));
      }

      return valid;
    }    

    /// <summary>
    /// Returns a configured map column relation based data column, if available.
    /// </summary>
    /// <returns>A data column or null.</returns>
    internal DataColumn GetMapColumn() {
      // Only a relation that already exists yields a column here; pending choices are ignored.
      return RelationMapColumn;
    }      
    
    /// <summary>
    /// Gets the pseudo configured map column or configuration pending column, if that is available and no actual mapping has been configured.
    /// </summary>
    /// <returns>A data column or null.</returns>
    internal DataColumn GetPendingMapColumn() {
      // A map column from an existing relation takes precedence; otherwise the column chosen but
      // not yet paired is returned, which may be null.
      DataColumn dataColumn = GetMapColumn();
      if (dataColumn != null) {
        return dataColumn;
      }

      return pendingMapColumn.Value;
    }

    /// <summary>
    /// Gets the pseudo configured plot column or configuration pending column, if that is available and no actual mapping has been configured.
    /// </summary>
    /// <returns>A data column or null.</returns>
    internal DataColumn GetPendingPlotColumn() {
      DataColumn dataColumn = GetPlotColumn();
      if (dataColumn != null) {
        return dataColumn;
      }

      return pendingPlotColumn.Value;
    }

    /// <summary>
    /// Returns a configured plot column relation based data column, if available.
    /// </summary>
    /// <returns>A data column or null.</returns>
    internal DataColumn GetPlotColumn() {
      return RelationPlotColumn;
    }    
                        
    /// <summary>
    /// Gets the trellis feature index or 0 if trellising is not active.
    /// </summary>
    /// <param name="panel">The drawing panel.</param>
    /// <returns>The trellis feature index or 0</returns>
    [DoNotUseOutsideAssembly]
    internal int GetInteractiveMapTrellisFeatureOrZero(Plot2dPanel panel) {
      // The panel's trellis feature index is used only for an interactive-map background; any
      // other background, or a negative index, gives feature 0.
      if(Context.GetAncestor<MapChart>().BackgroundType == BackgroundType.InteractiveMap) {
        var featureIdx = panel.TrellisFeatureIndex;
        return featureIdx >= 0 ? featureIdx : 0;
      } 
      return 0;
    }

    [DoNotUseOutsideAssembly]
    internal bool IsOneToManyMapping(Plot2dPanel panel)
    {
      // With no computed features the answer is false. Otherwise it reports whether the chosen
      // feature's map-to-view list is flagged as not one-to-one.
      return MapToViewIndexes.Count != 0 ? !MapToViewIndexes[GetInteractiveMapTrellisFeatureOrZero(panel)].OneToOneMapping : false ;
    }

    /// <summary>
    /// Lists localized descriptions of the missing tagged columns, in the same order as
    /// ValidateColumns checks them; the array is empty when all seven resolve.
    /// </summary>
    internal string[] ListMissingColumns() {
      var missing = new List<string>();

      if (GeometryColumn == null) {
        missing.Add(Properties.Resources.MapChartGeometryColumnDescription);
      }

      if (GeometryXMinColumn == null) {
        missing.Add(Properties.Resources.MapChartXMinColumnDescription);
      }

      if (GeometryXMaxColumn == null) {
        missing.Add(Properties.Resources.MapChartXMaxColumnDescription);
      }

      if (GeometryYMinColumn == null) {
        missing.Add(Properties.Resources.MapChartYMinColumnDescription);
      }

      if (GeometryYMaxColumn == null) {
        missing.Add(Properties.Resources.MapChartYMaxColumnDescription);
      }

      if (GeometryXCenterColumn == null) {
        missing.Add(Properties.Resources.MapChartXCenterColumnDescription);
      }

      if (GeometryYCenterColumn == null) {
        missing.Add(Properties.Resources.MapChartYCenterColumnDescription);
      }

      return missing.ToArray();
    }

    internal void OnMarkPanel(Plot2dPanel panel, Plot2dMarkInfo markInfo, IndexSet mapRows, IList<Point> polygon, BoundingBox bounds) {
      // Nothing is marked when any tagged column is missing or the panel shows no rows.
      if (!ValidateColumns() || panel.Rows.Count == 0)
      {
        return;
      }

      // The trellis feature picks which map-to-view list translates map rows into plot view rows.
      var featureIdx = GetInteractiveMapTrellisFeatureOrZero(panel);
      ChunkedList<int> mapPlotIndexes = MapToViewIndexes[featureIdx].List;
      if (mapPlotIndexes.Count > 0)
      {
        // All cursors come from one builder, so they advance together over the same rows of the
        // map table.
        DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(DataTable);
        ExpressionCursor<BinaryLargeObject> geometryCursor = rowCursorBuilder.Create<BinaryLargeObject>(GeometryColumn);
        ExpressionCursor<double> xMinCursor = rowCursorBuilder.Create<double>(GeometryXMinColumn);
        ExpressionCursor<double> xMaxCursor = rowCursorBuilder.Create<double>(GeometryXMaxColumn);
        ExpressionCursor<double> yMinCursor = rowCursorBuilder.Create<double>(GeometryYMinColumn);
        ExpressionCursor<double> yMaxCursor = rowCursorBuilder.Create<double>(GeometryYMaxColumn);

        // Only the map rows that the caller passed in are visited.
        rowCursorBuilder.Where(mapRows);
        // Rows with an invalid value in any bound are dropped, so the comparisons below always use
        // real numbers.
        rowCursorBuilder.WhereAllValid(xMaxCursor, xMinCursor, yMaxCursor, yMinCursor);

        ExpressionCursor<int> rowIndexCursor = rowCursorBuilder.CreateRowIndex();
        using (DataRowCursor2 dataRowCursor = rowCursorBuilder.Build()) {
          while (dataRowCursor.MoveNext())
          {
            // The row index cursor yields the map-table row, which is then translated to a plot
            // view row; a negative value means the row has no view row and is skipped.
            int currentRowIndex = mapPlotIndexes[rowIndexCursor.CurrentValue];
            if (currentRowIndex >= 0)
            {
              // A rectangle that fully contains a row's bounds (strict comparisons) marks the row
              // without decoding its geometry.
              if (markInfo.IsRectangleMarking && xMinCursor.CurrentValue > bounds.X.Low &&
                  xMaxCursor.CurrentValue < bounds.X.High && yMinCursor.CurrentValue > bounds.Y.Low &&
                  yMaxCursor.CurrentValue < bounds.Y.High)
              {
                markInfo.MarkIndex(currentRowIndex);
              }
              else if (xMinCursor.CurrentValue <= bounds.X.High && xMaxCursor.CurrentValue >= bounds.X.Low &&
                       yMinCursor.CurrentValue <= bounds.Y.High && yMaxCursor.CurrentValue >= bounds.Y.Low)
              {
                // This branch runs only when the bounds overlap, with inclusive comparisons, so
                // the WKB blob is decoded only for rows that can still match.
                WKBGeometry mapGeometry = WKBGeometry.CreateSlow(geometryCursor.CurrentValue);
                // Rectangle marking tests the geometry against the rectangle; other marking tests
                // it against the polygon, using bounds as its box.
                if (markInfo.IsRectangleMarking)
                {
                  if (mapGeometry.Intersects(bounds))
                  {
                    markInfo.MarkIndex(currentRowIndex);
                  }
                }
                // Test intersection with polygon (ignoring holes)
                else if (mapGeometry.Intersects(polygon, bounds))
                {
                  markInfo.MarkIndex(currentRowIndex);
                }
              }
            }
          }
        }
      }
    }

    internal void OnPickPanel(Plot2dViewContext viewContext, Plot2dPanel panel, Plot2dPickInfo pickInfo, IndexSet mapRows, Point geoPosition, MapLayout mapLayout, bool editLabelPositionsMode) {
      if (!ValidateColumns() || panel.Rows.Count == 0)
      {
        return;
      }

      // In label editing mode, the pick looks for the first rendered label under the pointer,
      // builds a MovedMapLabel for it, and returns without picking any geometry.
      if (editLabelPositionsMode) {
        PointF pointOnMap = mapLayout.GeoPointToPixelPoint(geoPosition);

        MapChart.MapChartViewContext mapChartViewContext = (MapChart.MapChartViewContext)viewContext;
        foreach (RenderedLabel label in mapChartViewContext.RenderedLabels) {
          RectangleF textRectangle = label.Bounds;

          if (textRectangle.Contains(pointOnMap)) {
            // The label's center in pixels is kept beside the pointer position.
            PointF labelMiddle = new PointF(
              textRectangle.X + (textRectangle.Width / 2.0f),
              textRectangle.Y + (textRectangle.Height / 2.0f));

            int firstRowIndexOfLabel = label.Rows.First;
            // Labels without a tag are keyed by their first row index; tagged labels carry their
            // CategoryKey.
            CategoryKey categoryKey = label.Tag == null ? new CategoryKey(firstRowIndexOfLabel) : label.Tag as CategoryKey;

            ColorInfo textColor = mapChartViewContext.ContainerBox.Color;
            ColorInfo backgroundColor = ((IBoxStyle)mapChartViewContext.ContainerBox).GetBackgroundColorInHierarchy();
            // The text color comes from the container box, and the background color is looked up
            // through the box style hierarchy.
            MovedMapLabel movedMapLabel = new MovedMapLabel(labelMiddle, pointOnMap, panel.InnerBounds, label.Label, categoryKey, LabelFont, mapLayout, textColor, backgroundColor);
            pickInfo.SetResult(movedMapLabel);
            break;
          }
        }
        return;
      }

      var featureIdx = GetInteractiveMapTrellisFeatureOrZero(panel);
      ChunkedList<int> mapPlotIndexes = MapToViewIndexes[featureIdx].List;
      if (mapPlotIndexes.Count > 0)
      {
        // These are the unfiltered extents of the whole map table, as opposed to the filtered ones
        // in GetFilteredBoundingBox.
        double xMin = GeometryXMinColumn.RowValues.GetMinNumericValue().ValidValue;
        double xMax = GeometryXMaxColumn.RowValues.GetMaxNumericValue().ValidValue;
        double yMin = GeometryYMinColumn.RowValues.GetMinNumericValue().ValidValue;
        double yMax = GeometryYMaxColumn.RowValues.GetMaxNumericValue().ValidValue;
        // Each distance is the geographic size of two pixels on that axis. For example, an x
        // extent of 0 to 100 over a 500-pixel-wide panel gives 2 * 100 / 500 = 0.4.
        // geoSnapDistance takes the larger of the two axes.
        double xDistance = 2 * Math.Abs(xMax - xMin) / panel.InnerBounds.Width;
        double yDistance = 2 * Math.Abs(yMax - yMin) / panel.InnerBounds.Height;
        var geoSnapDistance = (float)Math.Max(xDistance, yDistance);
        
        DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(DataTable);
        ExpressionCursor<BinaryLargeObject> geometryCursor = rowCursorBuilder.Create<BinaryLargeObject>(GeometryColumn);
        ExpressionCursor<double> xMinCursor = rowCursorBuilder.Create<double>(GeometryXMinColumn);
        ExpressionCursor<double> xMaxCursor = rowCursorBuilder.Create<double>(GeometryXMaxColumn);
        ExpressionCursor<double> yMinCursor = rowCursorBuilder.Create<double>(GeometryYMinColumn);
        ExpressionCursor<double> yMaxCursor = rowCursorBuilder.Create<double>(GeometryYMaxColumn);

        rowCursorBuilder.Where(mapRows);

        ExpressionCursor<int> rowIndexCursor = rowCursorBuilder.CreateRowIndex();
        using (DataRowCursor2 dataRowCursor = rowCursorBuilder.Build()) {
          while (dataRowCursor.MoveNext())
          {
            // Rows whose bounds, widened by two pixels' worth on each axis, miss the pointer are
            // skipped before their geometry is decoded.
            if (xMinCursor.CurrentValue < geoPosition.X + xDistance &&
                xMaxCursor.CurrentValue > geoPosition.X - xDistance &&
                yMinCursor.CurrentValue < geoPosition.Y + yDistance &&
                yMaxCursor.CurrentValue > geoPosition.Y - yDistance)
            {
              WKBGeometry mapGeometry = WKBGeometry.CreateSlow(geometryCursor.CurrentValue);

              // An enclosing geometry, such as a polygon containing the point, matches directly.
              // Points and lines have no area, so they are hit-tested within a snap distance
              // instead.
              if (mapGeometry.Encloses(geoPosition))
              {
                SetResultMarker(viewContext, pickInfo, mapPlotIndexes, rowIndexCursor.CurrentValue);
              }
              else if (mapGeometry is WKBPoint)
              {
                var point = (WKBPoint)mapGeometry;
                // The last argument is a 3-pixel tolerance for the final hit test in pixel space.
                if (IsPointPicked(mapLayout, geoPosition, point.CenterPoint, geoSnapDistance, 3))
                {
                  SetResultMarker(viewContext, pickInfo, mapPlotIndexes, rowIndexCursor.CurrentValue);
                }
              }
              else if (mapGeometry is WKBMultiPoint)
              {
                var multiPoint = (WKBMultiPoint)mapGeometry;

                foreach (var point in multiPoint.Points)
                {
                  if (IsPointPicked(mapLayout, geoPosition, point.CenterPoint, geoSnapDistance, 3))
                  {
                    SetResultMarker(viewContext, pickInfo, mapPlotIndexes, rowIndexCursor.CurrentValue);
                    break;
                  }
                }
              } 
              else if (mapGeometry is WKBMultiLineString)
              {
                var multiLine = (WKBMultiLineString)mapGeometry;
                foreach (var line in multiLine.Lines)
                {
                  // A line string with n points is tested as n-1 segments, from point i to point
                  // i+1.
                  for (int i = 0; i < line.Points.Length - 1; i++)
                  {
                    if (IsLinePicked(mapLayout, geoPosition, line.Points[i], line.Points[i + 1], geoSnapDistance, 3))
                    {
                      SetResultMarker(viewContext, pickInfo, mapPlotIndexes, rowIndexCursor.CurrentValue);
                      break;
                    }
                  }
                }
              }
              else if (mapGeometry is WKBLineString)
              {
                var line = (WKBLineString)mapGeometry;
                for (int i = 0; i < line.Points.Length - 1; i++)
                {
                  if (IsLinePicked(mapLayout, geoPosition, line.Points[i], line.Points[i + 1], geoSnapDistance, 3))
                  {
                    SetResultMarker(viewContext, pickInfo, mapPlotIndexes, rowIndexCursor.CurrentValue);
                    break;
                  }
                }
              }
            }
          }
        }
      }

      // When nothing was hit, an empty marker on the plot view is set as the pick result.
      if (!pickInfo.HasValue)
      {
        PlotDataModel plotDataModel = Context.GetAncestor<MapChart>().PlotDataModel;

        var dataView = plotDataModel.View;

        RectangleF rect = new RectangleF();
        Marker marker = Marker.CreateEmpty(dataView, rect, string.Empty);
        pickInfo.SetResult(marker);
      }
    }

    /// <summary>
    /// Two-stage hit test: a coarse check in geographic units with geoSnapDistance, then the
    /// decisive check in pixels after both segment ends and the pointer are projected through the
    /// map layout.
    /// </summary>
    private static bool IsLinePicked(MapLayout mapLayout, Point geoPosition, Point lineStart, Point lineEnd,  float geoSnapDistance, float pixelSnapDistance) {
      if (HitTestUtilities.HitsLine(geoPosition.PointF, geoSnapDistance, lineStart.PointF, lineEnd.PointF))
      {
		    PointF pixelPosition = mapLayout.GeoPointToPixelPoint(lineStart);
		    PointF pixelPosition2 = mapLayout.GeoPointToPixelPoint(lineEnd);

		    return HitTestUtilities.HitsLine(mapLayout.GeoPointToPixelPoint(geoPosition), pixelSnapDistance, pixelPosition, pixelPosition2);
      }

      return false;
    }

    /// <summary>
    /// The coarse radius is 2 * pixelSnapDistance * geoSnapDistance; with the 3 pixels used by
    /// OnPickPanel that is 6 times the geographic snap distance. The pixel test with
    /// pixelSnapDistance decides the result.
    /// </summary>
    private static bool IsPointPicked(MapLayout mapLayout, Point geoPosition, Point point,  float geoSnapDistance, float pixelSnapDistance) {
      if (HitTestUtilities.HitsPoint(point.PointF, 2 * pixelSnapDistance * geoSnapDistance, geoPosition.PointF))
      {
        PointF pixelPosition1 = mapLayout.GeoPointToPixelPoint(point);

        return HitTestUtilities.HitsPoint(mapLayout.GeoPointToPixelPoint(geoPosition), pixelSnapDistance, pixelPosition1);
      }

      return false;
    }

    /// <summary>
    /// Calculate the bounding box on the plot view for a specified plot view datatable row index.
    /// </summary>
    /// <param name="mapChartViewContext">The map chart view context containing a cached boundingboxes collection for optimizing the calculation process.</param>
    /// <param name="viewRowIndex">The zero-based plot view datatable row index.</param>
    /// <param name="boundingBox">The bounding box for the plot view datatable row.</param>
    /// <returns>True upon successful execution, false otherwise.</returns>
    [DoNotUseOutsideAssembly]
    internal bool PlotViewRowIndexToGeometryBoundingBox(MapChart.MapChartViewContext mapChartViewContext, int viewRowIndex, out BoundingBox boundingBox) {
      // Looks up the bounds of the map row behind a plot view row. The result is false with an
      // empty box when the bound columns are missing or the view row has no map row in range.
      DataColumn xMin;
      DataColumn xMax;
      if (GetXRangeColumns(out xMin, out xMax)) {
        DataColumn yMin;
        DataColumn yMax;
        if (GetYRangeColumns(out yMin, out yMax)) {

          IList<BoundingBox> cachedBoundingBoxes = mapChartViewContext.CachedBoundingBoxes;
          // The view context's box list is filled only while it is empty, so it is built once per
          // context, with one entry per map-table row in table order.
          if (cachedBoundingBoxes.Count == 0) {
            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(DataTable);
            ExpressionCursor<double> xMinCursor = rowCursorBuilder.Create<double>(xMin);
            ExpressionCursor<double> yMinCursor = rowCursorBuilder.Create<double>(yMin);
            ExpressionCursor<double> xMaxCursor = rowCursorBuilder.Create<double>(xMax);
            ExpressionCursor<double> yMaxCursor = rowCursorBuilder.Create<double>(yMax);

            using (DataRowCursor2 dataRowCursor = rowCursorBuilder.Build()) {
              while (dataRowCursor.MoveNext()) {
                // A row with any invalid bound still gets an empty box, so list positions keep
                // matching map row indexes.
                if (!xMinCursor.IsCurrentValueValid || !xMaxCursor.IsCurrentValueValid || !yMinCursor.IsCurrentValueValid || !yMaxCursor.IsCurrentValueValid) {

                  cachedBoundingBoxes.Add(new BoundingBox());

                } else {
                  
                  cachedBoundingBoxes.Add(new BoundingBox(xMinCursor.CurrentValue, yMinCursor.CurrentValue, xMaxCursor.CurrentValue, yMaxCursor.CurrentValue));

                }
              }
            }
          }

          // Determine the map layer row index, based on the given view row index.
          var mapRowIndex = ViewToMapIndexes[viewRowIndex];

          // A negative mapping (-1, an unmapped view row) or an index past the cached list gives
          // false.
          if (mapRowIndex >= 0 && mapRowIndex < cachedBoundingBoxes.Count) {
            boundingBox = cachedBoundingBoxes[mapRowIndex];

            return true;
          }
        }
      }

      boundingBox = new BoundingBox();

      return false;
    }

    /// <summary>
    /// Translates a map row to a plot view row and, if one exists, sets a marker for that row with
    /// its detail entries. A negative mapping leaves pickInfo unchanged.
    /// </summary>
    private void SetResultMarker(Plot2dViewContext viewContext, Plot2dPickInfo pickInfo, ChunkedList<int> mapToPlotViewIndexes, int currentRowIndex) {
      int givenIndex = mapToPlotViewIndexes[currentRowIndex];
      if (givenIndex < 0)
      {
        return;
      }

      MapChart mapChart = Context.GetAncestor<MapChart>();
      Marker marker = new Marker(mapChart.PlotDataModel.View, givenIndex, new RectangleF(), string.Empty);
      // The details cursor walks only the picked view row and adds each detail to the marker.
      DataRowCursorBuilder builder = new DataRowCursorBuilder(mapChart.PlotDataModel.View);
      builder.WhereRow(givenIndex);
      new DetailsCursor(mapChart, builder) {
        ViewContext = viewContext
      }.ForAll(builder, marker.Details.Add);
      pickInfo.SetResult(marker);
    }

    /// <summary>
    /// Replaces any relation between the plot table and the map table with one equating the two
    /// chosen columns, and clears both pending columns.
    /// </summary>
    private void SetupRelation(DataColumn plotColumn, DataColumn mapColumn) {
      string relationExpression;
      DataManager dataManager = Context.GetService<DataManager>();
      DataTable plotTable = plotColumn.Context.GetAncestor<DataTable>();
      DataTable mapTable = mapColumn.Context.GetAncestor<DataTable>();
      // When both columns hold strings, the comparison wraps each side in Upper, so the match
      // ignores case.
      bool compareAsStrings = plotColumn.DataType == DataType.String && mapColumn.DataType == DataType.String;
      string plotColumnExpression = ExpressionUtilities.EscapeIdentifier(plotTable.Name) + "." + plotColumn.NameEscapedForExpression;
      string mapColumnExpression = ExpressionUtilities.EscapeIdentifier(mapTable.Name) + "." + mapColumn.NameEscapedForExpression;
      // For plot table Sales, column Region and map table Countries, column NAME, the string case
      // gives Upper(Sales.Region) = Upper(Countries.NAME), with identifiers escaped as needed.
      if (compareAsStrings) {
        relationExpression = "Upper(" + plotColumnExpression + ") = Upper(" + mapColumnExpression + ")";
      } else {
        relationExpression = plotColumnExpression + " = " + mapColumnExpression;
      }

      // Removing the old relation and adding the new one happen in one transaction.
      Transactions.ExecuteTransaction(delegate {
        DataRelation existingRelation = dataManager.Relations.FindRelation(plotTable, mapTable);
        if (existingRelation != null) {
          dataManager.Relations.Remove(existingRelation);
        }

        // If the expression is rejected with ExpressionException, no relation is assigned by this
        // call; the old relation has already been removed.
        try {
          DataRelation = dataManager.Relations.Add(plotTable, mapTable, relationExpression);
        } catch (ExpressionException) {
        }

        // The pending columns are cleared whether or not the new relation was added.
        pendingMapColumn.Value = null;
        pendingPlotColumn.Value = null;
      });
    }

    /// <summary>
    /// Sets the map column.
    /// </summary>
    /// <param name="mapColumn">The map column.</param>
    [DoNotUseOutsideAssembly]
    internal void SetMapColumn(DataColumn mapColumn) {
      // Pairs the chosen map column with a plot column, either from the existing relation or a
      // pending one, and builds the relation. With no plot column known yet, the map column waits
      // as pending.
      Robustness.ValidateArgumentNotNull("mapColumn", mapColumn);

      if (DataRelation != null) {
        DataColumn plotColumn = GetPendingPlotColumn();
        if (plotColumn != null) {
          SetupRelation(plotColumn, mapColumn);
        } else {
          pendingMapColumn.Value = mapColumn;
        }
      } else {
        DataColumn plotColumn = GetPendingPlotColumn();
        if (plotColumn != null) {
          SetupRelation(plotColumn, mapColumn);
        } else {
          pendingMapColumn.Value = mapColumn;
        }
      }
    }

    [DoNotUseOutsideAssembly]
    internal void SetPlotColumn(DataColumn plotColumn) {
      // Mirror of SetMapColumn: a known map column, existing or pending, completes the relation;
      // otherwise the plot column waits as pending.
      Robustness.ValidateArgumentNotNull("plotColumn", plotColumn);

      if (DataRelation != null) {
        DataColumn mapColumn = GetPendingMapColumn();
        if (mapColumn != null) {
          SetupRelation(plotColumn, mapColumn);
        } else {
          pendingPlotColumn.Value = plotColumn;
        }
      } else {
        DataColumn mapColumn = GetPendingMapColumn();
        if (mapColumn != null) {
          SetupRelation(plotColumn, mapColumn);
        } else {
          pendingPlotColumn.Value = plotColumn;
        }
      }
    }    

    /// <summary>
    /// Validates that all columns needed have a reference to the actual column.
    /// </summary>
    /// <returns>Returns true if all data columns are present, otherwise false.</returns>
    [DoNotUseOutsideAssembly]
    internal bool ValidateColumns() {
      // Marking and picking call this before they read any tagged column, since each Geometry*
      // property may be null.
      return DataTable != null && 
        GeometryColumn != null &&
        GeometryXMinColumn != null &&
        GeometryXMaxColumn != null &&
        GeometryYMinColumn != null &&
        GeometryYMaxColumn != null &&
        GeometryXCenterColumn != null &&
        GeometryYCenterColumn != null;
    }

    /// <summary>
    /// The relation invariant is kept only when a data manager and a MapChart ancestor exist,
    /// because its trigger reads both.
    /// </summary>
    protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
      base.DeclareInternalEventHandlers(eventManager);

      DataManager dataManager = Context.GetService<DataManager>();
      MapChart mapChart = Context.GetAncestor<MapChart>();
      if (dataManager != null && mapChart != null) {
        eventManager.AddInvariantKeeper(ResolveDataRelation, 
            PrivatePropertyNames.DataRelationInvariant, GetDataRelationTrigger(mapChart, dataManager));
      }

      // Any change of DataRelation resets the moved labels.
      eventManager.AddEventHandler(default(InternalEventExecutionMode), DataRelationChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.DataRelation));
      // When the table's columns, the row values of any column or the row count change, the
      // moved-labels dictionary is given the geometry column's hash value.
      eventManager.AddInvariantKeeper(delegate {
        if (GeometryColumn != null) {
          // remove moved labels, which refer to a different data source
          MovedMapLabelsDictionary.UpdateHashValue(GeometryColumn.HashValue);
        }
      }, PropertyNames.DataTable,
        Trigger.CreateMutablePropertyTrigger(this, PropertyNames.DataTable, delegate(DataTable table)
        {
          return Trigger.CreateCompositeTrigger(
              Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items),
              Trigger.CreateSubTreeTrigger(table.Columns, typeof (DataColumn), DataColumn.PropertyNames.RowValues),
              Trigger.CreatePropertyTrigger(table, DataTable.PropertyNames.RowCount));
        }));
    }

    /// <summary>
    /// Writes the same properties, in the same order, that the deserialization constructor reads
    /// for version 8 and later.
    /// </summary>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
      base.GetObjectData(info, context);

      SerializeProperty(info, context, dataTable);
      SerializeProperty(info, context, dataRelation);
      SerializeProperty(info, context, pendingMapColumn);
      SerializeProperty(info, context, pendingPlotColumn);
      SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LabelColumn, labelColumn);
      SerializeProperty(info, context, (FontPropertyName)PropertyNames.LabelFont);
      SerializeProperty(info, context, labelVisibility);
      SerializeProperty(info, context, movedMapLabelsDictionary);
    }

    private static readonly StatelessDependencyDeclarer MapToViewIndexesTrigger = CreateMapToViewIndexesTrigger;

    private static readonly StatelessDependencyDeclarer ViewToMapIndexesTrigger = CreateViewToMapIndexesTrigger;

    private static readonly StatelessDependencyDeclarer MapAndViewIndexesTrigger = CreateMapAndViewIndexesTrigger;

    private static readonly StatelessDependencyDeclarer NameTrigger = CreateNameTrigger;

    private static readonly StatelessDependencyDeclarer RangeTrigger = CreateRangeTrigger;

    /// <summary>
    /// The x range runs from the smallest XMin value to the largest XMax value over all rows. If
    /// either value is missing, Range.InvalidRange is returned.
    /// </summary>
    private static readonly StatelessPropertyComputer<Range> XRangeCompute =
        delegate(DocumentNode node) {
          DataColumn xMin;
          DataColumn xMax;
          if (((MapLayer) node).GetXRangeColumns(out xMin, out xMax)) {
            DataValue min = xMin.RowValues.GetMinValue();
            DataValue max = xMax.RowValues.GetMaxValue();
            if (min.HasValidValue && max.HasValidValue) {
              return new Range((double) min.ValidValue, (double) max.ValidValue);
            }
          }
          return Range.InvalidRange;
        };

    private static readonly StatelessPropertyComputer<Range> YRangeCompute =
        delegate(DocumentNode node) {
          DataColumn yMin;
          DataColumn yMax;
          if (((MapLayer) node).GetYRangeColumns(out yMin, out yMax)) {
            DataValue min = yMin.RowValues.GetMinValue();
            DataValue max = yMax.RowValues.GetMaxValue();
            if (min.HasValidValue && max.HasValidValue) {
              return new Range((double) min.ValidValue, (double) max.ValidValue);
            }
          }
          return Range.InvalidRange;
        };

    /// <summary>
    /// Reads the table's geometry type property as text and parses it into ShapeFileType. A missing
    /// declaration or text that does not parse gives ShapeFileType.NullShape.
    /// </summary>
    private static readonly StatelessPropertyComputer<ShapeFileType> ShapeTypeCompute =
        delegate(DocumentNode node) {
          MapLayer mapLayer = (MapLayer) node;
          DataTable dataTable = mapLayer.DataTable;
          // The property class must be declared on the data manager before the table's value is
          // read.
          if (dataTable != null && dataTable.Context.GetAncestor<DataManager>().Properties.ContainsProperty(DataPropertyClass.Table, "MapChart.GeometryType")) {
            try {
              var data = (string) dataTable.Properties.GetProperty("MapChart.GeometryType");
              // Enum.Parse raises ArgumentException for names that do not parse, which the catch
              // turns into the NullShape result.
              return (ShapeFileType) Enum.Parse(typeof (ShapeFileType), data);
            } catch (ArgumentException) {
              // Fallthrough.
            }
          }
          return ShapeFileType.NullShape;
        };      

    /// <summary>
    /// Fires when the DataTable property changes, when items are added to or removed from the
    /// table's columns, or when any column's data type changes.
    /// </summary>
    private static Trigger CreateColumnTrigger(DocumentNode node) {
      return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.DataTable, delegate(DataTable table) {
        return Trigger.CreateCompositeTrigger(
            Trigger.CreateSubTreeTrigger(table.Columns, typeof (DataColumnCollection),
                DataColumnCollection.PropertyNames.Items),
            Trigger.CreateSubTreeTrigger(table, typeof (DataColumn), DataColumn.PropertyNames.DataType));
      });
    }      

    /// <summary>
    /// Gathers every input of the index mappings: the layer's table and relation, the table's row
    /// count, the chart's data configuration and table reference, the plot data model's views, and
    /// the chart's filtering.
    /// </summary>
    private static Trigger CreateMapToViewIndexesTrigger(DocumentNode node) {
      MapLayer mapLayer = (MapLayer)node;
      PlotDataModel plotDataModel = mapLayer.Context.GetService<PlotDataModel>();
      MapChart mapChart = mapLayer.Context.GetAncestor<MapChart>();

      return Trigger.CreateCompositeTrigger(
          Trigger.CreatePropertyTrigger(mapLayer, PropertyNames.DataTable, PropertyNames.DataRelation),
          Trigger.CreateMutablePropertyTrigger<DataTable>(mapLayer, PropertyNames.DataTable, DataTable.PropertyNames.RowCount),
          Trigger.CreatePropertyTrigger(mapChart, Visualization.PropertyNames.DataConfiguration),
          Trigger.CreatePropertyTrigger(plotDataModel, PlotDataModel.PropertyNames.Views),
          Trigger.CreatePropertyTrigger(mapChart.Data, VisualizationData.PropertyNames.DataTableReference),
          mapChart.Data.FilteringTrigger);
    }

    /// <summary>
    /// The reverse mapping and the index container depend on exactly the same inputs.
    /// </summary>
    private static Trigger CreateViewToMapIndexesTrigger(DocumentNode node) {
      return CreateMapToViewIndexesTrigger(node);
    }

    private static Trigger CreateMapAndViewIndexesTrigger(DocumentNode node) {
      return CreateMapToViewIndexesTrigger(node);
    }

    /// <summary>
    /// Fires when the current table is renamed, which changes the value returned by Name.
    /// </summary>
    private static Trigger CreateNameTrigger(DocumentNode node) {
      return Trigger.CreateMutablePropertyTrigger<DataTable>(node, PropertyNames.DataTable, DataTable.PropertyNames.Name);
    }

    /// <summary>
    /// Row count is the only table change this trigger watches, so XRange, YRange, ShapeType and
    /// Columns are all tied to it.
    /// </summary>
    private static Trigger CreateRangeTrigger(DocumentNode node) {
      return Trigger.CreateMutablePropertyTrigger<DataTable>(node, PropertyNames.DataTable, DataTable.PropertyNames.RowCount);
    }

    private static Trigger CreateRelationColumnsTrigger(DocumentNode node) {
      return Trigger.CreatePropertyTrigger(node, PropertyNames.DataRelation);
    }

    /// <summary>
    /// Returns the id of the first column, in column order, whose data type matches and whose
    /// MapChart.ColumnTypeId property equals mapColumnType, compared ordinal and ignoring case.
    /// When no column matches, or the table is null, it returns Guid.Empty.
    /// </summary>
    private static Guid FindMapColumn(DataTable dataTable, string mapColumnType, DataType dataType) {
      if (dataTable == null) {
        return Guid.Empty;
      }

      foreach (DataColumn column in dataTable.Columns) {
        if (column.DataType == dataType) {
          if (column.Properties.HasPropertyValue("MapChart.ColumnTypeId")) {
            var columnDataType = (string) column.Properties.GetProperty("MapChart.ColumnTypeId");
            if (String.Equals(mapColumnType, columnDataType, StringComparison.OrdinalIgnoreCase)) {
              return column.Id;
            }
          }
        }
      }
      return Guid.Empty;
    }

    /// <summary>
    /// Resets the moved labels on the node that raised the change, if that node is a MapLayer.
    /// </summary>
    private void DataRelationChanged(DocumentNode changedNode, PropertyName propertyName) {
      MapLayer mapLayer = changedNode as MapLayer;
      if (mapLayer != null) {
        mapLayer.MovedMapLabelsDictionary.Reset();
      }
    }

    private Guid FindMapColumn(string mapColumnType, DataType dataType) {
      return FindMapColumn(DataTable, mapColumnType, dataType);
    }

    /// <summary>
    /// Both out values are always assigned. The result is true only when both columns resolve; the
    /// Y variant below follows the same rule.
    /// </summary>
    private bool GetXRangeColumns(out DataColumn xMin, out DataColumn xMax) {
      xMin = GeometryXMinColumn;
      xMax = GeometryXMaxColumn;
      return xMin != null && xMax != null;
    }

    private bool GetYRangeColumns(out DataColumn yMin, out DataColumn yMax) {
      yMin = GeometryYMinColumn;
      yMax = GeometryYMaxColumn;
      return yMin != null && yMax != null;
    }

    /// <summary>
    /// Creates every runtime property, pairing each with its trigger and computer. It is called at
    /// the end of both constructors so derived values exist however the layer was created.
    /// </summary>
    private void InitRuntimeProperties(out RuntimeProperty<Guid> geometryColumnId, out RuntimeProperty<Guid> geometryXMinColumnId, out RuntimeProperty<Guid> geometryYMinColumnId, out RuntimeProperty<Guid> geometryXMaxColumnId, out RuntimeProperty<Guid> geometryYMaxColumnId, out RuntimeProperty<Guid> geometryXCenterColumnId, out RuntimeProperty<Guid> geometryYCenterColumnId, out RuntimeProperty<ShapeFileType> shapeFileType, out RuntimeProperty<Range> xRange, out RuntimeProperty<Range> yRange, out RuntimeProperty<ImmutableList<string>> columns, out RuntimeProperty<Guid> relationMapColumn, out RuntimeProperty<Guid> relationPlotColumn, out RuntimeProperty<ImmutableList<ImmutableChunkedList>> mapToViewIndexes,  out RuntimeProperty<ImmutableChunkedList> viewToMapIndexes,  out RuntimeProperty<MapAndViewIndexesContainer> mapAndViewIndexes, out RuntimeProperty<ImmutableObjectCache<int, RenderableGeometry>> renderCache) {
      // XRange, YRange, ShapeType and Columns share RangeTrigger, so they are recomputed together
      // when the table or its row count changes.
      CreateRuntimeProperty(PropertyNames.XRange, out xRange, RangeTrigger, XRangeCompute);
      CreateRuntimeProperty(PropertyNames.YRange, out yRange, RangeTrigger, YRangeCompute);
      CreateRuntimeProperty(PropertyNames.ShapeType, out shapeFileType, RangeTrigger, ShapeTypeCompute);
      CreateRuntimeProperty(PropertyNames.Columns, out columns, RangeTrigger, ColumnsCompute);       
      CreateRuntimeProperty(PrivatePropertyNames.GeometryColumn, out geometryColumnId, ColumnTrigger,
          GeometryColumnCompute);
      CreateRuntimeProperty(PrivatePropertyNames.GeometryXMinColumn, out geometryXMinColumnId, ColumnTrigger,
          GeometryXMinColumnCompute);
      CreateRuntimeProperty(PrivatePropertyNames.GeometryYMinColumn, out geometryYMinColumnId, ColumnTrigger,
          GeometryYMinColumnCompute);
      CreateRuntimeProperty(PrivatePropertyNames.GeometryXMaxColumn, out geometryXMaxColumnId, ColumnTrigger,
          GeometryXMaxColumnCompute);
      CreateRuntimeProperty(PrivatePropertyNames.GeometryYMaxColumn, out geometryYMaxColumnId, ColumnTrigger,
          GeometryYMaxColumnCompute);
      CreateRuntimeProperty(PrivatePropertyNames.GeometryXCenterColumn, out geometryXCenterColumnId, ColumnTrigger,
          GeometryXCenterColumnCompute);
      CreateRuntimeProperty(PrivatePropertyNames.GeometryYCenterColumn, out geometryYCenterColumnId, ColumnTrigger,
          GeometryYCenterColumnCompute);
      CreateRuntimeProperty(PrivatePropertyNames.RelationMapColumn, out relationMapColumn, RelationColumnsTrigger,
          RelationMapColumnCompute);
      CreateRuntimeProperty(PrivatePropertyNames.RelationPlotColumn, out relationPlotColumn, RelationColumnsTrigger,
          RelationPlotColumnCompute);
      // The index mappings are registered in the same order as the dependency noted at the
      // MapToViewIndexesCompute field: both lists read MapAndViewIndexes.
      CreateRuntimeProperty(PrivatePropertyNames.MapToViewIndexes, out mapToViewIndexes, MapToViewIndexesTrigger,
          MapToViewIndexesCompute);
      CreateRuntimeProperty(PrivatePropertyNames.ViewToMapIndexes, out viewToMapIndexes, ViewToMapIndexesTrigger,
          ViewToMapIndexesCompute);
      CreateRuntimeProperty(PrivatePropertyNames.MapAndViewIndexes, out mapAndViewIndexes, MapAndViewIndexesTrigger,
          MapAndViewIndexesCompute);
      CreateRuntimeProperty(PrivatePropertyNames.RenderCache, out renderCache, RenderCacheTrigger,
          RenderCacheCompute);           
      // Name has no stored value of its own; the relay raises PropertyNames.Name through
      // NameTrigger whenever the bound table is renamed.
      CreateEventRelay(PropertyNames.Name, NameTrigger);
    }
  }
}
