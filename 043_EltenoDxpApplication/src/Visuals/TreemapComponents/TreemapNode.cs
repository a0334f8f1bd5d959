/*
 * Identifies one treemap node by its node index, hierarchy index and row index. All three are set
 * in the constructor and only read afterwards.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
 
namespace Elteno.Dxp.Application.Visuals.TreemapComponents
{
	[DoNotUseOutsideAssembly]
	internal class TreemapNode
	{
		private int rowIndex;
		private int hierarchyIndex;
		private int nodeIndex;
		
		public int RowIndex => rowIndex;
		public int HierarchyIndex => hierarchyIndex;
		public int NodeIndex => nodeIndex;
		
		public TreemapNode(int nodeIndex, int hierarchyIndex, int rowIndex)
		{
			this.nodeIndex = nodeIndex;
			this.hierarchyIndex = hierarchyIndex;
			this.rowIndex = rowIndex;
		}
	}
}
