/*
 * Base for hierarchy node identifiers that serialize to JSON. The parser picks the concrete kind
 * by key: an IndexPath array yields a partial-hierarchy id, and RowIndex plus Level yield a
 * row-and-level id. Any other bundle yields null and false.
 */
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Cursors {
	internal abstract class HierarchyNodeId {
		public abstract JsonBundle CreateJsonBundle();

		public static bool TryConvertFromJson(JsonBundle bundle, out HierarchyNodeId nodeId) {
			// IndexPath is checked first, so a bundle carrying all three keys becomes a
			// partial-hierarchy id.
			if (bundle.ContainsKey("IndexPath")) {
				int[] indexPath = bundle.GetIntegerArray("IndexPath");
				nodeId = new PartialHierarchyNodeId(indexPath);
				return true;
			}
			if (bundle.ContainsKey("RowIndex") && bundle.ContainsKey("Level")) {
				int rowIndex = bundle.GetInt("RowIndex", 0);
				int level = bundle.GetInt("Level", 0);
				nodeId = new CxxHierarchyNodeId(rowIndex, level);
				return true;
			}
			nodeId = null;
			return false;
		}
	}
}
