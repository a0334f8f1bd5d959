/*
 * Collects the node cursors created before Build. In Build, it creates one PartialHierarchyCursor
 * over the hierarchy and initializes every collected node cursor with it, so they all read the
 * node the caller moves to. Node cursors created after a Build call are not initialized by that
 * call.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors {
	[DoNotUseOutsideAssembly]
	internal class PartialHierarchyCursorBuilder : IHierarchyCursorBuilder {
		private readonly int levelCount;
		private readonly IDataFormatter[] formatters;
		private readonly PartialHierarchy partialHierarchy;
		private readonly List<PartialHierarchyNodeCursorBase> cursors;

		public PartialHierarchyCursorBuilder(int levelCount, IDataFormatter[] formatters, PartialHierarchy partialHierarchy) {
			this.levelCount = levelCount;
			this.formatters = formatters;
			this.partialHierarchy = partialHierarchy;
			this.cursors = new List<PartialHierarchyNodeCursorBase>();
		}

		IHierarchyNodeCursor<string> IHierarchyCursorBuilder.CreateFormatted() {
			var cursor = new FormattedValuesPartialHierarchyNodeCursor(this.formatters);
			cursors.Add(cursor);
			return cursor;
		}

		IHierarchyNodeCursorBase IHierarchyCursorBuilder.CreateKeys() {
			var cursor = new KeysPartialHierarchyNodeCursor();
			cursors.Add(cursor);
			return cursor;
		}

		IHierarchyCursor IHierarchyCursorBuilder.Build() {
			// Each Build creates a new hierarchy cursor and re-initializes every collected node
			// cursor with it.
			var partialHierarchyCursor = this.partialHierarchy.CreateHierarchyCursor(levelCount);
			foreach (var cursor in cursors) {
				cursor.Init(partialHierarchyCursor);
			}
			return partialHierarchyCursor;
		}
	}
}
