/*
 * Identifies a hierarchy node by the row index of its row and its level. Equality compares both
 * fields, and the JSON bundle holds them under RowIndex and Level.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Cursors
{
    [DoNotUseOutsideAssembly]
    internal sealed class CxxHierarchyNodeId : HierarchyNodeId
    {
        private readonly int rowIndex;
        private readonly int level;

        /// <summary>
        /// Creates a new instance of a <see cref="CxxHierarchyNodeId" />
        /// </summary>
        public CxxHierarchyNodeId(int rowIndex,int level)
        {
            this.rowIndex = rowIndex;
            this.level = level;
        }

        public int RowIndex => rowIndex;

        public int Level => level;

        public override JsonBundle CreateJsonBundle()
        {
            return new JsonBundle { ["RowIndex"] = rowIndex, ["Level"] = level };
        }

        public override bool Equals(object obj)
        {
            var other = obj as CxxHierarchyNodeId;
            if (other == null)
            {
                return false;
            }

            return rowIndex == other.rowIndex && level == other.level;
        }

        public override int GetHashCode()
        {
            // The hash is the product of both fields; for example, rowIndex 5 and level 2 give
            // 3970. Equal ids always hash alike.
            return rowIndex * 397 * level;
        }
    }
}
