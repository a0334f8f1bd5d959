/*
 * Serves as the base for leaf nodes of the report tree. A leaf has no children, so extraction
 * never finds anything below it, lookup matches only the node's own id, the flat list gains only
 * the node itself, and export never needs the live node. Subclasses add the content and the sheet
 * results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    /// <summary>
    /// Base class for all leaf nodes in the report.
    /// </summary>
    [PersistenceVersion(33, 0)]
    [Serializable]
    [PersistenceCompatibilityTypeAdded(33, 0)]
    internal abstract class PreparedExportReportSheetNode : PreparedExportReportBaseNode
    {
        /// <summary>
        /// Not creatable.
        /// </summary>
        protected PreparedExportReportSheetNode()
        {
        }

        /// <summary>
        /// Deserialization constructor; the base restores the stored properties, and this class
        /// adds no persisted state.
        /// </summary>
        protected PreparedExportReportSheetNode(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <inheritdoc />
        internal override bool ExportRequiresLiveNode => false;

        /// <inheritdoc />
        internal override PreparedExportReportBaseNode ExtractPreparedExportReportTreeNode(Guid reportTreeNodeId, bool removeNode)
        {
            return null;
        }

        /// <inheritdoc />
        internal override PreparedExportReportBaseNode GetReportTreeNode(Guid reportTreeNodeId)
        {
            if (DocumentNodeId != reportTreeNodeId) return null;
            return this;
        }

        /// <inheritdoc />
        internal override void GetFlatList(List<PreparedExportReportBaseNode> flatList)
        {
            flatList.Add(this);
        }
    }
}
