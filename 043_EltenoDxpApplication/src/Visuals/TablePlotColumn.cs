using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Describes a column in a <see cref="Table"/>, <see cref="Crosstable"/>, or <see cref="RadarPlot"/>.
    /// </summary>
    [Serializable]
    [ApiVersion(ApiVersions.V2_0)]
    [PersistenceVersion(4, 0)]
    [Obsolete("Use TableColumn or TableSortInfo instead depending on which concrete implementation class this matches.")]
    public abstract class TablePlotColumn : DocumentNode
    {
        private readonly UndoableProperty<string> dataColumnName;
        /// <summary>
        /// Gets the name of the column in the data set.
        /// </summary>
        public string DataColumnName
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return GetDataColumnNameCore(); }
        }

        /// <summary>
        /// The property names.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
#if !DOT_NET_FRAMEWORK
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This abstract class is a namespace and its nested type PropertyNames is meant to be accessible to clients.")]
#endif
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The DataColumnName property.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
#if !DOT_NET_FRAMEWORK
            [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This abstract class is a namespace and its nested type PropertyNames is meant to be accessible to clients.")]
#endif
            public static readonly PropertyName DataColumnName = CreatePropertyName("DataColumnName");
        }

        /// <summary>
        /// Constructor for internal use only.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal TablePlotColumn()
        {
        }

        /// <summary>
        /// Implementation hook. Gets the name of the column in the data set.
        /// </summary>
        [Protected]
        internal abstract string GetDataColumnNameCore();

        #region Copy/Serialization

        /// <summary>
        /// Basic serialization constructor.
        /// </summary>
        /// <param name="info">Serialization format.</param>
        /// <param name="context">Serialization context.</param>
        protected TablePlotColumn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.DataColumnName, out this.dataColumnName);
        }

        /// <summary>
        /// Basic serialization callback.
        /// </summary>
        /// <param name="info">Serialization format.</param>
        /// <param name="context">Serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.dataColumnName);
        }

        #endregion
    }
}
