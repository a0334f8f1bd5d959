/*
 * Read-only data selection that stands for either every row or no row of any table, chosen once by
 * the fill flag passed in at construction. GetSelection and GetSelection2 both build their result
 * from that flag alone. The flag is written and read back under the key Fill, after the base class
 * has handled the name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Selections;

namespace Elteno.Dxp.Data
{
    [Serializable]
    [PersistenceVersion(2, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class DataSpecialSelection : DataSelection
    {
        #region Property Names

        public new abstract class PropertyNames : DataSelection.PropertyNames
        {
            protected PropertyNames()
            {
            }
        }
        #endregion

        #region Constructors

        public DataSpecialSelection(string name, bool fill)
            : base(name)
        {
            this.fill = fill;
        }

        DataSpecialSelection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one GetObjectData writes.
            fill = info.GetBoolean("Fill");
        }

        #endregion

        /// <summary>
        /// Fixed for the node's lifetime: true selects all rows, false selects none.
        /// </summary>
        private readonly bool fill;

        public override bool IsReadOnly
        {
            get { return true; }
        }

        internal override DataSelectionCategory Category
        {
            get { return DataSelectionCategory.Other; }
        }

        public override RowSelection GetSelection(DataTable dataTable)
        {
            // Builds an index set sized to the table's row count with every entry set to fill,
            // then makes it read-only. For example, a 5-row table with fill true gives all 5 rows
            // selected. dataTable must not be null here.
            return new RowSelection(new IndexSet(dataTable.RowCount, fill).SetReadOnly());
        }

        internal override Selection GetSelection2(DataTable dataTable)
        {
            // The table is not consulted: the result is simply a full or an empty selection.
            if (!fill)
                return Selection.CreateEmpty();
            return Selection.CreateFull();
        }

        #region Serialization

        [SecurityCritical]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Fill", fill);
        }

        #endregion
    }
}
