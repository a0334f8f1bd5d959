/*
 * Rewrites a function call whose only over expression is a navigation call into a flat over list
 * of plain column references. Replace hands that call to OptimizeIt, which walks Intersect, All
 * and Parent nodes down to column and axis-hierarchy leaves and collects their columns into one
 * list. If any node cannot be expressed as columns, the call goes to base.Replace instead. The
 * columns come from the axis-to-columns map given to the constructor.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Move Over expressions to groupBy
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class OverToGroupByOverRewriter : ParsedCreator
	{
		private readonly Dictionary<string, List<QualifiedName>> axisHierarchies;
		private readonly QualifiedName dummyColumn;

		/// <summary>
		/// Initializes a new instance of the <see cref="OverToGroupByOverRewriter"/> class.
		/// </summary>
		/// <param name="axisHierarchies">The axis hierarchies.</param>
		/// <param name="dummyColumn">The dummy column.</param>
		public OverToGroupByOverRewriter(Dictionary<string, List<QualifiedName>> axisHierarchies, QualifiedName dummyColumn)
		{
			this.axisHierarchies = axisHierarchies;
			this.dummyColumn = dummyColumn;
		}

		/// <summary>
		/// Gets the new creator.
		/// </summary>
		/// <returns></returns>
		public override ParsedCreator GetNewCreator()
		{
			// Returning the same instance works because both fields are readonly and set only in
			// the constructor.
			return this;
		}

		/// <summary>
		/// Replaces the specified old.
		/// </summary>
		/// <param name="old">The old.</param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedFunctionCall old)
		{
			if (old.OverExpressions.Count != 1)
			{
				return base.Replace(old);
			}
			ParsedFunctionCall overArg = old.OverExpressions[0] as ParsedFunctionCall;
			if (overArg == null)
			{
				return base.Replace(old);
			}

			var newResult = new List<QualifiedName>();
			// OptimizeIt may add columns before it returns false; in that case the partial list is
			// simply dropped.
			if (OptimizeIt(overArg, newResult, 0, false))
			{
				if (newResult.Count == 0)
				{
					// OptimizeIt can succeed without adding columns, for example for All over an
					// axis hierarchy, so the dummy column keeps the over list non-empty.
					newResult.Add(dummyColumn);
				}
				var overBuilder = new ImmutableListBuilder<ParsedSelectItem>();
				var seenColumns = new HashSet<QualifiedName>();
				// Duplicates are dropped in first-seen order: if axis X maps to [A, B], then
				// Intersect(X, A) collects A, B, A and yields A, B.
				foreach (QualifiedName qname in newResult)
				{
					if (seenColumns.Contains(qname)) continue;
					seenColumns.Add(qname);
					overBuilder.Add(ParsedSelectItem.Column(qname));
				}

                // NOTE: We intentionally don't rewrite old.Alias here
                // because we know that it cannot be used by the parsedfunctioncall.
				return new ParsedFunctionCall(old.Namespace, old.FunctionName, old.LeftParenLayout,
			                                      old.DistinctLayout, old.Arguments, old.RightParenLayout,
			                                      overBuilder.Build(), old.OverLayout, old.Alias, old.LayoutInformation,
			                                      old.Cache, old.DisableOverOptimizations);
			}
			return base.Replace(old);
		}

		/// <summary>
		/// toRemove counts the enclosing Parent calls and all is set once inside an All; the result
		/// is true only if the whole subtree maps to columns.
		/// </summary>
		private bool OptimizeIt(ParsedSelectItem arg, List<QualifiedName> newResult, int toRemove, bool all)
		{
			ParsedFunctionCall funcCall = arg as ParsedFunctionCall;
			if (funcCall != null && funcCall.FunctionName.Equals("Intersect", StringComparison.OrdinalIgnoreCase))
			{
				foreach (ParsedSelectItem item in funcCall.Arguments)
				{
					if (!OptimizeIt(item, newResult, toRemove, all))
					{
						return false;
					}
				}
				return true;
			}
			if (funcCall != null && funcCall.FunctionName.Equals("All", StringComparison.OrdinalIgnoreCase))
			{
				if (funcCall.Arguments.Count != 1)
				{
					return false;
				}
				return OptimizeIt(funcCall.Arguments[0], newResult, toRemove, true);
			}
			if (funcCall != null && funcCall.FunctionName.Equals("Parent", StringComparison.OrdinalIgnoreCase))
			{
				if (funcCall.Arguments.Count != 1)
				{
					return false;
				}
				return OptimizeIt(funcCall.Arguments[0], newResult, toRemove + 1, all);
			}
			ParsedColumnObject columnRef = arg as ParsedColumnObject;
			if (columnRef != null)
			{
				// A plain column cannot be stepped up a level or widened to all, so it fails under
				// Parent or All.
				if (all || toRemove > 0)
				{
					return false;
				}
				newResult.Add(columnRef.QualifiedColumnName);
				return true;
			}
			ParsedHierarchyObject hierarchyRef = arg as ParsedHierarchyObject;
			if (hierarchyRef != null)
			{
				if (!hierarchyRef.IsAxisHierarchy)
				{
					return false;
				}
				string axisName = hierarchyRef.Name.Name;
				List<QualifiedName> axisColumns;
				if (!axisHierarchies.TryGetValue(axisName, out axisColumns))
				{
					return false;
				}
				// Each Parent drops the last axis column: for [Year, Quarter, Month] under two
				// Parent calls, numCols is 1 and only Year is added; with more Parent calls than
				// columns nothing is added.
				int numCols = axisColumns.Count - toRemove;
				if (all || numCols < 0)
				{
					return true;
				}
				for (int t = 0; t < numCols; t++)
				{
					QualifiedName qname = axisColumns[t];
					// Null entries in the axis column list are skipped rather than added.
					if (qname != null)
					{
						newResult.Add(qname);
					}
				}				
				return true;
			}
			// Any other expression kind cannot be flattened, so the whole rewrite is abandoned.
			return false;
		}
	}
}
