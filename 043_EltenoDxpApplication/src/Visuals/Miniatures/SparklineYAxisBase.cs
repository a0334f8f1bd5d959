/*
 * Defines the base y axis for sparklines: a numeric and time-span axis named "Y" that supports
 * multiple scalings. It holds an undoable IndividualScaling flag, a continuous sub-axis and two
 * Formatting objects, one custom and one default. The constructor creates these fields, the
 * SerializationInfo constructor restores them, and GetObjectData writes them back. When
 * IndividualScaling is true, the feature-map computation returns a definition over the axis names
 * that a subclass supplies through FeatureMapAxes. The trigger it returns is a property trigger on
 * that same flag. Through IFormattingAxis and IFormattingHost, the axis acts as its own formatting
 * host.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.ComponentModel;
    using System.Xml;
    using Formatting = Elteno.Dxp.Application.Visuals.Formatting;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Application.Visuals.Components;
    
    /// <summary>
    /// Represents the y axis of a sparkline.
    /// </summary>
    [PersistenceVersion(25,0)]
    [PersistenceCompatibilityTypeAdded(25, 0)]
    [ApiVersion("7.6.0")]
    [Serializable]
    public abstract class SparklineYAxisBase : Axis, IFormattingAxis
        , IFormattingHost
    {
        #region Fields

        private readonly UndoableProperty<bool> individualScaling;

        private readonly Formatting formatting;

        private readonly Formatting defaultFormatting;

        private readonly Axis.ContinuousAxis continuousAxis;
        #endregion
        
        #region Constructors

        internal SparklineYAxisBase() : base("Y", AxisConfiguration.NumericAndTimeSpanSingleAxis())
        {
            // This is set on the shared configuration before the continuous sub-axis below is
            // built from it.
            this.Configuration.SupportsMultipleScalings = true;
            // IndividualScaling starts as false, so a new axis yields no feature-map definition
            // until the flag is switched on.
            this.CreateProperty(PropertyNames.IndividualScaling, out individualScaling, false);
            this.CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new Axis.ContinuousAxis(this.Configuration), out continuousAxis);
            // Custom and default formatting start as two separate new Formatting instances. Only
            // the custom one has a public getter; the default one is reached only through
            // IFormattingHost.DefaultFormatting.
            this.CreateReadOnlyProperty(PrivatePropertyNames.Formatting, new Formatting(), out formatting);
            this.CreateReadOnlyProperty(PrivatePropertyNames.DefaultFormatting, new Formatting(), out defaultFormatting);
        }

        [Protected]
        internal SparklineYAxisBase (SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Each value is fetched by property name, so the names used here have to match the
            // ones GetObjectData writes.
            this.DeserializeProperty(info, context, PropertyNames.IndividualScaling, out individualScaling);
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out continuousAxis);
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, out defaultFormatting);
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, out formatting);
        }
        #endregion
        
        #region Properties

        /// <summary>
        /// Each concrete subclass supplies the axis names that go into the feature-map definition;
        /// SparklineYAxis, for example, returns the single name "Rows".
        /// </summary>
        [DoNotUseOutsideAssembly]
        [Protected]
        internal abstract IEnumerable<string> FeatureMapAxes
        {
            get;
        }

        /// <summary>
        /// Gets or sets whether individual scaling should be used
        /// </summary>
        public bool IndividualScaling
        {
            [ApiVersion("4.0.0")]
            get{ return this.individualScaling.Value; }
            [ApiVersion("4.0.0")]
            set{ this.individualScaling.Value = value; }
        }

        /// <summary>
        /// Gets the formatting that defines the custom formatting for the associated items
        /// </summary>
        public Formatting Formatting
        {
            [ApiVersion("4.0.0")]
            get { return this.formatting; }
        }

        /// <summary>
        /// Gives code in the assembly the concrete ContinuousAxis type, whereas GetContinuousAxis
        /// exposes it only as IContinuousAxis.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Axis.ContinuousAxis Continuous
        {
            get { return continuousAxis; }
        }
        #endregion
        /// <summary>
        /// The node argument is ignored. The trigger watches only this axis's IndividualScaling
        /// property, which is the one value FeatureMapDefinition_Compute branches on.
        /// </summary>
        internal override Trigger FeatureMapDefinition_Trigger(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(this, PropertyNames.IndividualScaling);
        }

        internal override FeatureMapDefinition FeatureMapDefinition_Compute(DocumentNode node)
        {
            // Example: with IndividualScaling false, the result is null and no feature map is
            // defined. With it true on a SparklineYAxis, the definition pairs this axis's Name
            // with the list ["Rows"].
            if (!this.IndividualScaling)
            {
                return null;
            }

            return new FeatureMapDefinition(this.Name, this.FeatureMapAxes);
        }
        /// <summary>
        /// A y axis has no categorical view, so this returns null.
        /// </summary>
        internal override ICategoricalAxis GetCategoricalAxis()
        {
            return null;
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

            /// <summary>
            /// Gets the <see cref="PropertyName"/> of the <see cref="SparklineYAxisBase.IndividualScaling"/> property.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName IndividualScaling = CreatePropertyName("IndividualScaling");
        }
        
        /// <summary>
        /// {@inheritdoc/}
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base state is written first, then the scaling flag, the continuous sub-axis and the
            // two Formatting objects. The SerializationInfo constructor reads each of them back by
            // the same names.
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, individualScaling);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, continuousAxis);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, formatting);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, defaultFormatting);
        }
        /// <summary>
        /// The axis returns itself as its formatting host, so formatting requests resolve to the
        /// Formatting and DefaultFormatting fields held here.
        /// </summary>
        IFormattingHost IFormattingAxis.GetFormattingHost()
        {
            return this;
        }

        bool IFormattingAxis.TryGetFormattingDataType(out DataType dataType)
        {
            return TryGetFormattingDataType(out dataType);
        }

        /// <summary>
        /// No features are supplied, and callers receive null rather than an empty sequence.
        /// </summary>
        IEnumerable<Feature> IFormattingAxis.GetFeatures()
        {
            return null;
        }

        Formatting IFormattingHost.Formatting
        {
            get { return this.formatting; }
        }

        Formatting IFormattingHost.DefaultFormatting
        {
            get { return this.defaultFormatting; }
        }

        /// <summary>
        /// The key is ignored. The name joins the axis display name, the colon-with-space resource
        /// string and the display string of the parsed plot expression, so every category gets the
        /// same label.
        /// </summary>
        string IFormattingHost.GetName(CategoryKey key)
        {
            IDataAxis axis = this;
            return axis.DisplayName + Resources.ColonWithSpaceStringForDisplay + axis.PlotExpressionParsed.GetDisplayString();
        }
        /// <summary>
        /// These private names serve only as persistence keys for the child objects and are kept
        /// out of the public PropertyNames list.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }
            public static readonly PropertyName Formatting = CreatePropertyName("Formatting");

            public static readonly PropertyName DefaultFormatting = CreatePropertyName("DefaultFormatting");

            public static readonly PropertyName ContinuousAxis = CreatePropertyName("ContinuousAxis");
        }
    }
}
