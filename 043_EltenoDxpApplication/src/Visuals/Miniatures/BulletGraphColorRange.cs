using System;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// Defines a color range for BulletGraph.
    /// </summary>
    [Serializable]
    [PersistenceVersion(10, 10)]
    [ApiVersion("4.5.0")]
    public sealed class BulletGraphColorRange : DocumentNode
    {
        #region Properties

        /// <summary>
        /// One shared, stateless declarer serves every instance; it receives the node and builds
        /// that node's own trigger, so no per-instance state is captured here.
        /// </summary>
        static readonly StatelessDependencyDeclarer ExpressionTrigger = new StatelessDependencyDeclarer(CreateExpressionTrigger);

        /// <summary>
        /// Different property names available for the bullet graph color range node
        /// </summary>
        [ApiVersion("4.5.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Initializes an instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames() { }

            /// <summary>
            /// Property name for the <see cref="IBulletGraph.ColorRanges"/> color.
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName Color = CreatePropertyName("Color");

            /// <summary>
            /// Property name for the <see cref="IBulletGraph.ColorRanges"/> Expression string.
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName Expression = CreatePropertyName("Expression");

            /// <summary>
            /// Property name for the <see cref="IBulletGraph.ColorRanges"/> DisplayName.
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName DisplayName = CreatePropertyName("DisplayName");
        }

        readonly UndoableProperty<Color> color;
        readonly BulletGraphExpressionColumn expressionColumn;
        readonly UndoableProperty<string> displayName;

        #endregion

        #region Constructors

        internal BulletGraphColorRange(Color color, string name)
        {
            Robustness.ValidateArgumentNotNull("name", name);
            CreateProperty(PropertyNames.Color, out this.color, color);
            CreateProperty(PropertyNames.DisplayName, out displayName, name);
            // The expression column is a read-only child node created with an empty expression, so
            // a new range has no expression until one is assigned through the Expression property.
            CreateReadOnlyProperty(PropertyNames.Expression, new BulletGraphExpressionColumn(string.Empty), out expressionColumn);

            // The event relay is not persisted, so both constructors must set it up after the
            // properties exist; without it, edits to the expression would not be passed on as
            // changes to this node.
            InitRuntimeNodes();
        }

        /// <summary>
        /// Binary deserialization constructor
        /// </summary>
        /// <param name="info"> The SerializationInfo object that holds all the information required to serialize the object. </param>
        /// <param name="context"> The StreamingContext struct that holds the additional serialization information. </param>
        BulletGraphColorRange(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Color, out color);
            DeserializeProperty(info, context, PropertyNames.DisplayName, out displayName);
            // Read-only properties go through the read-only deserialization path, matching how
            // they are written in GetObjectData; mixing the two paths would break loading.
            DeserializeReadOnlyProperty(info, context, PropertyNames.Expression, out expressionColumn);

            InitRuntimeNodes();
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets or sets the fill color of the range.
        /// </summary>
        public Color Color
        {
            [ApiVersion("4.5.0")]
            get { return color.Value; }
            [ApiVersion("4.5.0")]
            set { color.Value = value; }
        }

        /// <summary>
        /// Gets or sets the expression defining the range.
        /// </summary>
        public string Expression
        {
            [ApiVersion("4.5.0")]
            get { return expressionColumn.Expression; }
            [ApiVersion("4.5.0")]
            set
            {
                // Null is rejected here; an empty string is still accepted and passed on to the
                // column.
                Robustness.ValidateArgumentNotNull("value", value);
                expressionColumn.Expression = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the range.
        /// </summary>
        public string DisplayName
        {
            [ApiVersion("4.5.0")]
            get { return displayName.Value; }
            [ApiVersion("4.5.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                displayName.Value = value;
            }
        }

        /// <summary>
        /// Exposed inside the assembly so the collection can reach the row mapper when building
        /// cursors.
        /// </summary>
        internal BulletGraphExpressionColumn ExpressionColumn
        {
            get { return expressionColumn; }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// This method can e.g. be used by <see cref="ISerializable"/> implementers to write custom values to 
        /// the serialized information. Implementations of this method should in virtually all cases call 
        /// <see cref="DocumentNode.GetObjectData(SerializationInfo, StreamingContext)"/> first,
        /// so that the base class gets the chance to serialize its data.
        /// </summary>
        /// <param name="info">
        /// A <see cref="SerializationInfo"/> object containing the information required to 
        /// serialize the document object.
        /// </param>
        /// <param name="context">
        /// A <see cref="StreamingContext"/> structure containing the source and destination of the serialization stream.
        /// </param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base class writes its data first, then this node adds its own properties.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, color);
            SerializeProperty(info, context, displayName);

            // The expression column is written as a read-only property under the Expression name,
            // which must match the name used when deserializing.
            SerializeReadOnlyProperty(info, context, PropertyNames.Expression, expressionColumn);
        }

        #endregion

        /// <summary>
        /// Runs once per node through the shared declarer; the cast holds because the declarer is
        /// only registered by this class.
        /// </summary>
        static Trigger CreateExpressionTrigger(DocumentNode node)
        {
            var me = (BulletGraphColorRange)node;
            // The trigger watches the Expression property of the child column, so changing the
            // expression text fires the relay set up in InitRuntimeNodes.
            return Trigger.CreatePropertyTrigger(me.expressionColumn, Elteno.Dxp.Application.Visuals.ExpressionColumn.PropertyNames.Expression);
        }

        void InitRuntimeNodes()
        {
            // Changes seen by the expression trigger are raised as this node's Expression property
            // change.
            CreateEventRelay(PropertyNames.Expression, ExpressionTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }
    }
}
