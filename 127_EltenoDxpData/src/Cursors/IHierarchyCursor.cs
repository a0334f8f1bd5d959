/*
 * Enumerates hierarchy node ids through IEnumerator, while MoveDown and MoveUp shift the cursor's
 * position in the tree. It also reports the parent, root and leaf status of the current node.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cursors
{    
    internal interface IHierarchyCursor : IEnumerator<HierarchyNodeId>
    {
        int CurrentNodeIndex { get; }
        HierarchyNodeId ParentNodeId { get; }
        HierarchyNodeId RootNodeId { get; }

        bool IsLeaf();
        /// <summary>
        /// The overload with out parameters also reports an error and whether a retry is under way.
        /// </summary>
        bool IsSubHierarchyMissing(out ViewHandleError error, out bool isRetrying);
        bool IsSubHierarchyMissing();
        void MoveDown();
        void MoveUp();
    }
}
