using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    ///     An axis for Order By properties.
    /// </summary>
    /// <requirements>General Prerequisites: VisualizationPlotType;</requirements>
    [Serializable]
    [PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
    [ApiVersion("7.5.0")]
    public sealed class OrderByAxis : Axis
    {
        /// <summary>
        ///     Names for undoable properties.
        /// </summary>
        [ApiVersion("7.5.0")]
        public abstract new class PropertyNames : Axis.PropertyNames
        {
            /// <summary>
            ///     Initializes a new instance of the class.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            ///     The name of the property for the Reversed property.
            /// </summary>
            [ApiVersion("7.5.0")]
            public new static readonly PropertyName Reversed = CreatePropertyName("Reversed");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName CategoricalAxis = CreatePropertyName("Categorical");
            public static readonly PropertyName ContinuousAxis = CreatePropertyName("Continuous");
        }

        private readonly CategoricalAxis categoricalAxis;
        private readonly ContinuousAxis continuousAxis;
        private readonly UndoableProperty<bool> reversed;


        internal OrderByAxis(string name)
            : base(name, AxisConfiguration.GeneralSingleAxis())
        {
            // Both axis kinds are created up front; AxisMode decides which one GetCategoricalAxis
            // or GetContinuousAxis callers actually use.
            CreateReadOnlyProperty(PrivatePropertyNames.CategoricalAxis, new CategoricalAxis(Configuration), out this.categoricalAxis);

            CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new ContinuousAxis(Configuration), out this.continuousAxis);

            // Not reversed by default.
            CreateProperty(PropertyNames.Reversed, out this.reversed, false);
        }


        /// <summary>
        /// Deserialization must read the same property names in the same order that GetObjectData
        /// writes them.
        /// </summary>
        private OrderByAxis(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, out this.categoricalAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out this.continuousAxis);

            DeserializeProperty(info, context, PropertyNames.Reversed, out this.reversed);
        }


        /// <summary>
        ///     Reverses X axis ordering.
        /// </summary>
        /// <requirements>
        ///     Required Prerequisites: VisualizationPlotType; OrderByAxis should be used as X Axis for a Visualization
        ///     in this context; AxisMode must be set to AxisMode.Categorical
        /// </requirements>
        public bool Reversed
        {
            [ApiVersion("7.5.0")]
            get { return this.reversed.Value; }
            [ApiVersion("7.5.0")]
            set { this.reversed.Value = value; }
        }

        internal override ICategoricalAxis GetCategoricalAxis()
        {
            return this.categoricalAxis;
        }

        internal override IContinuousAxis GetContinuousAxis()
        {
            return this.continuousAxis;
        }

        /// <summary>
        ///     Populates serialization information with data needed to recreate this instance when deserialized.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base state is written first, matching the order of the deserializing
            // constructor.
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, this.categoricalAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, this.continuousAxis);

            SerializeProperty(info, context, this.reversed);
        }
    }
}
