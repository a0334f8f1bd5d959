using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using DataTable = Elteno.Dxp.Data.DataTable;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Serves as the base class for the concrete layers <see cref="PolygonLayer"/>, <see cref="LineLayer"/> and
    /// <see cref="PointLayer"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The base class has no public constructor; it is not possible to create an
    /// instance of the class.
    /// </para>
    /// </remarks>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(5, 20)]
    [Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChartDataLayer and Elteno.Dxp.Application.Visuals.Maps.FeatureLayerVisualization instead.")]
    public abstract class FeatureLayer : MapChartLayer
    {
        #region Properties and parameters implementation

        private readonly UndoableProperty<Color> color;
        private readonly ColorAxis colorAxis;
        private readonly FeatureLayerDetails details;

        [NonSerialized]
        private readonly RuntimeProperty<string> identifierColumnName;

        [ApiVersion("2.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() { }

            [ApiVersion("2.0")]
            public static readonly PropertyName IdentifierColumnName = DocumentNode.PropertyNames.CreatePropertyName("IdentifierColumnName");

            [ApiVersion("2.0")]
            public static readonly PropertyName XExtent = DocumentNode.PropertyNames.CreatePropertyName("XExtent");

            [ApiVersion("2.0")]
            public static readonly PropertyName YExtent = DocumentNode.PropertyNames.CreatePropertyName("YExtent");

            [ApiVersion("3.0.0")]
            public static readonly PropertyName Color = DocumentNode.PropertyNames.CreatePropertyName("DefaultColor");

            internal static readonly PropertyName ColorAxis = DocumentNode.PropertyNames.CreatePropertyName("Color");

            [ApiVersion("3.3.0")]
            public static readonly PropertyName LabelVisibility = DocumentNode.PropertyNames.CreatePropertyName("LabelVisibility");

            [ApiVersion("3.3.0")]
            public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.OtherLabels);
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            public static readonly PropertyName Details = DocumentNode.PropertyNames.CreatePropertyName("Details");            
        }

        [DoNotUseOutsideAssembly]
        internal abstract Color DefaultColor { get; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="FeatureLayer"/> base class.
        /// </summary>
        internal FeatureLayer()
        {
			// DefaultColor is abstract and read here, so each subclass's override supplies the
			// initial colour; it must not depend on fields the subclass constructor has not yet
			// set.
			CreateProperty(PropertyNames.Color, out color, DefaultColor);
            CreateReadOnlyProperty(PropertyNames.ColorAxis, new ColorAxis("Color", AxisConfiguration.GeneralSingleAxis()), out colorAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Details, new FeatureLayerDetails(), out details);

            InitRuntimeProperties(out identifierColumnName);

            // The details set always holds a "Color" item for the colour axis;
            // FeatureLayerDetails.Color looks it up by that name, so the axis name "Color" and
            // this item must stay in step.
            details.Items.AddNamedItem(new AxisDetailItem(ColorAxis));
        }

        private static readonly StatelessPropertyComputer<string> IdentifierColumnNameCompute =
            delegate(DocumentNode node)
            {
                // The value is computed from the map layer's pending map column; when no such
                // column exists the property is null rather than an empty string.
                DataColumn pendingColumn = ((FeatureLayer) node).MapLayer.GetPendingMapColumn();

                if (pendingColumn != null)
                {
                    return pendingColumn.Name;
                }

                return null;
            };

        private static readonly StatelessDependencyDeclarer IdentifierColumnNameTrigger = IdentifierColumnNameTrigger_;
        private static Trigger IdentifierColumnNameTrigger_(DocumentNode node)
        {
            // The identifier column name is recomputed whenever the map layer's data relation or
            // pending map column changes, matching the two inputs of the computer above.
            return Trigger.CreatePropertyTrigger(((FeatureLayer)node).MapLayer, MapLayer.PropertyNames.DataRelation, MapLayer.PropertyNames.PendingMapColumn);
        }
        
        private void InitRuntimeProperties(out RuntimeProperty<String> identifierColumnName)
        {
            CreateRuntimeProperty(PropertyNames.IdentifierColumnName, out identifierColumnName, IdentifierColumnNameTrigger, IdentifierColumnNameCompute);

            // Label visibility and label font live on the map layer; these relays re-raise its
            // change events under this layer's property names so that older listeners still get
            // notified.
            CreateEventRelay(PropertyNames.LabelVisibility, delegate { return Trigger.CreatePropertyTrigger(MapLayer, MapLayer.PropertyNames.LabelVisibility); }, EventRelayMode.PropagateEventsInAffectedViews);

            CreateEventRelay(PropertyNames.LabelFont, delegate { return Trigger.CreatePropertyTrigger(MapLayer, MapLayer.PropertyNames.LabelFont); }, EventRelayMode.PropagateEventsInAffectedViews);
        }

        /// <summary>
        /// Gets the feature table.
        /// </summary>
        /// <remarks>
        /// The table will be <see langword="null"/> until a valid shapefile has been set. See <see cref="FeatureLayer.IdentifierColumnName"/>.
        /// </remarks>
        [ApiVersion("3.0.0")]
        public DataTable FeatureTableReference => MapLayer.DataTable;

        /// <summary>
        /// Gets the axis used by this <see cref="FeatureLayer"/> for mapping the <see cref="Visuals.Marking"/> color onto this <see cref="FeatureLayer"/>.
        /// </summary>
        [ApiVersion("3.0.0")]
        public ColorAxis ColorAxis => colorAxis;

		/// <summary>
		/// Gets or sets the default color of this <see cref="FeatureLayer" />, i.e. the color used when no color axis is active.
		/// </summary>
		/// <remarks>
		/// Not used when rendering <see cref="PointLayer" />s; see <see cref="PointLayer.Color"/>, which acts as the
		/// default color of the points in a <see cref="PointLayer" />.
		/// </remarks>
		[ApiVersion("3.0.0")]
		public Color Color
		{
			get { return color.Value; }
			set { this.color.Value = value; }
		}

        /// <summary>
        /// Gets the set of details which are shown by this <see cref="FeatureLayer"/>
        /// when active, e.g. a selected Details-on-Demand tooltip. 
        /// </summary>
        /// <remarks>
        /// Each <see cref="FeatureLayerDetails"/> has a fixed <see cref="DetailItem"/> for the <see cref="ColorAxis"/>
        /// named "Color".
        /// </remarks>
        [ApiVersion("3.0.0")]
        public FeatureLayerDetails Details => details;

        #endregion Properties and parameters implementation

        #region Property compatibility

        /// <summary>
        /// Every compatibility property resolves the map layer through the context on each access,
        /// so this facade stores no copy of the map layer's state.
        /// </summary>
        internal MapLayer MapLayer => Context.GetService<MapLayer>();

        /// <summary>
        /// This used to return the default shape file column name, which could be accessed via the
        /// <see cref="FeatureLayer.IdentifierColumnNames"/>.
        /// </summary>
        [Obsolete("Use a DataRelation instead.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ApiVersion("2.0")]
        public string IdentifierColumnName
        {
            [ApiVersion("2.0")]
            get { return identifierColumnName.Value; }
            [ApiVersion("2.0")]
            set
            {
                // A null or empty name is rejected. An unknown name, or a missing data table, is
                // quietly ignored and leaves the map column unchanged.
                Robustness.ValidateArgumentNotNullOrEmptyString(nameof(IdentifierColumnName), value);
                
                DataColumn column;
                if (MapLayer.DataTable != null && MapLayer.DataTable.Columns.TryGetValue(value, out column))
                {
                    MapLayer.SetMapColumn(column);
                }
            }
        }

        /// <summary>
        /// This used to return the available default shape file column identifiers.
        /// </summary>
        /// <remarks>
        /// There is no way to access it since it is hidden by <see cref="EditorBrowsableState.Never"/>.
        /// </remarks>
        [Obsolete("Enumerate DataColumns from the DataTable instead.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ApiVersion("2.0")]
        public IList<String> IdentifierColumnNames
        {
            [ApiVersion("2.0")]
            get { return new List<String>(MapLayer.Columns); }
        }

        /// <summary>
        /// Gets the X-axis range.
        /// </summary>
        [ApiVersion("2.0")]
        public Range XExtent
        {
            [ApiVersion("2.0")]
            get { return MapLayer.XRange; }
        }

        /// <summary>
        /// Gets the Y-axis range.
        /// </summary>
        [ApiVersion("2.0")]
        public Range YExtent
        {
            [ApiVersion("2.0")]
            get { return MapLayer.YRange; }
        }

        /// <summary>
        /// Gets the name of the <see cref="FeatureLayer" />.
        /// </summary>
        [ApiVersion("2.0")]
        public override string Name
        {
            [ApiVersion("2.0")]
            get { return MapLayer.Name; }
        }

		/// <summary>
		/// Gets or sets a value indicating the visibility theme of the labels.
		/// </summary>
		/// <seealso cref="LabelVisibility"/>
		[ApiVersion("3.3.0")]
		public LabelVisibility LabelVisibility
		{
			get { return MapLayer.LabelVisibility; }
			set { MapLayer.LabelVisibility = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the font of the labels.
		/// </summary>
		/// <seealso cref="LabelFontMetadata"/>
		[ApiVersion("3.3.0")]
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		public Font LabelFont
		{
			get { return LabelFontInternal.ConvertToSystemDrawing(); }
			// Both directions convert between System.Drawing fonts and the internal font type; the
			// stored value is always the internal font on the map layer.
			set { LabelFontInternal = value.ConvertToSfFont(); }
		}
		
        [ApiVersion("12.5.0")]
		public FontMetadata LabelFontMetadata
		{
			get { return MapLayer.LabelFontMetadata;  }
			set { MapLayer.LabelFontMetadata = value; }
		}
		
		internal SfFont LabelFontInternal
		{
			get { return MapLayer.LabelFont; }
			set { MapLayer.LabelFont = value; }
		}

		/// <summary>
		/// Gets a value indicating the label column of the map layer.
		/// </summary>
		[ApiVersion("3.3.0")]
		public LabelColumn LabelColumn => MapLayer.LabelColumn;

        internal MovedMapLabelsDictionary MovedMapLabelsDictionary => MapLayer.MovedMapLabelsDictionary;

        #endregion Property compatibility

		[DoNotUseOutsideAssembly]
		internal static FeatureLayer CreateFacadeForMapLayer(MapLayer internalLayer)
		{
			// The facade type follows the shape type: polygon variants map to PolygonLayer,
			// polyline variants to LineLayer, and any point or multipoint variant to PointLayer.
			if (internalLayer.ShapeFileType == ShapeFileType.Polygon ||
				internalLayer.ShapeFileType == ShapeFileType.PolygonM ||
				internalLayer.ShapeFileType == ShapeFileType.PolygonZ)
			{
				return new PolygonLayer();
			}
			if (internalLayer.ShapeFileType == ShapeFileType.PolyLine ||
				internalLayer.ShapeFileType == ShapeFileType.PolyLineM ||
				internalLayer.ShapeFileType == ShapeFileType.PolyLineZ)
			{
				return new LineLayer();
			}
			if (internalLayer.ShapeFileType == ShapeFileType.Point ||
				internalLayer.ShapeFileType == ShapeFileType.MultiPoint ||
				internalLayer.ShapeFileType == ShapeFileType.PointM ||
				internalLayer.ShapeFileType == ShapeFileType.MultiPointM ||
				internalLayer.ShapeFileType == ShapeFileType.PointZ ||
				internalLayer.ShapeFileType == ShapeFileType.MultiPointZ)
			{
				return new PointLayer();
			}
			// A Null shape type still gets a PolygonLayer; null is returned only for a type not
			// listed here, so callers must allow for that.
			if (internalLayer.ShapeFileType == ShapeFileType.NullShape)
			{
				return new PolygonLayer();
			}
			//invalid shape file type, but this should never happen.
			return null;
		}

		/// <summary>
		/// The "width" means a different property on each concrete layer: border width, line width
		/// or point size. An unrecognised subtype reads as 1.0, and setting it is a no-op.
		/// </summary>
		internal float GetGenericWidth()
        {
            if (this is PolygonLayer) return ((PolygonLayer)this).BorderWidth;
            if (this is LineLayer) return ((LineLayer)this).LineWidth;
            if (this is PointLayer) return ((PointLayer)this).PointSize;
            return 1.0f;
        }

        internal void SetGenericWidth(float width)
        {
            if (this is PolygonLayer) ((PolygonLayer)this).BorderWidth = width;
            if (this is LineLayer) ((LineLayer)this).LineWidth = width;
            if (this is PointLayer) ((PointLayer)this).PointSize = width;
        }

        /// <summary>
        /// For polygons the border colour is BorderColor, while lines and points use their main
        /// Color. An unrecognised subtype reads as black and ignores any set.
        /// </summary>
        internal Color GetGenericBorderColor()
        {
            if (this is PolygonLayer) return ((PolygonLayer)this).BorderColor;
            if (this is LineLayer) return ((LineLayer)this).Color;
            if (this is PointLayer) return ((PointLayer)this).Color;
            return Color.Black;
        }

        internal void SetGenericBorderColor(Color borderColor)
        {
            if (this is PolygonLayer) ((PolygonLayer)this).BorderColor = borderColor;
            if (this is LineLayer) ((LineLayer)this).Color = borderColor;
            if (this is PointLayer) ((PointLayer)this).Color = borderColor;
        }

        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            base.ConfigurePlotDataTriggers(triggers);

            // Changes to the details items must also invalidate plot data, because tooltip
            // contents depend on them.
            Details.ConfigurePlotDataTriggers(triggers);

            // Mutable triggers follow whatever data relation and data table the map layer
            // currently holds, so replacing either one re-hooks the inner expression or column
            // triggers.
            triggers.Add(Trigger.CreateMutablePropertyTrigger<DataRelation>(MapLayer, MapLayer.PropertyNames.DataRelation, t => Trigger.CreatePropertyTrigger(t, DataRelation.PropertyNames.Expression)));
            triggers.Add(Trigger.CreateMutablePropertyTrigger<DataTable>(MapLayer, MapLayer.PropertyNames.DataTable, table => Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items, DataColumnCollection.PropertyNames.ColumnNames)));
        }

        internal Trigger GetRenderTrigger()
        {
            // This assumes the map layer sits beneath a MapChart; otherwise mapChart is null and
            // the next line throws.
            MapChart mapChart = MapLayer.Context.GetAncestor<MapChart>();

            // Rendering must refresh on filtering changes and on any change to moved label
            // positions.
            return Trigger.CreateCompositeTrigger(mapChart.Data.FilteringTrigger, Trigger.CreateSubTreeTrigger(MapLayer, typeof(MovedMapLabelsDictionary), MovedMapLabelsDictionary.PropertyNames.Labels));
        }

        #region Boilerplate code - serialization

        internal FeatureLayer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Properties are read back in the same order the constructor creates them, and the
            // runtime property is rebuilt afterwards because it is marked NonSerialized and is
            // never stored.
            DeserializeProperty(info, context, PropertyNames.Color, out color);
            DeserializeReadOnlyProperty(info, context, PropertyNames.ColorAxis, out colorAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);

            // Runtime properties and event relays are not persisted, so they are recreated here
            // just as in the normal constructor; without this the identifier column name and label
            // relays would be missing after load.
            InitRuntimeProperties(out identifierColumnName);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The colour axis and details are saved under the same property names the
            // deserializing constructor reads back; renaming them would break documents that are
            // already saved.
            SerializeProperty(info, context, color);
            SerializeReadOnlyProperty(info, context, PropertyNames.ColorAxis, colorAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
        }

        #endregion
        
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            // Documents loaded through compatibility resolution always have time-span support
            // turned on for the colour axis.
            ColorAxis.Configuration.SupportsTimeSpan = true;
        }
    }

    /// <summary>
    /// Base class of the set of details which are shown by a <see cref="FeatureLayer"/>
    /// when active, e.g. a selected Details-on-Demand tooltip.
    /// </summary>
    /// <remarks>
    /// The class has no public constructor; it is not possible to create an instance of the
    /// <see cref="FeatureLayerDetails"/> class.
    /// </remarks>
    [Serializable]
    [ApiVersion("3.0.0")]
    [PersistenceVersion(5, 30)]
    [Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.FeatureLayerVisualizationDetails instead.")]
    public sealed class FeatureLayerDetails : Details
    {
        [DoNotUseOutsideAssembly]
        internal FeatureLayerDetails() {}
        
        #region Boilerplate code - serialization
        
        private FeatureLayerDetails(SerializationInfo info, StreamingContext context) : base(info, context) { }
        
        #endregion Boilerplate code - serialization
        
        /// <summary>
        /// Gets the <see cref="DetailItem"/> of the <see cref="FeatureLayer.ColorAxis"/>
        /// in this set. The <see cref="DetailItem"/> is named "Color".
        /// </summary>
        [ApiVersion("3.0.0")]
        public NamedDetailItem Color => GetDetailItem("Color") as NamedDetailItem;
    }
}
