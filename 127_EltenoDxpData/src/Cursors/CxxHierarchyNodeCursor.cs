/*
 * Reads a typed value for the hierarchy cursor's current node by picking, from one cursor per
 * level, the cursor for its current level. The base class binds the hierarchy cursor and rejects
 * reads while it is invalid.
 */
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Cursors
{
    // Derives from CxxHierarchyNodeCursorBase because it handles some constraints already there
    internal class CxxHierarchyNodeCursor<T> : CxxHierarchyNodeCursorBase, IHierarchyNodeCursor<T>
    {
        private readonly IDataRowCompatibleCursor<T>[] cursors;

        public CxxHierarchyNodeCursor(IDataRowCompatibleCursor<T>[] cursors)
        {
            this.cursors = cursors;
        }

        public T CurrentValue
        {
            get
            {
                ValidateHierarchyCursorIsValid();
                return cursors[CxxHierarchyCursor.Level].CurrentValue;
            }
        }

        protected override IDataRowCompatibleCursor GetCursor(int level)
        {
            return cursors[level];
        }
    }
}
