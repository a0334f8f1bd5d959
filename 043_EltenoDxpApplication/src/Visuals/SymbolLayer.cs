using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using DC = Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a SymbolLayer.
	/// </summary>
	[Serializable]
    [ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
    [Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChartDataLayer and Elteno.Dxp.Application.Visuals.Maps.MarkerLayerVisualization instead.")]
	public abstract class SymbolLayer : MapChartLayer
	{
        /// <summary>
        /// Computes DataColumnName from the first map background layer only; with no layers it
        /// yields null instead of failing, so the getter is safe to call before a feature layer
        /// exists.
        /// </summary>
        private static readonly StatelessPropertyComputer<string> DataColumnNameCompute = (node) =>
        {
            SymbolLayer layer = (SymbolLayer) node;
            if (layer.MapChart.MapBackground.Layers.Count == 0)
            {
                return null;
            }
            // A null pending plot column also gives a null name, so callers must handle null in
            // both cases.
            var col = layer.MapChart.MapBackground.Layers[0].GetPendingPlotColumn();
            return col != null ? col.Name : null;
        };

        [NonSerialized]
        private readonly RuntimeProperty<string> dataColumnName;

		internal SymbolLayer() {
            // Runtime properties and relays are not serialized, so both constructors must call
            // this; the deserialization constructor repeats the call.
            InitRuntimeProperties(out dataColumnName);
        }

        private void InitRuntimeProperties(out RuntimeProperty<string> dataColumnName) {
            // DataColumnName is recomputed whenever any MapLayer under the map background changes
            // its DataRelation or PendingPlotColumn, which matches what the compute function
            // reads.
            CreateRuntimeProperty(PropertyNames.DataColumnName, out dataColumnName, DataColumnNameTrigger, DataColumnNameCompute);

            // Each relay re-raises a change on this layer's property name when the matching
            // ScatterLayer or MapBackground property changes, so listeners on this obsolete API
            // still get notified even though the value lives elsewhere.
            CreateEventRelay(PropertyNames.LabelImageSize, LabelImageSizeTrigger);
            CreateEventRelay(PropertyNames.MarkerLabelLayout, LabelLayoutCenteredTrigger);
            CreateEventRelay(PropertyNames.ShowEmptyLabels, ShowEmptyLabelsTrigger);
            
            // These triggers resolve MapChart at evaluation time, so the layer must have a context
            // that supplies a MapChart service before the triggers fire.
            CreateEventRelay(PropertyNames.LabelVisibility, a => Trigger.CreatePropertyTrigger(MapChart.ScatterLayer, ScatterLayer.PropertyNames.LabelVisibility));
            CreateEventRelay(PropertyNames.LabelFont, a => Trigger.CreatePropertyTrigger(MapChart.ScatterLayer, ScatterLayer.PropertyNames.LabelFont));
            CreateEventRelay(PropertyNames.MaxNumberOfLabels, a => Trigger.CreatePropertyTrigger(MapChart.ScatterLayer, ScatterLayer.PropertyNames.MaxNumberOfLabels));
            CreateEventRelay(PropertyNames.MarkerSize, a => Trigger.CreatePropertyTrigger(MapChart.ScatterLayer, ScatterLayer.PropertyNames.MarkerSize));
            // PositioningMethod is stored on MapBackground, not on ScatterLayer, so its relay
            // watches a different node from the other label and marker settings.
            CreateEventRelay(PropertyNames.PositioningMethod, a => Trigger.CreatePropertyTrigger(MapChart.MapBackground, MapBackground.PropertyNames.PositioningMethod));
        }
        private static readonly StatelessDependencyDeclarer DataColumnNameTrigger = DataColumnNameTrigger_;
        /// <summary>
        /// Declares a trigger over the whole background subtree rather than only the first layer,
        /// so adding or replacing layers also refreshes the computed name.
        /// </summary>
        private static Trigger DataColumnNameTrigger_(DocumentNode node) {
            SymbolLayer symbolLayer = (SymbolLayer) node;
            return Trigger.CreateSubTreeTrigger(symbolLayer.MapChart.MapBackground, typeof (MapLayer), MapLayer.PropertyNames.DataRelation,
                                                MapLayer.PropertyNames.PendingPlotColumn);
        }

        private static readonly StatelessDependencyDeclarer LabelImageSizeTrigger = LabelImageSizeTrigger_;
        private static Trigger LabelImageSizeTrigger_(DocumentNode node) {
            SymbolLayer symbolLayer = (SymbolLayer) node;
            return Trigger.CreatePropertyTrigger(symbolLayer.MapChart.ScatterLayer, ScatterLayer.PropertyNames.LabelImageSize);
        }

        private static readonly StatelessDependencyDeclarer LabelLayoutCenteredTrigger = LabelLayoutCenteredTrigger_;
        private static Trigger LabelLayoutCenteredTrigger_(DocumentNode node) {
            SymbolLayer markerLayer = (SymbolLayer)node;
            return Trigger.CreatePropertyTrigger(markerLayer.MapChart.ScatterLayer, ScatterLayer.PropertyNames.MarkerLabelLayout);
        }
        
        private static readonly StatelessDependencyDeclarer ShowEmptyLabelsTrigger = ShowEmptyLabelsTrigger_;
        private static Trigger ShowEmptyLabelsTrigger_(DocumentNode node) {
            SymbolLayer markerLayer = (SymbolLayer)node;
            return Trigger.CreatePropertyTrigger(markerLayer.MapChart.ScatterLayer, ScatterLayer.PropertyNames.ShowEmptyLabels);
        }

        /// <summary>
        /// Looked up from the context on every access rather than cached, so every property below
        /// depends on the MapChart service being reachable from this node.
        /// </summary>
        internal MapChart MapChart {
            get { return Context.GetService<MapChart>(); }
        }

        /// <summary>
        /// Sets the label renderer type for this layer.
        /// </summary>
        [ApiVersion("3.3.0")]
        public ValueRendererSettings SetLabelRenderer(TypeIdentifier typeId) {
            // The renderer is set on the shared ScatterLayer, so the change is seen through every
            // SymbolLayer bound to the same MapChart.
            return MapChart.ScatterLayer.SetLabelRenderer(typeId);
        }

        /// <summary>
        /// Gets settings object for label renderer for this layer.
        /// </summary>
        public ValueRendererSettings LabelRenderer {
            [ApiVersion("3.3.0")]
            get => MapChart.ScatterLayer.LabelRendererSettings;
        }

        /// <summary>
        /// The data column name.
        /// </summary>
        [Obsolete("Use a DataRelation instead.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ApiVersion("2.0")]
        public string DataColumnName {
            [ApiVersion("2.0")]
            get { return dataColumnName.Value; }
            [ApiVersion("2.0")]
            set {
                // Null or empty names are rejected before the layer check, so an argument error
                // takes precedence over the missing-layer error.
                Robustness.ValidateArgumentNotNullOrEmptyString("DataColumnName", value);
                // Unlike the getter, the setter throws when there is no feature layer, because it
                // has nowhere to store the column.
                if (MapChart.MapBackground.Layers.Count == 0) {
                    throw new InvalidOperationException("Add a feature layer before setting the DataColumnName.");
                }
                var feature = MapChart.MapBackground.Layers[0];
                DataColumn dataColumn = null;
                var plotDataModel = feature.Context.GetService<PlotDataModel>();
                // A name that is not found in the base table, or a missing plot data model, is
                // silently ignored; the previous plot column stays unchanged.
                if (plotDataModel != null && plotDataModel.BaseTable != null &&
                    plotDataModel.BaseTable.Columns.TryGetValue(value, out dataColumn)) {
                    feature.SetPlotColumn(dataColumn);
                }
            }
        }

        /// <summary>
		/// The label visibility.
		/// </summary>
        [ApiVersion("2.0")]
        public LabelVisibility LabelVisibility {
			[ApiVersion("2.0")]
            get { return MapChart.ScatterLayer.LabelVisibility; }
			[ApiVersion("2.0")]
            set { MapChart.ScatterLayer.LabelVisibility = value; }
		}

        /// <summary>
        /// The label font.
        /// </summary>
        [Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
        [ApiVersion("2.0")]
        public Font LabelFont {
            // Converts on each access between System.Drawing.Font and the internal SfFont that is
            // actually stored on the ScatterLayer.
            [ApiVersion("2.0")]
            get { return DC.ConversionExtensions.ConvertToSystemDrawing(LabelFontInternal); }
            [ApiVersion("2.0")]
            set { LabelFontInternal = DC.ConversionExtensions.ConvertToSfFont(value); }
        }

        /// <summary>
        /// Gets or sets the font metadata for the label.
        /// </summary>
        public FontMetadata LabelFontMetadata {
            [ApiVersion("12.5.0")]
            get { return MapChart.ScatterLayer.LabelFontMetadata; }
            [ApiVersion("12.5.0")]
            set { MapChart.ScatterLayer.LabelFontMetadata = value; }
        }

        internal DC.SfFont LabelFontInternal {
            get { return MapChart.ScatterLayer.LabelFont; }
            set { MapChart.ScatterLayer.LabelFont = value; }
        }

		/// <summary>
        /// The label column.
		/// </summary>
        [ApiVersion("2.0")]
        public LabelColumn LabelColumn {
			[ApiVersion("2.0")]
            get { return MapChart.ScatterLayer.LabelColumn; }
		}

		/// <summary>
        /// The maximum number of labels to display.
		/// </summary>
        [ApiVersion("2.0")]
        public int MaxNumberOfLabels {
			[ApiVersion("2.0")]
            get { return MapChart.ScatterLayer.MaxNumberOfLabels; }
			[ApiVersion("2.0")]
            set { MapChart.ScatterLayer.MaxNumberOfLabels = value; }
		}

        /// <summary>
        /// Specifies the size of a label image. The max value is 100.
        /// </summary>
        public float LabelImageSize {
            [ApiVersion("3.3.0")]
            get { return MapChart.ScatterLayer.LabelImageSize; }
            [ApiVersion("3.3.0")]
            set {
                // Accepts values from 0 to 100 as the range check bounds; out-of-range values
                // throw before the ScatterLayer is changed.
                Robustness.ValidateArgumentRange("LabelImageSize", 0, 100, value);
                MapChart.ScatterLayer.LabelImageSize = value;
            }
        }

        /// <summary>
        /// Display empty labels indicating the number of markers in the cell or show all labels.
        /// </summary>
        public bool ShowEmptyLabels {
            [ApiVersion("3.3.0")]
            get { return MapChart.ScatterLayer.ShowEmptyLabels; }
            [ApiVersion("3.3.0")]
            set { MapChart.ScatterLayer.ShowEmptyLabels = value; }
        }

        /// <summary>
        /// Gets or sets if labels should be placed in the center of markers.
        /// </summary>
        public MarkerLabelLayout MarkerLabelLayout {
            [ApiVersion("3.3.0")]
            get { return MapChart.ScatterLayer.MarkerLabelLayout; }
            [ApiVersion("3.3.0")]
            set { MapChart.ScatterLayer.MarkerLabelLayout = value; }
        }

        /// <summary>
		/// The size axis.
		/// </summary>
        [ApiVersion("2.0")]
        public SizeAxis SizeAxis {
			[ApiVersion("2.0")]
            get { return MapChart.ScatterLayer.SizeAxis; }
		}

		/// <summary>
        /// The group by axis. This axis determines the marker shape.
        /// </summary>
        [ApiVersion("2.0")]
        public GroupByAxis MarkerByAxis {
			[ApiVersion("2.0")]
			get { return MapChart.ScatterLayer.MarkerByAxis; }
		}

        /// <summary>
        /// The size of the markers.
        /// </summary>
        [ApiVersion("2.0")]
        public float MarkerSize {
            [ApiVersion("2.0")]
            get { return MapChart.ScatterLayer.MarkerSize; }
            [ApiVersion("2.0")]
            set { MapChart.ScatterLayer.MarkerSize = value; }
        }

		/// <summary>
        /// How to position the markers if several markers are located at the same coordinates.
		/// </summary>
        [ApiVersion("2.0")]
        public PositioningMethod PositioningMethod {
			[ApiVersion("2.0")]
            get { return MapChart.MapBackground.PositioningMethod; }
			[ApiVersion("2.0")]
            set { MapChart.MapBackground.PositioningMethod = value; }
        }

		/// <summary>
        /// The scale axis along the x-axis of the plot.
		/// </summary>
		/// <remarks>The scale axis is defined as any value mapped from the data.</remarks>
        [ApiVersion("2.0")]
        public ScaleAxis XAxis {
			[ApiVersion("2.0")]
            get { return MapChart.MapBackground.XAxis; }
        }

		/// <summary>
        /// The scale axis along the y-axis of the plot.
		/// </summary>
		/// <remarks>The scale axis is defined as any value mapped from the data.</remarks>
        [ApiVersion("2.0")]
        public ScaleAxis YAxis {
			[ApiVersion("2.0")]
            get { return MapChart.MapBackground.YAxis; }
		}

		/// <summary> Override this constructor if your <see cref="DocumentNode"/> has custom properties that need to be deserialized. </summary>
		/// <param name="info"> All the information needed to deserialize.</param>
		/// <param name="context"> Context for this deserialization.</param>
		/// <remarks> The constructor should call the base class constructor, and restore all custom properties. The class should be sealed. </remarks>
        internal SymbolLayer(SerializationInfo info, StreamingContext context) : base(info, context) {
			// Must match the regular constructor; without it the readonly runtime property would
			// be null after deserialization.
			InitRuntimeProperties(out dataColumnName);
		}

		/// <summary> Override this method if your <see cref="DocumentNode"/> has custom properties that need to be serialized. </summary>
		/// <param name="info"> Holds all the properties that need to be serialized.</param>
		/// <param name="context"> Context for this serialization.</param>
		/// <remarks> The method must call the base class method, and store all custom properties. The class should be sealed. </remarks>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// No own state is written; all values live on ScatterLayer and MapBackground and are
			// persisted there.
			base.GetObjectData(info, context);
		}

		/// <summary>
        /// Contains the PropertyName enumerations values for SymbolLayer.
		/// </summary>
        [ApiVersion("2.0")]
        public abstract class PropertyNames : DocumentNode.PropertyNames {
            /// <exclude />
            protected PropertyNames() { }

			/// <summary>
            /// This is a copy of the DataColumnName property this node.
			/// </summary>
			/// <remarks>
			/// <para>
			/// This is a copy of the DataColumnName property this node. This copy is used because DataColumnName is implemented as a <see cref="RuntimeProperty{T,N}"/>, which has triggers during running, and thus not expected to serialize/deserialize well.
			/// </para>
			/// </remarks>
			[ApiVersion("2.0")]
            public static readonly PropertyName DataColumnName = CreatePropertyName("DataColumnName");
			/// <summary>
			/// This is a copy of the LabelVisibility property this node.
			/// </summary>
			/// <remarks>
			/// <para>
			/// This is a copy of the LabelVisibility property this node. This copy is used because LabelVisibility is implemented as a lazy linked property, which cannot be serialized.
			/// </para>
			/// </remarks>
			[ApiVersion("2.0")]
            public static readonly PropertyName LabelVisibility = CreatePropertyName("LabelVisibility");
			/// <summary>
			/// This is a copy of the LabelFont property this node.
			/// </summary>
			/// <remarks>
			/// <para>
			/// This is a copy of the LabelFont property this node. This copy is used because LabelFont is implemented as a lazy linked property, which cannot be serialized.
			/// </para>
			/// </remarks>
			[ApiVersion("2.0")]
            public static readonly PropertyName LabelFont = CreatePropertyName("LabelFont");
			/// <summary>
			/// This is a copy of the MaxNumberOfLabels property this node.
			/// </summary>
			/// <remarks>
			/// <para>
			/// This is a copy of the MaxNumberOfLabels property this node. This copy is used because MaxNumberOfLabels is implemented as a lazy linked property, which cannot be serialized.
			/// </para>
			/// </remarks>
			[ApiVersion("2.0")]
            public static readonly PropertyName MaxNumberOfLabels = CreatePropertyName("MaxNumberOfLabels");
			/// <summary>
			/// This is a copy of the MarkerSize property this node.
			/// </summary>
			/// <remarks>
			/// <para>
			/// This is a copy of the MarkerSize property this node. This copy is used because MarkerSize is implemented as a lazy linked property, which cannot be serialized.
			/// </para>
			/// </remarks>
			[ApiVersion("2.0")]
            public static readonly PropertyName MarkerSize = CreatePropertyName("MarkerSize");
			/// <summary>
			/// This is a copy of the PositioningMethod property this node.
			/// </summary>
			/// <remarks>
			/// <para>
			/// This is a copy of the PositioningMethod property this node. This copy is used because PositioningMethod is implemented as a lazy linked property, which cannot be serialized.
			/// </para>
			/// </remarks>
			[ApiVersion("2.0")]
            public static readonly PropertyName PositioningMethod = CreatePropertyName("PositioningMethod");

            /// <summary>
            /// This is a copy of the LabelImageSize property of this node.
            /// This copy is used because LabelImageSize is implemented as a lazy linked property, which cannot be serialized.
            /// </summary>
            [ApiVersion("3.3.0")]
            public static readonly PropertyName LabelImageSize = CreatePropertyName("LabelImageSize");

            /// <summary>
            /// This is a copy of the MarkerLabelLayout property of this node.
            /// This copy is used because MarkerLabelLayout is implemented as a lazy linked property, which cannot be serialized.
            /// </summary>
            [ApiVersion("3.3.0")]
            public static readonly PropertyName MarkerLabelLayout = CreatePropertyName("MarkerLabelLayout");

            /// <summary>
            /// This is a copy of the ShowEmptyLabels property of this node.
            /// This copy is used because ShowEmptyLabels is implemented as a lazy linked property, which cannot be serialized.
            /// </summary>
            [ApiVersion("3.3.0")]
            public static readonly PropertyName ShowEmptyLabels = CreatePropertyName("ShowEmptyLabels");
        }
    }
}
