/*
 * Defines the base x axis for sparklines: an axis named "X", set up as a categorical splitting
 * axis, that owns one continuous and one categorical sub-axis. Both sub-axes are held as read-only
 * child properties. For a new axis the constructor creates them; when a document is loaded they
 * are read back from SerializationInfo. GetObjectData writes them under the same two private
 * property names. The two overrides return these sub-axes when the continuous or categorical view
 * of the axis is requested.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Application.Visuals.Components;
    
    /// <summary>
    /// Represents the x axis of a sparkline.
    /// </summary>
    [PersistenceVersion(25,0)]
    [PersistenceCompatibilityTypeAdded(25, 0)]
    [ApiVersion("7.6.0")]
    [Serializable]
    public abstract class SparklineXAxisBase : Axis 
    {
        #region Fields

        private readonly Axis.ContinuousAxis continuousAxis;

        private readonly Axis.CategoricalAxis categoricalAxis;

        #endregion
        
        #region Constructors
        
        internal SparklineXAxisBase () : base("X", AxisConfiguration.SplittingAxis(AxisMode.Categorical, false))
        {
            // Each sub-axis is built from this axis's Configuration. CreateReadOnlyProperty
            // registers it as a child under its private name and assigns the readonly field
            // through the out parameter.
            this.CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new Axis.ContinuousAxis(this.Configuration), out continuousAxis);
            this.CreateReadOnlyProperty(PrivatePropertyNames.CategoricalAxis, new Axis.CategoricalAxis(this.Configuration), out categoricalAxis);
        }

        [Protected]
        internal SparklineXAxisBase (SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The names read here have to be the ones GetObjectData writes. If they differ, the
            // stored sub-axes cannot be matched when a document is loaded.
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out continuousAxis);
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, out categoricalAxis);
        }

        #endregion
        
        #region Methods

        internal override ICategoricalAxis GetCategoricalAxis()
        {
            return this.categoricalAxis;
        }

        internal override IContinuousAxis GetContinuousAxis()
        {
            return this.continuousAxis;
        }

        /// <summary>
        /// Lists the names of all "public" properties that will get a localized display name by the Elteno Platform.
        /// Among other things this means that the display names will show up for scripting.
        /// </summary>
        [ApiVersion("7.6.0")]
        public abstract new class PropertyNames : Axis.PropertyNames
        {
            /// <summary>
            /// Protected constructor to prevent instansiation.
            /// </summary>
            protected PropertyNames()
            {
            }
        }
        #endregion
        
        #region Serialization
        
        /// <summary>
        /// {@inheritdoc/}
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, continuousAxis);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, categoricalAxis);
        }
        #endregion
        
        /// <summary>
        /// These names serve only as persistence keys for the two sub-axes. They are private, so
        /// they stay out of the public PropertyNames list that gets localized display names.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName ContinuousAxis = DocumentNode.PropertyNames.CreatePropertyName("ContinuousAxis");

            public static readonly PropertyName CategoricalAxis = DocumentNode.PropertyNames.CreatePropertyName("CategoricalAxis");
        }
    }
}
