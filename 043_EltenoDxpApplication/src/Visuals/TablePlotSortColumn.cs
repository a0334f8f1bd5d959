using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a table plot column that specifies sorting within a <see cref="TablePlot"/>.
    /// </summary>
    [Serializable]
    [ApiVersion(ApiVersions.V2_0)]
    [PersistenceVersion(2, 0)]
    [Obsolete("Use TableSortInfo instead")]
    public sealed class TablePlotSortColumn : TablePlotColumn
    {
        #region Public API
        /// <summary>
        /// Gets or sets the sort mode applied to the column.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public TablePlotColumnSortMode SortMode
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return this.collection.GetSortMode(this.dc); }
            [ApiVersion(ApiVersions.V2_0)]
            set
            {
                Robustness.ValidateEnum("SortMode", typeof(TablePlotColumnSortMode), value);

                collection.SetSortMode(dc, value);
            }
        }

        /// <summary>
        /// The property names.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
#if !DOT_NET_FRAMEWORK
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This abstract class is a namespace and its nested type PropertyNames is meant to be accessible to clients.")]
#endif
        public new abstract class PropertyNames : TablePlotColumn.PropertyNames
        {
            /// <summary>
            /// The SortMode property.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
#if !DOT_NET_FRAMEWORK
            [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This abstract class is a namespace and its nested type PropertyNames is meant to be accessible to clients.")]
#endif
            public static readonly PropertyName SortMode = CreatePropertyName("SortMode");
        }
        #endregion
        [NonSerialized]
        private readonly TableSortInfoCollection collection;
        [NonSerialized]
        private readonly DataColumn dc;
        private readonly UndoableProperty<TablePlotColumnSortMode> sortMode;

        #region Copy/Serialization
        /// <summary>
        /// Basic serialization constructor.
        /// </summary>
        /// <param name="info">Serialization format.</param>
        /// <param name="context">Serialization context.</param>
        private TablePlotSortColumn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.SortMode, out this.sortMode);
        }

        /// <summary>
        /// Basic serialization callback.
        /// </summary>
        /// <param name="info">Serialization format.</param>
        /// <param name="context">Serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.sortMode);
        }
        #endregion

        internal TablePlotSortColumn(TableSortInfoCollection collection, DataColumn dc)
        {
            this.collection = collection;
            this.dc = dc;
        }

        internal override string GetDataColumnNameCore()
        {
            return dc.Name;
        }
    }
}
