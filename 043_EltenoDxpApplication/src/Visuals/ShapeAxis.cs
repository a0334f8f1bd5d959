/*
 * An axis document node that assigns marker shapes to categories. It owns four properties: a
 * categorical sub-axis that supplies the row mapper, a legend item, a shape scheme holding the
 * category-to-shape map, and an undoable default shape that starts as a square. A change to the
 * scheme's map is relayed as a change to this axis's ShapeMap property. A grouping-equivalent
 * change clears the whole map. CreateShapeMapper passes the axis to a MarkerShapeMapper, which
 * reads Categorical, ShapeScheme, ShapeMap and DefaultShape from it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// An axis for marker shapes.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 10)]
    [ApiVersion("2.0")]
    public sealed class ShapeAxis : Axis
    {
        #region fields

        /// <summary>
        /// Created once by the constructor or by deserialization; the CategoricalAxis name is its
        /// key in both.
        /// </summary>
        private readonly ShapeAxisCategorical categoricalAxis;
        private readonly LegendMarkerShapeItem legendItem;
        /// <summary>
        /// defines how values are mapped to their corresponding shapes
        /// </summary>
        private readonly ShapeScheme shapeScheme;
        private readonly UndoableProperty<MarkerShape> defaultShape;

        /// <summary>
        /// By default the axis gets a categorical configuration, which is passed on to the
        /// categorical sub-axis as well.
        /// </summary>
        internal ShapeAxis(string name)
            : this(name, AxisConfiguration.CategoricalAxis())
        {
        }

        internal ShapeAxis(string name, AxisConfiguration configuration)
            : base(name, configuration)
        {
            // The properties must exist before InitEventRelays, because the relay trigger reads
            // the shapeScheme field.
            CreateReadOnlyProperty(PrivatePropertyNames.CategoricalAxis, new ShapeAxisCategorical(configuration),
                out categoricalAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendMarkerShapeItem(true), out legendItem);
            CreateReadOnlyProperty(PropertyNames.ShapeMap, new ShapeScheme(), out shapeScheme);
            CreateProperty(PropertyNames.DefaultShape, out defaultShape, new MarkerShape(MarkerType.Square));
            InitEventRelays();
        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Whenever GroupingEquivalentChanged fires on this axis, every stored shape assignment
            // in the scheme's map is removed, in the current view.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                delegate(DocumentNode node, PropertyName propertyName)
                {
                    Raw_Scheme.ShapeMap.Clear();
                },
                Trigger.CreatePropertyTrigger(this, PropertyNames.GroupingEquivalentChanged));
        }

        private void InitEventRelays()
        {
            // Raises ShapeMap on this axis when the scheme's ShapeMap property changes. Both
            // constructors call this, so deserialized axes get the relay too.
            CreateEventRelay(PropertyNames.ShapeMap, ShapeMapTrigger);
        }

        /// <summary>
        /// This is a static delegate with no captured state. ShapeMapTrigger_ casts the node to
        /// ShapeAxis, so it only works for ShapeAxis nodes.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ShapeMapTrigger = ShapeMapTrigger_;
        private static Trigger ShapeMapTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ShapeAxis)node).shapeScheme, ShapeScheme.PropertyNames.ShapeMap);
        }
        #endregion fields

        #region constructors and serialization

        #region serialization

        private ShapeAxis(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Properties are read back by name, and the event relay is set up after the shape
            // scheme has been restored.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, out categoricalAxis);
            DeserializeReadOnlyProperty(info, context, PropertyNames.ShapeMap, out shapeScheme);
            DeserializeProperty(info, context, PropertyNames.DefaultShape, out defaultShape);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
            InitEventRelays();
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Safe to ease restriction.")]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // This writes the same four properties the constructors create, each under its
            // property name.
            SerializeProperty(info, context, defaultShape);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, categoricalAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
            SerializeReadOnlyProperty(info, context, PropertyNames.ShapeMap, shapeScheme);
        }

        #endregion serialization

        #endregion constructors and serialization

        #region properties

        internal ShapeAxisCategorical Categorical
        {
            get
            {
                return categoricalAxis;
            }
        }

        public LegendMarkerShapeItem LegendItem
        {
            [ApiVersion("2.0")]
            get
            {
                return legendItem;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use ShapeMap instead.")]
        public ShapeScheme Scheme
        {
            [ApiVersion("2.0")]
            get
            {
                // Returns the same object as ShapeScheme; the ShapeMap property exposes the map
                // inside it.
                return shapeScheme;
            }
        }

        internal ShapeScheme ShapeScheme
        {
            get
            {
                return shapeScheme;
            }
        }

        public ShapeMap ShapeMap
        {
            [ApiVersion("2.2.0")]
            get
            {
                return shapeScheme.ShapeMap;
            }
        }

        private ShapeScheme Raw_Scheme
        {
            get
            {
                // This is the same scheme object; the clear handler in
                // DeclareInternalEventHandlers goes through it.
                return shapeScheme;
            }
        }

        public MarkerShape DefaultShape
        {
            [ApiVersion("2.0")]
            get
            {
                return defaultShape.Value;
            }
            [ApiVersion("2.0")]
            set
            {
                defaultShape.Value = value;
            }
        }

        #endregion properties

        #region methods for internal use

        /// <summary>
        /// Used to set initial state of an Axis.
        /// </summary>
        /// <param name="sourceAxis">The axis to use as the initial state.</param>
        /// <returns>False if method failed. True if method succeeded.</returns>
        internal override bool InitFrom(Axis sourceAxis)
        {
            // The base state is copied first. The method fails if that fails or if the source is
            // not a ShapeAxis, and otherwise it only adds the default shape.
            if (!base.InitFrom(sourceAxis))
            {
                return false;
            }
            ShapeAxis sourceShapeAxis = sourceAxis as ShapeAxis;
            if (sourceShapeAxis == null)
            {
                return false;
            }
            // Assigned through the public setter, so the value goes through the undoable property.
            DefaultShape = sourceShapeAxis.DefaultShape;

            return true;
        }

        internal MarkerShapeMapper CreateShapeMapper()
        {
            return new MarkerShapeMapper(this);
        }

        internal override ICategoricalAxis GetCategoricalAxis()
        {
            return categoricalAxis;
        }

        internal override IContinuousAxis GetContinuousAxis()
        {
            // A shape axis has no continuous part, so callers get null here.
            return null;
        }

        #endregion methods for internal use

        #region property names

        /// <summary>
        /// Exposes the property names for ShapeAxis.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : Axis.PropertyNames
        {
            /// <summary>
            /// The PropertyName for the DefaultShape property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName DefaultShape = CreatePropertyName("DefaultShape");
            /// <summary>
            /// The PropertyName for the shapeMap property.
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName ShapeMap = CreatePropertyName("ShapeMap");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>
            /// These names are the keys for creating, serializing and deserializing the two private
            /// properties.
            /// </summary>
            public static readonly PropertyName CategoricalAxis = CreatePropertyName("CategoricalAxis");
            public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
        }

        #endregion

        #region ShapeAxisCategorical

        /// <summary>
        /// Categorical settings shared between the chart and its legend.
        /// </summary>
        [Serializable]
        [DoNotUseOutsideAssembly]
        [PersistenceVersion(2, 10)]
        internal sealed class ShapeAxisCategorical : CategoricalAxis
        {
            /// <summary>
            /// Adds no members; both constructors pass straight to CategoricalAxis.
            /// </summary>
            internal ShapeAxisCategorical(AxisConfiguration configuration)
                : base(configuration)
            {
            }

            private ShapeAxisCategorical(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        #endregion ShapeAxisCategorical
    }
}
