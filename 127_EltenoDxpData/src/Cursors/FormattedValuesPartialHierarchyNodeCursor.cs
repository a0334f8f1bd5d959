/*
 * Turns the partial hierarchy cursor's current node value into a string using the formatter for
 * the cursor's current level. formatters[0] serves top-level nodes, so the array needs one entry
 * per level; for example, a node at level 2 is formatted by formatters[2].
 */
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors {
	[DoNotUseOutsideAssembly]
	internal class FormattedValuesPartialHierarchyNodeCursor : PartialHierarchyNodeCursorBase, IHierarchyNodeCursor<string> {
		private readonly IDataFormatter[] formatters;

		public FormattedValuesPartialHierarchyNodeCursor(IDataFormatter[] formatters) {
			this.formatters = formatters;
		}

		public override object CurrentValueAsObject {
			get {
				ValidateHierarchyCursorIsValid();
				return CurrentValue;
			}
		}

		public string CurrentValue {
			get {
				int level = PartialHierarchyCursor.Level;
				IDataFormatter formatter = formatters[level];

				object value = PartialHierarchyCursor.CurrentValue;
				return formatter.Format(value);
			}
		}
	}
}
