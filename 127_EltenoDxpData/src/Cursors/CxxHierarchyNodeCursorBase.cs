/*
 * Shared base for per-level node cursors. Init stores the hierarchy cursor, and every read first
 * checks that cursor, then delegates to the subclass's cursor for the current level.
 */
using System;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Cursors
{
    internal abstract class CxxHierarchyNodeCursorBase : IHierarchyNodeCursorBase
    {
        CxxHierarchyCursor cxxHierarchyCursor;

        public object CurrentValueAsObject
        {
            get
            {
                ValidateHierarchyCursorIsValid();
                return GetCursor(CxxHierarchyCursor.Level).CurrentValueAsObject;
            }
        }

        public bool IsCurrentValueValid
        {
            get
            {
                ValidateHierarchyCursorIsValid();
                return GetCursor(CxxHierarchyCursor.Level).IsCurrentValueValid;
            }
        }

        public void Init(CxxHierarchyCursor cxxHierarchyCursor)
        {
            this.cxxHierarchyCursor = cxxHierarchyCursor;
        }

        protected abstract IDataRowCompatibleCursor GetCursor(int level);

        protected CxxHierarchyCursor CxxHierarchyCursor => cxxHierarchyCursor;

        protected void ValidateHierarchyCursorIsValid()
        {
            // Throws before Init has been called, and while the hierarchy cursor is invalid. That
            // is the case after any level change until the next MoveNext, and once its level has
            // run out of nodes.
            if (CxxHierarchyCursor == null || !CxxHierarchyCursor.IsValid())
            {
                throw new InvalidOperationException("Attempt to read from an invalid hierarchy cursor.");
            }
        }
    }
}
