using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A handle to a document node that can be kept across transactions and threads. The handle
    /// follows the node through its snapshots: <see cref="Node"/> gives the node as seen by the
    /// current transaction, and two handles to the same node are equal.
    /// </summary>
    [ApiVersion("2.0")]
    [NotPersisted]
    public class DocumentNodeHandle
    {
        private readonly DocumentNode documentNode;

        private readonly SnapshotMultiplexor snapshotMultiplexor;

        /// <summary>
        /// Creates a handle to the given node.
        /// </summary>
        /// <param name="documentNode">The node, live or a snapshot; null gives a handle to no node
        /// (a plot configuration without a data table or map relation keeps such handles).</param>
        [ApiVersion("2.0")]
        public DocumentNodeHandle(DocumentNode documentNode)
        {
            this.documentNode = documentNode;
            this.snapshotMultiplexor = documentNode?.NodeInternals.SnapshotMultiplexor;
        }

        /// <summary>
        /// Gets the node as seen by the current transaction: its snapshot in a transaction on a
        /// snapshot, else the live node. Null when the node has left the document.
        /// </summary>
        public DocumentNode Node
        {
            [ApiVersion("2.0")]
            get
            {
                if (this.snapshotMultiplexor == null)
                {
                    return this.documentNode;
                }

                return (DocumentNode)this.snapshotMultiplexor.GetNode();
            }
        }

        /// <summary>
        /// INTERNAL: Gets the node in the live document (which could change).
        /// </summary>
        internal DocumentNode LiveNode
        {
            get
            {
                if (this.snapshotMultiplexor == null)
                {
                    return this.documentNode;
                }

                return this.snapshotMultiplexor.LiveDocumentNode;
            }
        }

        /// <summary>
        /// Handles are equal when they refer to the same node.
        /// </summary>
        public override bool Equals(object obj)
        {
            DocumentNodeHandle other = obj as DocumentNodeHandle;
            if (other == null)
            {
                return false;
            }

            if (this.snapshotMultiplexor != null || other.snapshotMultiplexor != null)
            {
                return ReferenceEquals(this.snapshotMultiplexor, other.snapshotMultiplexor);
            }

            return ReferenceEquals(this.documentNode, other.documentNode);
        }

        /// <summary>
        /// Handles to the same node have the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return this.snapshotMultiplexor != null ? this.snapshotMultiplexor.LiveNodeHashCode : this.documentNode?.GetHashCode() ?? 0;
        }
    }
}
