/*
 * An abstract categorical axis that keeps two read-only child nodes: a categorical component built
 * from the axis configuration, and a set of scale labels. Construction creates both. The
 * serialization constructor restores the component and restores the labels only when the persisted
 * version is 14.0 or later, so older data gets new labels instead. The internal properties and the
 * explicit IImageAxis members hand out these same instances or relay base Axis members.
 * GetCategoricalAxis returns the component, while GetContinuousAxis always returns null.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

using Elteno.Dxp.Application.Visuals.Components3D;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a categorical axis.
    /// </summary>
    /// <remarks><para>A Categorical Axis is an axis of operation that effects the flow of the Visualization
    /// data.  Tables on this axis will be partitioned by their categories.  For more information on
    /// categorical partitioning, see the scatter plot visualization type.</para>
    /// </remarks>
    /// <since>8.0</since>
    [Serializable]
    [ApiVersion("2.0")]
    //Persistence version log:
    //2.10 07.05.2009: Schema change
    //14.0 - 2022-03-18 - Added Label property
    [PersistenceVersion(14, 0)]
    public abstract class CategoricalAxisBase : Axis, IImageAxis
    {
        /// <summary>
        /// Built from the same configuration passed to the base Axis, and returned by both
        /// Categorical and GetCategoricalAxis.
        /// </summary>
        private readonly CategoricalAxisBaseCategorical categoricalAxis;

        private readonly ScaleLabels labels;

        #region Clone Behaviors

        /// <summary>
        /// The chained constructor creates Labels.
        /// </summary>
        internal CategoricalAxisBase(string name) : this(name, AxisConfiguration.CategoricalAxis())
        {
        }

        /// <summary>
        /// The configuration goes to the base Axis and also seeds the categorical component. The
        /// name-only constructor supplies AxisConfiguration.CategoricalAxis() here.
        /// </summary>
        internal CategoricalAxisBase(string name, AxisConfiguration configuration) : base(name, configuration)
        {
            CreateReadOnlyProperty(PrivatePropertyNames.CategoricalAxis, new CategoricalAxisBaseCategorical(configuration), out categoricalAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.Labels, new ScaleLabels(), out labels);
        }

        #region ISerializable Members

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected CategoricalAxisBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, out categoricalAxis);

            // Data written at a lower version, for example 2.10, holds no Labels entry, so the
            // else branch creates empty labels. A null version also takes the else branch, which
            // keeps labels non-null in every case.
            var persistedVersion = GetPersistedVersion(info, context, typeof(CategoricalAxisBase));
            if (persistedVersion != null && persistedVersion.GreaterThanOrEqual(14, 0))
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Labels, out labels);
            }
            else
            {
                CreateReadOnlyProperty(PrivatePropertyNames.Labels, new ScaleLabels(), out labels);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // These names must match the ones the serialization constructor reads. Labels is
            // always written, so re-saved older data gains the entry.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, categoricalAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Labels, labels);
        }

        #endregion

        #endregion // Clone Behaviors

        internal CategoricalAxisBaseCategorical Categorical
        {
            get { return categoricalAxis; }
        }

        internal ScaleLabels Labels
        {
            get { return labels; }
        }

        ScaleLabels IImageAxis.Labels
        {
            [DoNotUseOutsideAssembly]
            get { return labels; }
        }

        #region Extra API

        /// <summary>
        /// Relays the base Axis plot expression and error message, so image-axis callers see the
        /// same values as the axis itself.
        /// </summary>
        PlotExpressionParsed IImageAxis.PlotExpression
        {
            get { return PlotExpression; }
        }

        string IImageAxis.ErrorMessage
        {
            get { return ErrorMessage; }
        }

        internal override ICategoricalAxis GetCategoricalAxis()
        {
            return categoricalAxis;
        }

        /// <summary>
        /// A categorical axis has no continuous part, so callers of this method must handle null.
        /// </summary>
        internal override IContinuousAxis GetContinuousAxis()
        {
            return null;
        }

        #endregion

        #region IImageAxis Members

        INodeContext IImageAxis.Context
        {
            [DoNotUseOutsideAssembly]
            get { return Context; }
        }

        [DoNotUseOutsideAssembly]
        ITransactions IImageAxis.Transactions
        {
            get { return Transactions; }
        }

        #endregion

        #region Property Names

        /// <summary>
        /// Defines the property names that are private to this type and hidden from any public API.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// The creating, serializing and deserializing paths all pass these same name objects,
            /// which ties the persisted entries to the two fields.
            /// </summary>
            public static readonly PropertyName CategoricalAxis = CreatePropertyName("CategoricalAxis");
            public static readonly PropertyName Labels = CreatePropertyName("Labels");
        }

        #endregion
        
        #region Persistent Property Grouping

        /// <summary>
        /// Forwards both constructors to Axis.CategoricalAxis and adds nothing else. It carries its
        /// own persistence version, 2.10, which is separate from the outer type's 14.0.
        /// </summary>
        [Serializable]
        [PersistenceVersion(2, 10)]
        [DoNotUseOutsideAssembly]
        internal sealed class CategoricalAxisBaseCategorical : Axis.CategoricalAxis
        {
            [Protected]
            internal CategoricalAxisBaseCategorical(AxisConfiguration configuration) : base(configuration) { }

            private CategoricalAxisBaseCategorical(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
        #endregion
    }
}
