/*
 * Gathers the internal index set of each IndexSetSelection this visitor visits into one list, in
 * visit order.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Selections
{
	class IndexSetCollectorSelectionVisitor : SelectionVisitor
	{
		/// <summary>
		/// Never reassigned, so IndexSets returns this same list, which later visits keep growing.
		/// </summary>
		private readonly List<IndexSet> indexsets = new List<IndexSet>();

		public List<IndexSet> IndexSets
		{
			get
			{
				return indexsets;
			}
		}

		public override void Visit(IndexSetSelection selection)
		{
			indexsets.Add(selection.InternalIndexSet);
		}
	}
}
