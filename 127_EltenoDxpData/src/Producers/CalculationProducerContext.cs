/*
 * Fingerprints a set of input columns so that two calculation contexts can be compared by value.
 * The fingerprint is the first column's row count plus one hash of each column's row values, kept
 * in column order. The constructor builds it, Equals and GetHashCode compare it, and the
 * serialization constructor and GetObjectData round-trip both fields under the keys "hashes" and
 * "rowCount".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Collections;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Producers
{
    /// <summary>
    /// A managed object containing the context of a calculation
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [ImmutableAttribute]
    [DoNotUseOutsideAssembly]
    internal sealed class CalculationProducerContext : ColumnProducerContext
    {
        private readonly List<HashValue> hashes;
        private readonly int rowCount;

        public CalculationProducerContext(IEnumerable<DataColumn> columns)
        {
            this.hashes = new List<HashValue>();
            // A null sequence is treated as empty, which gives rowCount 0 and no hashes.
            if (columns == null)
            {
                columns = new List<DataColumn>();
            }
            var columnList = new List<DataColumn>(columns);
            // Only the first column's row count is recorded, and the counts of the other columns
            // are not checked.
            rowCount = columnList.Count > 0 ? columnList[0].RowValues.Count : 0;
            foreach (var column in columnList)
            {
                this.hashes.Add(column.RowValues.GetHashValue());
            }
        }

        CalculationProducerContext(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.hashes = (List<HashValue>)info.GetValue("hashes", typeof(List<HashValue>));
            this.rowCount = info.GetInt32("rowCount");
        }

        ///<inheritdoc/>
        public override bool Equals(ColumnProducerContext other)
        {
            var otherContext = other as CalculationProducerContext;
            if (otherContext == null)
            {
                return false;
            }
            // Checking the counts first keeps the indexed loop below from reading past the end of
            // the other list.
            if (hashes.Count != otherContext.hashes.Count)
            {
                return false;
            }
            if (rowCount != otherContext.rowCount)
            {
                return false;
            }
            // Hashes are compared position by position, so the same columns in a different order
            // compare unequal.
            for (int i = 0; i < hashes.Count; i++)
            {
                if (!hashes[i].Equals(otherContext.hashes[i]))
                {
                    return false;
                }
            }
            return true;
        }

        ///<inheritdoc/>
        public override int GetHashCode()
        {
            // For example, rowCount 5 with no columns gives 23 * 37 + 5 = 856, because an int
            // hashes to its own value.
            int hashCode = 23;
            hashCode = hashCode * 37 + rowCount.GetHashCode();
            foreach (var hash in hashes)
            {
                hashCode = hashCode * 37 + hash.GetHashCode();
            }
            return hashCode;
        }

        ///<inheritdoc/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // These keys must match the ones read back in the serialization constructor.
            info.AddValue("hashes", hashes, typeof(List<HashValue>));
            info.AddValue("rowCount", this.rowCount);
        }
    }
}
