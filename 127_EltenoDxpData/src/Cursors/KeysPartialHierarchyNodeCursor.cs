/*
 * Reports the key of the shared partial hierarchy cursor's current node as its value, after the
 * base validation call.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors {
	[DoNotUseOutsideAssembly]
	internal class KeysPartialHierarchyNodeCursor : PartialHierarchyNodeCursorBase {
		public override object CurrentValueAsObject {
			get {
				ValidateHierarchyCursorIsValid();
				return PartialHierarchyCursor.CurrentKey;
			}
		}
	}
}
