/*
 * Identifies an ordered set of data columns by their handles. Equality compares live document node
 * ids position by position, so inputs built from different handle objects for the same columns
 * match as cache keys. ValidInLive reports whether every column is still attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Insights
{
    [EltenoInternal]
    public class InsightInput
    {
        private readonly IList<DocumentNodeHandle<DataColumn>> columns;

        internal InsightInput(IEnumerable<DataColumn> columns)
        {
            // A null sequence leaves columns null. Columns then reads as empty and ValidInLive as
            // true.
            this.columns = columns?.Select(c => new DocumentNodeHandle<DataColumn>(c)).ToList();
        }

        internal InsightInput(DataColumn columns)
            : this(new[] { columns })
        {
        }

        internal InsightInput(IEnumerable<DocumentNodeHandle<DataColumn>> columns)
        {
            this.columns = columns?.ToList();
        }

        public DocumentNodeHandle<DataColumn>[] Columns => this.columns?.ToArray() ?? Array.Empty<DocumentNodeHandle<DataColumn>>();

        public virtual bool ValidInLive => this.columns == null || this.columns.All(h => h.LiveNode != null && h.LiveNode.IsAttached);

        public override bool Equals(object obj)
        {
            var other = obj as InsightInput;
            if (other == null)
            {
                return false;
            }
            if (other.Columns.Length != this.Columns.Length)
            {
                return false;
            }
            for (int i = 0; i < this.Columns.Length; i++)
            {
                // Order matters, so the same columns in a different order are not equal. Columns
                // whose LiveNode is null all give a null id and count as equal.
                if (this.Columns[i].LiveNode?.DocumentNodeId != other.Columns[i].LiveNode?.DocumentNodeId)
                {
                    //To deal with instances of this.columns[i] pointing to a different DocumentNode in a different UI trans/snapshot than the other.columns[i].
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (var column in this.Columns.Select(h => h.LiveNode))
            {
                // Starts at 17 and folds in each live node's hash times 23. For one column with
                // hash 5, the result is 17*23+5=396. A null live node makes the sum null, which
                // resets the hash to 0 before the next column.
                hash = (hash * 23 + column?.GetHashCode()) ?? 0;
            }
            return hash;
        }

        public override string ToString()
        {
            return GetType().Name + "-" + string.Join(", ", this.Columns.Select(h =>
            {
                try
                {
                    // Falls back to the node id when the resolved node is null. The catch covers
                    // handles that throw when resolved in the current snapshot.
                    return h.Node?.EscapedQualifiedName ?? $"{h.LiveNode?.DocumentNodeId} (detached)";
                }
                catch
                {
                    return $"{h.LiveNode?.DocumentNodeId} (not in current snapshot)";
                }
            }));
        }
    }
}
