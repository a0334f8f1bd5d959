/*
 * Walks a parsed expression tree and collects the columns and hierarchies named in OVER clauses of
 * function calls, sorted by whether they appear as a plain group-by list or inside a navigation
 * function recognised by IsNavigationMethod. Visit(ParsedFunctionCall) drives the walk: when a
 * call's whole OVER clause is itself a function call, it sets insideNavigationMethod, so that call
 * and its arguments are validated by CheckNavigationMethodArguments and the column and hierarchy
 * overrides record into the navigation sets. insideOverExpression marks calls nested in the
 * arguments of a call that has an OVER clause, and AddColumn/AddHierarchy use it to separate
 * outer-most references from all references. When lookup is enabled, each hierarchy's level
 * expressions are walked too. Unsupported shapes set HasInvalidArguments instead of throwing, and
 * all sets keep accumulating across visits.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hierarchies.Navigation;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal.Utilities.Collections;

using QualifiedName=Elteno.Dxp.Data.Expressions.QualifiedName;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Utility class that finds all over expressions and all over expression
	/// arguments in a syntax tree.
	/// </summary>
	internal class AllOverExpressionsArgumentsFinder : ParsedSqlAstVisitor
	{
		/// <summary>
		/// When false, hierarchy objects flagged IsAxisHierarchy are skipped entirely: they are not
		/// added to any set and are not looked up.
		/// </summary>
		private readonly bool includeAxisHierarchies;
        private readonly QualifiedTypeCheckContext context;
		/// <summary>
		/// When false, GetHierarchyInformation returns null, so HierarchyInformations stays empty
		/// and no level expressions are visited.
		/// </summary>
		private readonly bool lookupHierarchiesInTypeCheckContext;

		/// <summary>
		/// Each entry holds the names from one OVER clause made only of columns; a single-column
		/// clause gives a one-element list, and ValueEqualityList lets equal lists collapse into
		/// one entry.
		/// </summary>
		private readonly HashSet<ValueEqualityList<QualifiedName>> columnsInSimpleGroupBy =
			new HashSet<ValueEqualityList<QualifiedName>>();

		private readonly HashSet<QualifiedName> singleHierarchiesInSimpleGroupBy =
			new HashSet<QualifiedName>();

		/// <summary>
		/// Multi-item OVER clauses with at least one hierarchy, as a list of names in clause order;
		/// an excluded axis hierarchy is left out of the list but still makes the clause count as
		/// combined.
		/// </summary>
		private readonly HashSet<ValueEqualityList<QualifiedName>> combinedHierarchiesInSimpleGroupBy =
			new HashSet<ValueEqualityList<QualifiedName>>();
		
		private readonly HashSet<QualifiedName> singleColumnsInNavigationMethods =
			new HashSet<QualifiedName>();

		private readonly HashSet<QualifiedName> singleHierarchiesInNavigationMethods =
			new HashSet<QualifiedName>();
	
		private readonly HashSet<QualifiedName> allReferencedColumns =
			new HashSet<QualifiedName>();
		
		/// <summary>
		/// Filled only while insideOverExpression is false, that is, from OVER clauses of calls
		/// that are not nested in the arguments of another call with an OVER clause.
		/// </summary>
		private readonly HashSet<QualifiedName> columnsReferencedInOuterMostOverExpression =
			new HashSet<QualifiedName>();

		private readonly HashSet<QualifiedName> allReferencedHierarchies =
			new HashSet<QualifiedName>();

		private readonly HashSet<QualifiedName> hierarchiesReferencedInOuterMostOverExpression =
			new HashSet<QualifiedName>();
		
		private readonly HashSet<HierarchyInformation> hierarchyInformations =
			new HashSet<HierarchyInformation>();

		/// <summary>
		/// True only while the call forming an OVER clause and its nested arguments are being
		/// visited; it routes column and hierarchy visits into the navigation sets.
		/// </summary>
		private bool insideNavigationMethod;
		private bool hasInvalidArguments;
		private bool insideOverExpression;


		public AllOverExpressionsArgumentsFinder(bool includeAxisHierarchies, QualifiedTypeCheckContext context, 
				bool lookupHierarchiesInTypeCheckContext)
		{
			this.includeAxisHierarchies = includeAxisHierarchies;
			this.context = context;
			this.lookupHierarchiesInTypeCheckContext = lookupHierarchiesInTypeCheckContext;
		}

		public HashSet<ValueEqualityList<QualifiedName>> ColumnsInSimpleGroupBy
		{
			get { return columnsInSimpleGroupBy; }
		}

		public HashSet<QualifiedName> SingleHierarchiesInSimpleGroupBy
		{
			get { return singleHierarchiesInSimpleGroupBy; }
		}

		public HashSet<ValueEqualityList<QualifiedName>> CombinedHierarchiesInSimpleGroupBy
		{
			get { return combinedHierarchiesInSimpleGroupBy; }
		}

		public HashSet<QualifiedName> SingleColumnsInNavigationMethods
		{
			get { return singleColumnsInNavigationMethods; }
		}

		public HashSet<QualifiedName> SingleHierarchiesInNavigationMethods
		{
			get { return singleHierarchiesInNavigationMethods; }
		}
		
		public HashSet<QualifiedName> AllReferencedColumns
		{
			get { return allReferencedColumns; }
		}

		public HashSet<QualifiedName> ColumnsReferencedInOuterMostOverExpression
		{
			get { return columnsReferencedInOuterMostOverExpression; }
		}

		public HashSet<QualifiedName> AllReferencedHierarchies
		{
			get { return allReferencedHierarchies; }
		}

		public HashSet<QualifiedName> HierarchiesReferencedInOuterMostOverExpression
		{
			get { return hierarchiesReferencedInOuterMostOverExpression; }
		}

		public HashSet<HierarchyInformation> HierarchyInformations
		{
			get { return hierarchyInformations; }
		}

		/// <summary>
		/// Columns-only clauses do not count against this, so it is true when no hierarchy and no
		/// navigation function was found, including for an empty tree; HasInvalidArguments is not
		/// taken into account.
		/// </summary>
		public bool OnlySimpleGroupByOver
		{
			get 
			{ 
				return combinedHierarchiesInSimpleGroupBy.Count == 0 && 
				       singleColumnsInNavigationMethods.Count == 0 &&
				       singleHierarchiesInNavigationMethods.Count == 0 &&
					   singleHierarchiesInSimpleGroupBy.Count == 0; 
			}
		}

		public bool HasInvalidArguments
		{
			get { return hasInvalidArguments; }
		}

		public override void Visit(ParsedFunctionCall functionCall)
		{
			// Navigation mode: validate this call, then visit its arguments so nested columns,
			// hierarchies and calls land in the navigation sets, with nested calls validated in
			// turn; the OVER clause of a call in this mode is not examined.
			if (insideNavigationMethod)
			{
				CheckNavigationMethodArguments(functionCall);
				foreach (ParsedSelectItem item in functionCall.Arguments)
					item.Accept(this);
			}
			else
			{
				if (functionCall.OverExpressions.Count == 1)
				{
					ParsedSelectItem item = functionCall.OverExpressions[0];
					if (item is ParsedColumnObject)
					{
						var c = item as ParsedColumnObject;
						// For example, OVER([Year]) adds the one-element list {[Year]} and records
						// [Year] as a referenced column.
						columnsInSimpleGroupBy.Add(new ValueEqualityList<QualifiedName>(){ c.QualifiedColumnName });
						AddColumn(c.QualifiedColumnName);
					}
					else if (item is ParsedHierarchyObject)
					{
						var h = item as ParsedHierarchyObject;
						if (includeAxisHierarchies || !h.IsAxisHierarchy)
						{
							singleHierarchiesInSimpleGroupBy.Add(h.Name);
							AddHierarchy(h.Name);
							var hierarchyInformation = GetHierarchyInformation(h);
							if (hierarchyInformation != null)
							{
								hierarchyInformations.Add(hierarchyInformation);
								VisitHierarchy(hierarchyInformation);
							}
						}
					}
					else if (item is ParsedFunctionCall)
					{
						// The call forming the OVER clause re-enters this method in navigation
						// mode; the flag is false on this branch, so resetting it to false
						// afterwards restores it.
						insideNavigationMethod = true;
						item.Accept(this);
						insideNavigationMethod = false;
					}
					else
						hasInvalidArguments = true;
				}
				else if (functionCall.OverExpressions.Count > 1)
				{
					// For example, OVER([A], [B]) with two columns goes to columnsInSimpleGroupBy
					// as [A, B], while OVER([A], [H]) with H a hierarchy goes to the combined set
					// as [A, H]; a function call in a multi-item clause is invalid.
					var cList = new ValueEqualityList<QualifiedName>();
					bool containsHierarchy = false;
					foreach (ParsedSelectItem item in functionCall.OverExpressions)
					{
						if (item is ParsedColumnObject)
						{
							var c = item as ParsedColumnObject;
							cList.Add(c.QualifiedColumnName);
							AddColumn(c.QualifiedColumnName);
						}
						else if (item is ParsedHierarchyObject)
						{
							containsHierarchy = true;
							var h = item as ParsedHierarchyObject;
							if (includeAxisHierarchies || !h.IsAxisHierarchy)
							{
								cList.Add(h.Name);
								AddHierarchy(h.Name);
								var hierarchyInformation = GetHierarchyInformation(h);
								if (hierarchyInformation != null)
								{
									hierarchyInformations.Add(hierarchyInformation);
									VisitHierarchy(hierarchyInformation);
								}
							}
						}
						else
							hasInvalidArguments = true;
					}

					if (containsHierarchy)
						combinedHierarchiesInSimpleGroupBy.Add(cList);
					else
						columnsInSimpleGroupBy.Add(cList);
				}

				if (!insideNavigationMethod)
				{
					// Arguments of a call with an OVER clause are visited with
					// insideOverExpression set, so in Sum(Avg([X]) OVER([B])) OVER([A]) only [A]
					// counts as outer-most; restoring the saved value keeps sibling arguments
					// unaffected.
					bool prevInside = insideOverExpression;
					insideOverExpression |= functionCall.OverExpressions.Count > 0;
					foreach (ParsedSelectItem arg in functionCall.Arguments)
						arg.Accept(this);

					insideOverExpression = prevInside;
				}
			}
		}

		/// <summary>
		/// Outside navigation mode hierarchies are ignored here, because those in OVER lists are
		/// handled directly by the function call visit.
		/// </summary>
		public override void Visit(ParsedHierarchyObject hierarchyObject)
		{
			if (insideNavigationMethod)
			{
				if (includeAxisHierarchies || !hierarchyObject.IsAxisHierarchy)
				{
					singleHierarchiesInNavigationMethods.Add(hierarchyObject.Name);
					AddHierarchy(hierarchyObject.Name);
					var hierarchyInformation = GetHierarchyInformation(hierarchyObject);
					if (hierarchyInformation != null)
					{
						hierarchyInformations.Add(hierarchyInformation);
						VisitHierarchy(hierarchyInformation);
					}
				}
			}
		}

		/// <summary>
		/// As with hierarchies, only columns inside a navigation function are recorded by this
		/// override.
		/// </summary>
		public override void Visit(ParsedColumnObject columnObject)
		{
			if (insideNavigationMethod)
			{
				singleColumnsInNavigationMethods.Add(columnObject.QualifiedColumnName);
				AddColumn(columnObject.QualifiedColumnName);
			}
		}

		/// <summary>
		/// Compares case-insensitively by upper-casing both the given name and each known
		/// navigation function name.
		/// </summary>
		private static bool IsNavigationMethod(string name)
		{
			var normalized = name.ToUpperInvariant();
			return normalized == FunctionNames.Parent.ToUpperInvariant()
				   || normalized == FunctionNames.Previous.ToUpperInvariant()
				   || normalized == FunctionNames.Next.ToUpperInvariant()
				   || normalized == FunctionNames.All.ToUpperInvariant()
				   || normalized == FunctionNames.AllPrevious.ToUpperInvariant()
				   || normalized == FunctionNames.AllNext.ToUpperInvariant()
				   || normalized == FunctionNames.ParallelPeriod.ToUpperInvariant()
				   || normalized == FunctionNames.LastPeriods.ToUpperInvariant()
				   || normalized == FunctionNames.NextPeriod.ToUpperInvariant()
				   || normalized == FunctionNames.PreviousPeriod.ToUpperInvariant()
				   || normalized == FunctionNames.Intersect.ToUpperInvariant()
				   || normalized == FunctionNames.NavigatePeriod.ToUpperInvariant()
                   || normalized == FunctionNames.FirstNode.ToUpperInvariant()
                   || normalized == FunctionNames.LastNode.ToUpperInvariant();
		}

		/// <summary>
		/// NavigatePeriod takes three or four arguments: a hierarchy or call (not a column), an int
		/// or string constant, an int constant, and optionally an int or string constant.
		/// </summary>
		private static bool ValidateNavigatePeriod(ParsedFunctionCall fc)
		{
			if (fc.Arguments.Count < 3 || fc.Arguments.Count > 4)
				return false;

			if (!(fc.Arguments[0] is ParsedHierarchyObject) && !(fc.Arguments[0] is ParsedFunctionCall))
				return false;

			if (!(fc.Arguments[2] is ParsedConstant<int>))
				return false;

			if (!((fc.Arguments[1] is ParsedConstant<int>) || (fc.Arguments[1] is ParsedConstant<string>)))
				return false;

			if (fc.Arguments.Count == 4 && !((fc.Arguments[3] is ParsedConstant<int>) ||
											 (fc.Arguments[3] is ParsedConstant<string>)))
				return false;

			return true;
		}
		
		/// <summary>
		/// LastPeriods takes exactly two arguments: a non-negative int constant count, then a
		/// column, hierarchy or call.
		/// </summary>
		private static bool ValidateLastPeriods(ParsedFunctionCall fc)
		{
			if (fc.Arguments.Count !=2)
				return false;

			var count = fc.Arguments[0] as ParsedConstant<int>;
            if (count == null || count.Value < 0)
				return false;
			
			var timeBase = fc.Arguments[1];
			if ((!(timeBase is ParsedColumnObject) && !(timeBase is ParsedHierarchyObject) && !(timeBase is ParsedFunctionCall)))


				return false;
			return true;
		}


		/// <summary>
		/// Each failed check sets hasInvalidArguments and returns early; the flag is never cleared,
		/// so one bad call marks the whole walk as invalid.
		/// </summary>
		private void CheckNavigationMethodArguments(ParsedFunctionCall fc)
		{
		    if (!IsNavigationMethod(fc.FunctionName))
		    {
		        hasInvalidArguments = true;
		        return;
		    }

		    if (fc.FunctionName.Equals(FunctionNames.NavigatePeriod, StringComparison.OrdinalIgnoreCase))
		    {
		        if (!ValidateNavigatePeriod(fc))
		        {
		            hasInvalidArguments = true;
		            return;
		        }
		    }
		    else if (fc.FunctionName.Equals(FunctionNames.LastPeriods, StringComparison.OrdinalIgnoreCase))
		    {
		        if (!ValidateLastPeriods(fc))
		        {
		            hasInvalidArguments = true;
		            return;
		        }
		    }
		    else if (fc.FunctionName.Equals(FunctionNames.Intersect, StringComparison.OrdinalIgnoreCase))
		    {
		        foreach (ParsedSelectItem arg in fc.Arguments)
		        {
		            if (!(arg is ParsedColumnObject) && !(arg is ParsedHierarchyObject) && !(arg is ParsedFunctionCall))
		            {
		                hasInvalidArguments = true;
		                return;
		            }
		        }
		    }
		    else
		    {
		        // Only these four functions accept an optional second step-count argument.
		        var optionalSteps = fc.FunctionName.Equals(FunctionNames.Previous, StringComparison.OrdinalIgnoreCase)
		                        || fc.FunctionName.Equals(FunctionNames.Next, StringComparison.OrdinalIgnoreCase)
		                        || fc.FunctionName.Equals(FunctionNames.PreviousPeriod, StringComparison.OrdinalIgnoreCase)
		                        || fc.FunctionName.Equals(FunctionNames.NextPeriod, StringComparison.OrdinalIgnoreCase);

		        // For example, Parent with two arguments is invalid, Next with two is accepted,
		        // and three arguments are always rejected.
		        if ((fc.Arguments.Count != 2 && fc.Arguments.Count != 1) || (!optionalSteps && fc.Arguments.Count != 1))
		        {
		            hasInvalidArguments = true;
		            return;
		        }

		        ParsedSelectItem node = fc.Arguments[0];
		        if (!(node is ParsedColumnObject) && !(node is ParsedHierarchyObject) && !(node is ParsedFunctionCall))
		        {
		            hasInvalidArguments = true;
		            return;
		        }

		        if (fc.Arguments.Count == 2)
		        {
		            var steps = fc.Arguments[1] as ParsedConstant<int>;
		            // The step count must be an int constant within plus or minus
		            // OptionalArgMaxSteps inclusive; being the last check, it needs no early
		            // return.
		            if (steps == null || steps.Value < -NavigationMethodBase.OptionalArgMaxSteps || steps.Value > NavigationMethodBase.OptionalArgMaxSteps)
		            {
		                hasInvalidArguments = true;
		            }
		        }
		    }
		}

		/// <summary>
		/// Each level expression is visited as its own tree with both flags cleared, so its OVER
		/// clauses are classified as top-level; the saved flags are restored afterwards for the
		/// caller's context.
		/// </summary>
		private void VisitHierarchy(HierarchyInformation h)
		{
			var e = h.Expression;
			bool prev = insideNavigationMethod;
			bool prevOver = insideOverExpression;
			foreach (ColumnExpressionParsed layer in e.LevelExpressions)
			{
				insideNavigationMethod = false;
				insideOverExpression = false;
				layer.SyntaxTree.Accept(this);
			}
			insideNavigationMethod = prev;
			insideOverExpression = prevOver;
		}

		/// <summary>
		/// Axis hierarchies are found by a table name derived from the hierarchy's Name with an
		/// empty prefix, others by qualified name; null when lookup is disabled or no entry exists.
		/// </summary>
		private HierarchyInformation GetHierarchyInformation(ParsedHierarchyObject h)
		{
			if (!lookupHierarchiesInTypeCheckContext)
				return null;

			QualifiedTypeCheckContext.HierarchyEntry hierarchyEntry;
			if (h.IsAxisHierarchy)
			{
				var unfilteredTableUsedInOverName = PlotDataModelNames.GetUnfilteredHierarchyTableUsedInOverExpressionsName(string.Empty, h.Name.Name);
				if (context.TryGetAxisHierarchyEntry(unfilteredTableUsedInOverName, out hierarchyEntry))
				{
					return new HierarchyInformation(h.Name, hierarchyEntry.TableName, hierarchyEntry.Expression);
				}
			}
			else
			{
				if (context.TryGetValidDataTableHierarchyEntry(h.Name, out hierarchyEntry))
				{
					return new HierarchyInformation(h.Name, hierarchyEntry.TableName, hierarchyEntry.Expression);
				}
			}

			return null;
		}

		/// <summary>
		/// Every column goes into the all set, and only those outside nested OVER-carrying
		/// arguments go into the outer-most set.
		/// </summary>
		private void AddColumn(QualifiedName column)
		{
			allReferencedColumns.Add(column);
			if (!insideOverExpression)
				columnsReferencedInOuterMostOverExpression.Add(column);
		}

		private void AddHierarchy(QualifiedName hierarchy)
		{
			allReferencedHierarchies.Add(hierarchy);
			if (!insideOverExpression)
				hierarchiesReferencedInOuterMostOverExpression.Add(hierarchy);
		}
	}
}
