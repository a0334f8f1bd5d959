using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Selections {
	using System.Collections.Generic;
	using Elteno.Dxp.Data.Cxx;

	/// <summary>
	/// Visits a selection to find indexsetselections that needs to be replaced.
	/// </summary>
	internal class PostDeserializationSelectionVisitor : TransformSelectionVisitor
	{
		private readonly Queue<IndexSet> indexsets;
		private readonly bool preWhereSelectionIndexsetFix;
		private bool hasBrokenSelections;
		
		public PostDeserializationSelectionVisitor(Queue<IndexSet> indexsets, bool preWhereSelectionIndexsetFix)
		{
			this.indexsets = indexsets;
			this.preWhereSelectionIndexsetFix = preWhereSelectionIndexsetFix;
			this.hasBrokenSelections = false;
		}

		public bool HasBrokenSelections
		{
			get { return this.hasBrokenSelections; }
		}

		public override void Visit(IndexSetSelection selection)
		{
			// Index sets are consumed in visit order, so the queue must hold them in the same
			// order that the selections were written.
			var indexset = indexsets.Dequeue();
			this.CommitTranslate(new IndexSetSelection(indexset, selection));
		}

		public override void Visit(WhereSelection selection)
		{
			// With the fix flag set, a where selection that still holds an index set is replaced
			// by an empty selection and reported as broken, rather than restored with possibly
			// wrong rows.
			if (preWhereSelectionIndexsetFix && selection.ContainsIndexSet)
			{
				// This must be an old selection that escaped the Deserialize and Merge respectively!
				// We can not currently present an error to the user so we flag the
				// entry as broken, and remove the index set to not introduce data issues.
				hasBrokenSelections = true;
				this.CommitTranslate(Selection.CreateEmpty());
				return;
			}
			var namedSelections = selection.NamedSelections;
			// Each named selection is visited in order, and its result is collected through
			// GetChildren in the same order, so position i pairs with namedSelections[i].Key.
			foreach (var pair in namedSelections)
			{
				pair.Value.Accept(this);
			}
			var dictionary = new Dictionary<string, Selection>();
			int i = 0;
			foreach (var transformedSelection in this.GetChildren(namedSelections.Count))
			{
				dictionary.Add(namedSelections[i].Key, transformedSelection);
				i++;
			}
			this.CommitTranslate(selection.ReplaceNamedSelections(dictionary));
		}
	}
}
