namespace Elteno.Dxp.Data.Expressions
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Security;
	using System.Security.Permissions;
	using System.Xml.Serialization;

	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Expressions.Parser;
	using Elteno.Dxp.Data.Expressions.Snippets;
	using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
	using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
	using Elteno.Dxp.Data.Hierarchies;
	using Elteno.Dxp.Data.Methods.BinningMethods;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	using antlr;
	using antlr.collections;

	/// <summary>
	/// Expression representing how rows are separated into nested areas.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal sealed class AxisExpressionParsed
	{
		private readonly Impl impl;

		private readonly Lazy<ImmutableSet<string>> referredTables;

		private readonly Lazy<string> snippetDisplayName;

		/// <summary>
		/// Creates a categorical axis expression.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static AxisExpressionParsed CreateCategorical(ParsedSelectItem expression)
		{
			return new AxisExpressionParsed(new CategoricalImpl(expression));
		}

		/// <summary>
		/// Creates a continuous axis expression.
		/// </summary>
		internal static AxisExpressionParsed CreateContinuous(ParsedPostAggregatingExpression expression)
		{
			return new AxisExpressionParsed(new ContinuousImpl(expression));
		}

		public static AxisExpressionParsed ColumnContinuous(QualifiedName columnName)
		{
			return PlotExpressionParsed.ColumnContinuous(columnName).AxisExpressions[0];
		}

		public static AxisExpressionParsed Continuous(ColumnExpressionParsed ce)
		{
			return PlotExpressionParsed.Continuous(ce).AxisExpressions[0];
		}

		/// <summary>
		/// Checks if this axis has a specific bin count, i. e. able to modify the number of bins.
		/// </summary>
		/// <param name="binCount">The specific bin count.</param>
		/// <returns><see langword="true"/> if this axis has a specific bin count, otherwise <see langword="false"/>.</returns>
		public bool TryGetBinCount(out int binCount)
		{
			ParsedFunctionCall simpleFunctionSyntaxTree = SyntaxTree.As<ParsedFunctionCall>();
			// Only the exact shape Method(column, intConstant) counts. A count supplied by an
			// expression or variable is not reported.
			if (simpleFunctionSyntaxTree != null && simpleFunctionSyntaxTree.Arguments.Count == 2)
			{
				if (simpleFunctionSyntaxTree.FunctionName.Equals("BinByEvenIntervals", StringComparison.OrdinalIgnoreCase) ||
				    simpleFunctionSyntaxTree.FunctionName.Equals("AutoBinNumeric", StringComparison.OrdinalIgnoreCase) ||
				    simpleFunctionSyntaxTree.FunctionName.Equals("BinByEvenDistribution", StringComparison.OrdinalIgnoreCase))
				{
					var col = simpleFunctionSyntaxTree.Arguments[0] as ParsedColumnObject;
					var bincount = simpleFunctionSyntaxTree.Arguments[1] as ParsedConstant<int>;
					if (col != null && bincount != null)
					{
						binCount = bincount.Value;
						return true;
					}
				}
			}

			// int.MinValue is a sentinel meaning there is no bin count. Callers must rely on the
			// return value.
			binCount = int.MinValue;
			return false;
		}

		/// <summary>
		/// Checks if this hierarchy is continuous due to containing an even binning by a date column.
		/// </summary>
		/// <returns><code>true</code> if this hierarchy is continuous.</returns>
		public bool IsContinuousBinByDateTime(QualifiedTypeCheckContext context)
		{
			BinByDateTimeParameters binByDateTime = BinByDateTimeParameters;
			if (binByDateTime == null)
			{
				return false;
			}

			if (!binByDateTime.ShouldCreateDotHierarchy)
			{
				return false;
			}

			// Every column the date expression uses must be present in the context. Otherwise
			// typing the expression could not succeed, so false is returned early.
			foreach (QualifiedName columnName in binByDateTime.ColumnExpression.ColumnNamesQualified)
			{
				if (!context.ContainsColumn(columnName))
				{
					return false;
				}
			}

			// A typing failure means the result cannot be continuous; it is not treated as an
			// error.
			try
			{
				ColumnOrigin dummy;
				DataType binResultDataType = binByDateTime.ColumnExpression.GetExpressionReturnType(context, null, out dummy);

				return binByDateTime.Levels.IsContinuous(binResultDataType);
			}
			catch (ExpressionException)
			{
				return false;
			}
		}

		/// <summary>
		/// Finds over expression arguments.
		/// </summary>
		/// <param name="includeAxisHierarchies">if set to <see langword="true"/> includes x and y hierarchies; otherwise false.</param>
		/// <param name="context">The context.</param>
		/// <returns>
		/// Arguments to over expressions.
		/// </returns>
		public AllOverExpressionsArgumentsFinder OverExpressionArguments(bool includeAxisHierarchies, QualifiedTypeCheckContext context)
		{
			var finder = new AllOverExpressionsArgumentsFinder(includeAxisHierarchies, context, false);

			this.SyntaxTree.Accept(finder);
			return finder;
		}

		/// <summary>
		/// Transform the syntax tree of this axis expression into a string.
		/// </summary>
		/// <returns>The expression in string form.</returns>
		public string PrettyPrint()
		{
			return this.SyntaxTree.PrettyPrint();
		}

		/// <summary>
		/// Renames a hierarchy that appears in expressions in this axis expression.
		/// </summary>
		/// <param name="oldName">Old hierarchy name.</param>
		/// <param name="newName">New hierarchy name.</param>
		/// <returns>A new axis expression which has been updated.</returns>
		public AxisExpressionParsed RenameHierarchy(string oldName, string newName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("oldName", oldName);
			Robustness.ValidateArgumentNotNullOrEmptyString("newName", newName);
			var visitor = new RenameHierarchyVisitor(oldName, newName);
			SyntaxTree.Accept(visitor);
			return impl.Create((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Renames a column that appears in expressions in this axis expression.
		/// </summary>
		/// <param name="oldName">Old column name.</param>
		/// <param name="newName">New column name.</param>
		/// <returns>A new axis expression which has been updated.</returns>
		public AxisExpressionParsed RenameColumn(QualifiedName oldName, QualifiedName newName)
		{
			Robustness.ValidateArgumentNotNull("oldName", oldName);
			Robustness.ValidateArgumentNotNull("newName", newName);
			var visitor = new RenameColumnVisitor(oldName, newName);
			SyntaxTree.Accept(visitor);
			return impl.Create((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Tries to rewrite this expression into a rewritten expression where external columns are referenced using the specified expression instead.
		/// </summary>
		/// <param name="dataTable">The table to refer to.</param>
		/// <param name="rewritten">The rewritten expression, or null if this cannot be done.</param>
		/// <returns>True if the expression could be rewritten. </returns>
		public bool TryRewriteKeyExpression(DataTable dataTable, out ColumnExpressionParsed rewritten)
		{
			var rewriter = new KeyExpressionRewriter(dataTable);
			ParsedSelectItem newSyntaxTree = SyntaxTree.Accept(rewriter);

			if (newSyntaxTree == null)
			{
				rewritten = null;
				return false;
			}

			rewritten = new ColumnExpressionParsed(newSyntaxTree);
			// Returns null rewritten plus false when the rewriter yields no tree.
			return true;			
		}

		internal bool TryGetLabelExpression(DataTable dataTable, out ColumnExpressionParsed labelExpr, out DisplayValueSortMode sortMode)
		{
			labelExpr = null;
			sortMode = DisplayValueSortMode.DataValues;
			var columnObject = this.SyntaxTree.As<ParsedColumnObject>();
			if (columnObject == null)
			{
				return false;
			}

			// An unqualified column name is assumed to belong to dataTable. A name qualified with
			// a different table never gets a label.
			if (columnObject.QualifiedColumnName.HasTableName && columnObject.QualifiedColumnName.TableName != dataTable.Name)
			{
				return false;
			}

			if (!dataTable.Columns.TryGetValue(columnObject.QualifiedColumnName.Name, out var column))
			{
				return false;
			}

			if (string.IsNullOrEmpty(column.DisplayValueSettings.Expression))
			{
				return false;
			}

			labelExpr = ColumnExpressionParsed.Create(column.DisplayValueSettings.Expression, dataTable);
			sortMode = column.DisplayValueSettings.SortMode;
			// An expression that is set but fails to parse still returns labelExpr, along with
			// false.
			return labelExpr.IsValid;
		}

		/// <summary>
		/// Tries to get the prune level and hierarchy name from a column. Will fail if the expression
		/// is not a prune hierarchy expression.
		/// </summary>
		/// <param name="hierarchyName">The name of the hierarchy.</param>
		/// <param name="pruneLevel">The prune level.</param>
		/// <returns><see langword = "true" /> if the prune level could be fetched from the hierarchy; otherwise
		/// <see langword = "false" />.</returns>
		public bool TryGetPruneHierarchyWithColumnLevel(out string hierarchyName, out QualifiedName pruneLevel)
		{
			return impl.TryGetPruneHierarchyWithColumnLevel(out hierarchyName, out pruneLevel);
		}

		[DoNotUseOutsideAssembly]
		internal int ClippedPruneLevel(DataTable dataTable)
		{
			DataColumn column;

			// This looks only at the first hierarchy name, which is assumed to be the pruned
			// hierarchy.
			if (IsSimplePrunedHierarchyLevel
				&& dataTable != null
				&& dataTable.Columns.TryGetValue(DataTableHierarchyNames.First().Name, out column)
				&& column.IsHierarchyColumn)
			{
				// The prune level is clipped to the deepest existing level of the hierarchy
				// column. For example, a hierarchy with 3 levels and PruneLevel 5 gives
				// Math.Min(2, 5) = 2.
				return Math.Min(column.GetMetadataHierarchy().LevelCount - 1, this.PruneLevel);
			}

			// 0 is returned for non-pruned axes, a null table, an unknown column, or a column that
			// is not a hierarchy column.
			return 0;
		}

		public AxisExpressionParsed WithNewPruneLevel(int level)
		{
			return impl.WithNewPruneLevel(level);
		}

		public AxisExpressionParsed WithNewBinCount(int binCount, string binningMethodName = null)
		{
			return impl.WithNewBinCount(binCount, binningMethodName);
		}

		public bool IsEqualTo(AxisExpressionParsed other, bool compareAlias, bool ignoreIdentifierCase)
		{
			var comparer = new ParsedSqlAstComparer(other.SyntaxTree, compareAlias, ignoreIdentifierCase);
			return SyntaxTree.Accept(comparer);
		}

		public bool TryGetSimpleTimeHierarchyLevel(out TimeHierarchyLevel level)
		{
			IList<string> methodNames = new List<string>(this.MethodNames);
			// Only a single time-level function on a column qualifies. The name is matched
			// case-insensitively against the enum names. On failure, DayOfMonth is an arbitrary
			// out value and is not a result.
			if (IsSimpleTimeLevel && !IsColumnNamesOrSubsets && methodNames.Count == 1)
			{
				foreach (var tlevel in Enum.GetNames(typeof(TimeHierarchyLevel)))
				{
					if (tlevel.Equals(methodNames[0], StringComparison.OrdinalIgnoreCase))
					{
						level = (TimeHierarchyLevel)Enum.Parse(typeof(TimeHierarchyLevel), tlevel);
						return true;
					}
				}
			}

			level = TimeHierarchyLevel.DayOfMonth;
			return false;
		}

		public PlotExpressionParsed AsPlotExpressionWithoutPreprocessor()
		{
			return impl.AsPlotExpressionWithoutPreprocessor();
		}

		/// <summary>
		/// Qualifies column names and hierarchy names with the provided table name.
		/// </summary>
		/// <param name="tableName">The table name.</param>
		/// <returns>A new expression.</returns>
		public AxisExpressionParsed QualifyNames(string tableName)
		{
			var visitor = new QualifyNamesVisitor(tableName);
			SyntaxTree.Accept(visitor);
			return impl.Create((ParsedSelectItem)visitor.Result);
		}

		public bool TryGetSimpleMethodEvenIfPostAggregatingExpressionsExist(out string methodName, out bool complicatedAggregated)
		{
			ParsedFunctionCall simpleFunctionSyntaxTree = SyntaxTree.As<ParsedFunctionCall>();
			complicatedAggregated = false;

			if (simpleFunctionSyntaxTree != null)
			{
				var methodNamesFinder = new MethodNamesFinder();
				simpleFunctionSyntaxTree.Accept(methodNamesFinder);

				// Two or more method names mean nested aggregation. This is reported even when the
				// method is not returned.
				complicatedAggregated = methodNamesFinder.MethodNames.Count >= 2;

				if (methodNamesFinder.MethodNames.Count == 1)
				{
					methodName = simpleFunctionSyntaxTree.FunctionName;
					return true;
				}
			}

			methodName = null;
			return false;
		}

		public bool TryGetSimpleMethod(out string method)
		{
			var methodNames = MethodNames;
			if (this.IsSimple && !IsColumnNamesOrSubsets && methodNames.Count == 1)
			{
				method = methodNames.First();
				// Time levels such as Year are excluded; they are handled as hierarchy levels, not
				// as simple methods.
				if (!TimeHierarchy.IsTimeLevel(method))
				{
					return true;
				}
			}

			method = null;
			return false;
		}

		public AxisExpressionParsed WithoutAlias()
		{
			var replacer = new TopLevelAliasReplacer(null);
			return impl.Create(SyntaxTree.Accept(replacer));
		}

		/// <summary>
		/// Makes references to columns on a certain table not require the table name.
		/// </summary>
		/// <param name="tableName">The name of the table.</param>
		/// <returns>A new axis expression.</returns>
		public AxisExpressionParsed Unqualify(string tableName)
		{
			var unqualifier = new Expressions.Visitors.Parsed.Unqualifier(new [] { tableName });
			SyntaxTree.Accept(unqualifier);
			return impl.Create((ParsedSelectItem)unqualifier.Result);
		}

		public AxisExpressionParsed AddDisableOverExpressionOptimizationsAnnotations(HashSet<string> groupingColumns)
		{
			var rewriter = new AddDisableOverOptimizationsAnnotationVisitor(groupingColumns);
			SyntaxTree.Accept(rewriter);
			return impl.Create((ParsedSelectItem)rewriter.Result);
		}

		public bool TryRewriteMethodArguments(QualifiedTypeCheckContext context, out string error, out AxisExpressionParsed newExpr)
		{
			var rewriter = new RewriteMethodArgumentsVisitor(context);
			SyntaxTree.Accept(rewriter);
			newExpr = impl.Create((ParsedSelectItem)rewriter.Result);
			error = rewriter.Error;
			return string.IsNullOrEmpty(error);
		}

		public bool IsReferencingMultipleTables(string masterTableName)
		{
			return GetReferencedTables(masterTableName).Count > 1;
		}

		public HashSet<string> GetReferencedTables(string masterTableName)
		{
			var atf = new AllTablesFinder(false, true);
			SyntaxTree.Accept(atf);
			var referencedTables = new HashSet<string>(atf.Tables);

			var visitor = new FunctionCallWithNoColumnArgumentsFinder();
			SyntaxTree.Accept(visitor);
			// A call with no column arguments, such as Count(), is attributed to the master table,
			// so it counts toward IsReferencingMultipleTables.
			if (visitor.ContainsFunctionCallWithNoColumnReferenceArguments)
			{
				referencedTables.Add(masterTableName);
			}

			return referencedTables;
		}

		public AxisExpressionParsed WithoutPostAggregations()
		{
			if (impl.IsCategorical)
			{
				return this;
			}

			// Categorical axes were handled above, so a continuous axis is always a
			// ParsedPostAggregatingExpression here.
			var postAggregatingExpr = (ParsedPostAggregatingExpression)SyntaxTree;

			if (postAggregatingExpr.PostAggregationExpressions.Count == 0)
			{
				return this;
			}

			// The alias is kept on the wrapper while the post-aggregation list is cleared.
			return impl.Create(new ParsedPostAggregatingExpression(postAggregatingExpr.Expression, ImmutableList<ASTLayoutInformation>.Empty, ImmutableList<ParsedSelectItem>.Empty, postAggregatingExpr.Alias));
		}

		/// <summary>
		/// Rewrites this axis expression for evaluation after aggregation followed by filtering.
		/// </summary>
		/// <param name="sourceTable">The source table.</param>
		/// <returns>
		/// A rewritten axis expression.
		/// </returns>
		public AxisExpressionParsed RewriteForEvaluatingAfterFiltering(DataTable sourceTable)
		{
			// Every referenced column must live in sourceTable. One foreign or dynamic named-set
			// column leaves the whole expression unchanged.
			foreach (var name in this.ColumnNamesQualified)
			{
				DataColumn column;
				if (!sourceTable.Columns.TryGetValue(name.Name, out column))
				{
					// If the column is not from this table we can't do anything about it.
					return this;
				}

				if (column.Values.IsDynamicNamedSet)
				{
					// These columns are very sensitive to filtering and there isn't any obvious way to rewrite expressions to be able to recreate them after filtering. 
					return this;
				}
			}

			var registry = sourceTable.Context.GetService<GlobalMethodRegistry>();
			var dataPropertyRegistry = sourceTable.Context.GetAncestor<DataManager>().Properties;
			var session = sourceTable.Context.GetService<CxxSession>();

			var typecheckContext = new QualifiedTypeCheckContext(registry, dataPropertyRegistry, session);

			typecheckContext.Add(sourceTable);

			// Typechecking is needed to tell row methods from aggregating ones. Row methods are
			// not affected by filtering, so no rewrite is needed.
			if (this.AsPlotExpressionWithoutPreprocessor().CreateTypecheckedExpression(typecheckContext, sourceTable.Name).AxisExpressions[0].ContainsOnlyRowMethods())
			{
				// May as well not rewrite if we know that all methods are row methods.
				return this;
			}

			var tableSelection = new ParsedSelectionObject("FilteredRows", sourceTable.Name, null, null);

			var visitor = new AddFilterToTableReferences(sourceTable.Name, tableSelection);

			// The alias is dropped before rewriting, because the result is wrapped in a CASE and
			// an alias inside it would be misplaced.
			this.WithoutAlias().SyntaxTree.Accept(visitor);

			var whenClause = new ParsedWhenClause(tableSelection, (ParsedSelectItem)visitor.Result, (ASTLayoutInformation)null, null);
			// This builds CASE WHEN FilteredRows THEN <expr> ELSE NULL. Rows removed by the filter
			// produce null, which keeps them out of the aggregations.
			var searchedCase = new ParsedSearchedCase(new ImmutableList<ParsedWhenClause>(new[] { whenClause }), new ParsedNullConstant(null, null), false, null, null, null, null);

			ParsedSelectItem rewrittenExpression;
			if (this.impl.IsCategorical)
			{
				rewrittenExpression = searchedCase;
			}
			else
			{
				// A continuous result must be wrapped again in a post-aggregating expression with
				// no alias, as ContinuousImpl requires.
				rewrittenExpression = new ParsedPostAggregatingExpression(searchedCase, ImmutableList<ASTLayoutInformation>.Empty, ImmutableList<ParsedSelectItem>.Empty, null);
			}

			return impl.Create(rewrittenExpression);
		}

		/// <summary>
		/// Gets the display name, with the alias where there is one, resolving columns without a
		/// table.
		/// </summary>
		public string GetDisplayName()
		{
			return GetDisplayName(null, false);
		}

		/// <summary>
		/// Gets the display name, with the alias where there is one, resolving columns in
		/// <paramref name="table"/>.
		/// </summary>
		public string GetDisplayName(IDataTable table)
		{
			return GetDisplayName(table, false);
		}

		public string GetDisplayName(IDataTable table, bool excludeAlias, bool useShortName = false, IDictionary<string, string> axisNameMap = null)
		{
			// An explicit alias takes precedence, then a snippet's display name, then a generated
			// name.
			if (!excludeAlias && this.SyntaxTree.Alias != null)
			{
				return this.SyntaxTree.Alias.Name;
			}

			string generatedName = this.snippetDisplayName.Value;
			if (!string.IsNullOrEmpty(generatedName))
			{
				return generatedName;
			}

			var displayNameGenerator = new AxisDisplayNameGenerator(table, this.referredTables.Value, useShortName, axisNameMap);

			return this.SyntaxTree.Accept(displayNameGenerator);
		}

		public bool TryGetSimpleFunctionCall(out string functionName, out QualifiedName columnName)
		{
			functionName = null;
			columnName = null;

			ParsedFunctionCall functionCall = this.SyntaxTree.As<ParsedFunctionCall>();
			// Over expressions disqualify the call, since Sum([x]) OVER ... is not a plain
			// function of the column.
			if (functionCall == null || functionCall.Arguments.Count != 1 || !(functionCall.Arguments[0] is ParsedColumnObject) || functionCall.OverExpressions.Count > 0)
			{
				return false;
			}

			functionName = functionCall.FunctionName;
			columnName = ((ParsedColumnObject)functionCall.Arguments[0]).QualifiedColumnName;
			return true;
		}

		/// <summary>
		/// Finds all method + inner column arguments.
		/// </summary>
		public IList<Pair<string, IList<QualifiedName>>> FindMethodsAndColumnArguments()
		{
			var visitor = new MethodsAndColumnArgumentsFinder();
			this.SyntaxTree.Accept(visitor);
			return visitor.MethodsAndArguments;
		}

		/// <summary>
		/// Checks if this axis expression is a ColumnProperty call on a column, optionally wrapped in a cast.
		/// </summary>
		public bool IsFittingModelDefinitionOfSimpleColumnProperty
		{
			get
			{
				ParsedFunctionCall functionCall = SyntaxTree.As<ParsedFunctionCall>();
				// One cast layer is unwrapped, so Integer(ColumnProperty([c], "p")) also matches.
				// A cast with more than one argument is rejected.
				if (functionCall != null && ColumnExpressionParsed.IsCastFunctionName(functionCall.FunctionName))
				{
					if (functionCall.Arguments.Count != 1)
					{
						return false;
					}

					functionCall = functionCall.Arguments[0] as ParsedFunctionCall;
				}

				return functionCall != null
					&& functionCall.Arguments.Count == 2
					&& functionCall.Arguments[0] is ParsedColumnObject
					&& functionCall.Arguments[1] is ParsedConstant<string>
					&& functionCall.FunctionName.Equals("ColumnProperty", StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Gets this axis expression as a validated column expression.
		/// </summary>
		public ColumnExpressionParsed AsValidatedColumnExpression
		{
			get
			{
				return ColumnExpressionParsed.CreateValidated(this.SyntaxTree.PrettyPrint, this.SyntaxTree, UsedPreprocessorVariables.None);
			}
		}

		/// <summary>
		/// Checks if this axis expression contains parts that are only allowed in plot expressions.
		/// </summary>
		public bool HasPlotExpressionParts
		{
			get
			{
				// Validation reports plot-only parts by throwing a parse exception, which is
				// turned into true here.
				try
				{
					ValidateNoPlotExpressions();
				}
				catch (ExpressionParseException)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Validates that this axis expression contains no plot expression parts.
		/// </summary>
		public void ValidateNoPlotExpressions()
		{
			this.SyntaxTree.Accept(new NoPlotExpressionPartsValidator());
		}

		/// <summary>
		/// Checks if the expression returns a string that corresponds to the name of the subsets the row corresponds to, if any.
		/// </summary>
		public bool IsSubsetsName
		{
			get
			{
				return impl.IsSubsetsName;
			}
		}

		/// <summary>
		/// Checks if the expression returns a string that corresponds to the name of the subsets the row corresponds to, if any - it queries an internal view that is not as optimized as the regular view.
		/// </summary>
		public bool IsInternalSubsetsName
		{
			get
			{
				var parsedColumnObject = SyntaxTree.As<ParsedColumnObject>();
				if (parsedColumnObject == null)
				{
					return false;
				}

				return parsedColumnObject.QualifiedColumnName.Name.Equals("__Subset__", StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Checks if this axis expression is simply a column.
		/// </summary>
		public bool IsSimpleColumn
		{
			get
			{
				return impl.IsSimpleColumn;
			}
		}

		/// <summary>
		/// Checks if this axis expression is simply a "BaseRowId" / "RowId" as specified in the expression language.
		/// </summary>
		public bool IsRowIdQuery
		{
			get
			{
				return SyntaxTree.Accept(new IsRowIdExpression());
			}
		}

		/// <summary>
		/// Gets all hierarchy names
		/// </summary>
		public IImmutableSet<QualifiedName> DataTableHierarchyNames
		{
			get
			{
				var visitor = new HierarchiesFinder(HierarchiesFinder.FindFlag.DatatableHierarchies);
				this.SyntaxTree.Accept(visitor);
				return visitor.QualifiedNames;
			}
		}

		/// <summary>
		/// Gets all hierarchy names
		/// </summary>
		public IImmutableSet<QualifiedName> DataTableAndAxisHierarchyNames
		{
			get
			{
				var visitor = new HierarchiesFinder(HierarchiesFinder.FindFlag.All);
				this.SyntaxTree.Accept(visitor);
				return visitor.QualifiedNames;
			}
		}

		/// <summary>
		/// Checks if this axis expression is a simple case of 1D binning with evenly divided bins.
		/// </summary>
		public bool IsSimpleBinning
		{
			get
			{
				ParsedFunctionCall simpleFunctionSyntaxTree = impl.SyntaxTree.As<ParsedFunctionCall>();
				if (simpleFunctionSyntaxTree != null && simpleFunctionSyntaxTree.Arguments.Count == 2)
				{
					var col = simpleFunctionSyntaxTree.Arguments[0] as ParsedColumnObject;
					var bincount = simpleFunctionSyntaxTree.Arguments[1] as ParsedConstant<int>;
					if (col != null && bincount != null)
					{
						return simpleFunctionSyntaxTree.FunctionName.Equals("BinByEvenIntervals", StringComparison.OrdinalIgnoreCase) || simpleFunctionSyntaxTree.FunctionName.Equals("AutoBinNumeric", StringComparison.OrdinalIgnoreCase);
					}
				}

				return false;
			}
		}

		public bool IsSimpleExpressionNotAllowedOnContinuousAxis
		{
			get
			{
				return this.IsColumnNamesOrSubsets || this.IsSimplePrunedHierarchyLevel || this.IsSimpleTimeLevel || this.IsRowNumber;
			}
		}

		/// <summary>
		/// Gets the column names qualified.
		/// </summary>
		public IImmutableSet<QualifiedName> ColumnNamesQualified
		{
			get
			{
				return impl.ColumnNamesQualified;
			}
		}

		/// <summary>
		/// Gets the first appearing column name qualified in this axis expression.
		/// </summary>
		public QualifiedName FirstColumnNameQualified
		{
			get
			{
				return impl.FirstColumnNameQualified;
			}
		}

		/// <summary>
		/// Returns the first referred hierarchy name, or <seealso cref="string.Empty"/> if no hierarchy is referred.
		/// </summary>
		/// <value>the first referred hierarchy name, or string.Empty if no hierarchy is referred</value>
		public string FirstHierarchyName
		{
			get
			{
				if (this.DataTableAndAxisHierarchyNames.Count > 0)
				{
					// The set's enumeration order decides which name is "first".
					return new List<string>(this.DataTableAndAxisHierarchyNames.Select(hierarchy => hierarchy.Name))[0];
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Checks if this axis expression is simply the column names (old column names) of the data table.
		/// </summary>
		public bool IsOldColumnNamesLevel
		{
			get
			{
				return impl.IsOldColumnNamesLevel;
			}
		}

		/// <summary>
		/// Checks if this axis expression is simply a time level (week, day etc). There may not be any wrapping method, and the inner expression must be a column.
		/// </summary>
		public bool IsSimpleTimeLevel
		{
			get
			{
				ParsedFunctionCall simpleFunctionSyntaxTree = SyntaxTree.As<ParsedFunctionCall>();
				return simpleFunctionSyntaxTree != null 
					&& simpleFunctionSyntaxTree.Arguments.Count == 1 
					&& simpleFunctionSyntaxTree.OverExpressions.Count == 0
					&& simpleFunctionSyntaxTree.Arguments[0] is ParsedColumnObject 
					&& !simpleFunctionSyntaxTree.Distinct 
					&& TimeHierarchy.IsTimeLevel(simpleFunctionSyntaxTree.FunctionName);
			}
		}

		public bool HasPostAggregateExpressionWithoutInitialExpression
		{
			get
			{
				ParsedPostAggregatingExpression postAggregatingExpression = this.SyntaxTree as ParsedPostAggregatingExpression;
				return postAggregatingExpression != null && postAggregatingExpression.Expression == null;
			}
		}

		/// <summary>
		/// Checks if this axis expression defines a valid, simple pruned hierarchy level as specified in the expression language.
		/// </summary>
		/// <remarks>Note that this does not return true, for instance, if this expression contains an VERY simple inner postaggregation, for instance X.Sum() - 3.</remarks>
		public bool IsSimplePrunedHierarchyLevel
		{
			get
			{
				return impl.IsPrunedHierarchy;
			}
		}

		/// <summary>
		/// Gets the level that this axis expression prunes tree hierarchies to.
		/// </summary>
		/// <returns>The number of steps from the root that this axis expression prunes to. If this is not a valid pruned axis expression, exception will be <c>InvalidOperationException</c>.</returns>
		public int PruneLevel
		{
			get
			{
				return this.PrunedHierarchyParameters.PruneLevel;
			}
		}

		/// <summary>
		/// Gets a numeric estimate of the complexity of this expression.
		/// </summary>
		public int ComplexityEstimate
		{
			get
			{
				return SyntaxTree.Accept(new ExpressionComplexityVisitor());
			}
		}

		/// <summary>
		/// Gets the row selections in this axis expression.
		/// </summary>
		public HashSet<TableSelection> TableSelections
		{
			get
			{
				var visitor = new SelectionFinder();
				this.SyntaxTree.Accept(visitor);
				return visitor.TableSelections;
			}
		}

		/// <summary>
		/// Gets the bin count of the axis. If this is not an expression with simple binning, exception will be <c>InvalidOperationException</c>.
		/// </summary>
		public int BinCount
		{
			get
			{
				int bins;
				if (!TryGetBinCount(out bins))
				{
					throw ExceptionHelper.InvalidOperation("Not an expression with simple binning");
				}

				return bins;
			}
		}

		/// <summary>
		/// Gets the prune hierarchy parameters of this axis expression. If this is not a valid pruned axis expression, exception will be <c>InvalidOperationException</c>.
		/// </summary>
		public PrunedHierarchyParameters PrunedHierarchyParameters
		{
			get
			{
				return impl.PrunedHierarchyParameters;
			}
		}

		/// <summary>
		/// Gets the number of levels within this axis expression. If this is not a pruned axis expression, 1 is returned.
		/// </summary>
		public int LevelCount
		{
			get
			{
				if (this.IsBinByDateTime)
				{
					// A date bin hierarchy shows levels 0 to PruneLevel, so prune level 2 gives 3
					// levels.
					return 1 + this.BinByDateTimeParameters.PruneLevel;
				}
				else if (this.IsSimplePrunedHierarchyLevel)
				{
					return 1 + this.PruneLevel;
				}
				else
				{
					return 1;
				}
			}
		}

		public bool IsRowNumber
		{
			get
			{
				var functionCall = SyntaxTree.As<ParsedFunctionCall>();
				if (functionCall == null || functionCall.Arguments.Count != 0)
				{
					return false;
				}

				var functionName = functionCall.FunctionName;
				return functionName.Equals("BaseRowId", StringComparison.OrdinalIgnoreCase) 
					|| functionName.Equals("RowId", StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Checks if this expression defines a valid binning function by, for instance, containing the "BinByEvenIntervals"
		/// function call.
		/// </summary>
		/// <remarks>Note that this does not return true, for instance, if this expression contains an VERY simple inner postaggregation, for instance X.Sum() - 3.</remarks>
		public bool IsBinning
		{
			get
			{
				ParsedFunctionCall simpleFunctionSyntaxTree = SyntaxTree.As<ParsedFunctionCall>();
				return simpleFunctionSyntaxTree != null && simpleFunctionSyntaxTree.FunctionName != null && ColumnExpressionParsed.IsBinningFunctionName(simpleFunctionSyntaxTree.FunctionName);
			}
		}

		/// <summary>
		/// Checks if this axis expression represents a binning by date/time.
		/// </summary>
		public bool IsBinByDateTime
		{
			get
			{
				return impl.IsBinByDateTime;
			}
		}

		/// <summary>
		/// Checks if this axis expression represents even binning by time span.
		/// </summary>
		public bool IsBinByTimeSpan
		{
			get
			{
				return impl.IsBinByTimeSpan;
			}
		}

		/// <summary>
		/// Gets the BinByDateTimeParameters for this AxisExpressionParsed if any is defined. 
		/// If none is defined, <see langword="null"/> is returned.
		/// </summary>
		public BinByDateTimeParameters BinByDateTimeParameters
		{
			get
			{
				return impl.BinByDateTimeParameters;
			}
		}

		/// <summary>
		/// Gets the BinByTimeSpanParameters for this AxisExpressionParsed if any is defined.
		/// If none is defined, <see langword="null"/> is returned.
		/// </summary>
		public BinByTimeSpanParameters BinByTimeSpanParameters
		{
			get
			{
				return impl.BinByTimeSpanParameters;
			}
		}

		/// <summary>
		/// Gets the table names referred to by this axis expression.
		/// </summary>
		public IImmutableSet<string> TableNames
		{
			get
			{
				return this.referredTables.Value;
			}
		}

		/// <summary>
		/// Gets the alias, if any, of this expression.
		/// </summary>
		public string Alias
		{
			get
			{
				if (this.SyntaxTree.Alias == null)
				{
					return null;
				}

				return this.SyntaxTree.Alias.Name;
			}
		}

		/// <summary>
		/// Checks if this axis expression represents a simple row count method.
		/// </summary>
		public bool IsRowCount
		{
			get
			{
				return impl.IsRowCount;
			}
		}

		/// <summary>
		/// Checks if this axis expression represents a column names level.
		/// </summary>
		public bool IsColumnNamesLevel
		{
			get
			{
				return impl.IsColumnNamesLevel;
			}
		}

		public bool IsDefaultColumnNamesLevel
		{
			get
			{
				return this.IsColumnNamesLevel && !this.HasDisplayName;
			}
		}

		public bool HasDisplayName
		{
			get { return this.SyntaxTree.Alias != null; }
		}

		/// <summary>
		/// Checks if this axis expression represents a column names level or a subsets level.
		/// </summary>
		public bool IsColumnNamesOrSubsets
		{
			get
			{
				return impl.IsColumnNamesOrSubsets;
			}
		}

		public bool HasOverMethod
		{
			get
			{
				var naf = new ContainsOverExpressionFinder();
				this.SyntaxTree.Accept(naf);
				return naf.OverExpressionsFound;
			}
		}

		public IEnumerable<ColumnExpressionParsed> PostAggregateExpressions
		{
			get
			{
				ParsedPostAggregatingExpression paexpr = this.SyntaxTree.As<ParsedPostAggregatingExpression>();
				if (paexpr == null)
				{
					yield break;
				}

				foreach (var expr in paexpr.PostAggregationExpressions)
				{
					yield return new ColumnExpressionParsed(expr);
				}
			}
		}

		/// <summary>
		/// Gets a list of axes or value lists that are referred through names to the .FinalValues axes.
		/// </summary>
		public HashSet<string> ThenReferredAxesNames
		{
			get
			{
				var axesNames = new HashSet<string>();
				if (!this.HasPostAggregateExpression)
				{
					return axesNames;
				}

				// A post-aggregation reference such as "Axis1.FinalValue" contributes the axis
				// name "Axis1".
				const string finalValueSuffix = ".FinalValue";
				foreach (var ce in this.PostAggregateExpressions)
				{
					IEnumerable<QualifiedName> finalValuesQns = ce.ColumnNamesQualified.Where(qn => qn.Name.EndsWith(finalValueSuffix, StringComparison.Ordinal));
					axesNames.AddRange(finalValuesQns.Select(qn => qn.Name.ReplaceOrdinal(finalValueSuffix, string.Empty)));
				}

				return axesNames;
			}
		}

		/// <summary>
		/// Checks if this axis expression is doing an explicit cumulative sum. One inner column, outer Sum, with one over expression: Sum() over AllPrevious(Axis.X).
		/// </summary>
		public bool IsSimpleCumulativeSum
		{
			get
			{
				ParsedFunctionCall functionCall = this.SyntaxTree.As<ParsedFunctionCall>();
				ParsedFunctionCall innerExpr = functionCall;
				// The first branch handles Sum([c]) THEN Sum([Value]) OVER AllPrevious(Axis.X),
				// where the over sits on the single post-aggregation. The other accepted form has
				// the over directly on the outer call.
				if (functionCall != null && functionCall.Arguments.Count == 1 && functionCall.Arguments[0] is ParsedColumnObject &&
					functionCall.OverExpressions.Count == 0)
				{
					var postAggregatingExpression = this.SyntaxTree as ParsedPostAggregatingExpression;
					if (postAggregatingExpression == null)
					{
						return false;
					}

					var subExpr = postAggregatingExpression.PostAggregationExpressions;
					if (subExpr.Count == 1)
					{
						ParsedFunctionCall axisFunctionCall = subExpr[0].As<ParsedFunctionCall>();
						if (axisFunctionCall != null && axisFunctionCall.Arguments.Count == 1 && axisFunctionCall.Arguments[0] is ParsedColumnObject && axisFunctionCall.OverExpressions.Count == 1)
						{
							innerExpr = axisFunctionCall;
						}
						else
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else if (functionCall == null || functionCall.Arguments.Count != 1 || !(functionCall.Arguments[0] is ParsedColumnObject) || functionCall.OverExpressions.Count != 1)
				{
					return false;
				}

				ParsedFunctionCall overFunctionCall = innerExpr.OverExpressions[0] as ParsedFunctionCall;
				if (overFunctionCall == null || !overFunctionCall.FunctionName.Equals("AllPrevious", StringComparison.OrdinalIgnoreCase) || overFunctionCall.Arguments.Count != 1)
				{
					return false;
				}

				var axis = overFunctionCall.Arguments[0] as ParsedHierarchyObject;
				if (axis == null || !axis.IsAxisHierarchy)
				{
					return false;
				}

				var method = innerExpr.FunctionName;
				var outerMethod = functionCall.FunctionName;
				var hierarchy = axis.Name.Name;
				// Both methods must be Sum and the hierarchy must be exactly "X", compared
				// case-sensitively. A cumulative sum along another axis is not matched.
				if (!method.Equals("Sum", StringComparison.OrdinalIgnoreCase) || !outerMethod.Equals("Sum", StringComparison.OrdinalIgnoreCase) || hierarchy != "X")
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Gets the simple method of this axis expression. If this is no simple method InvalidOperationException is thrown.
		/// </summary>
		public string SimpleMethod
		{
			get
			{
				var methodNames = MethodNames;
				// Mirrors TryGetSimpleMethod, but throws instead of returning false. Keep the two
				// conditions identical.
				if (this.IsSimple && !IsColumnNamesOrSubsets && methodNames.Count == 1)
				{
					var method = methodNames.First();
					if (!TimeHierarchy.IsTimeLevel(method))
					{
						return method;
					}
				}

				throw ExceptionHelper.InvalidOperation("This is not a simple method");
			}
		}

		/// <summary>
		/// Checks if this axis expression defines a simple method with one column argument.
		/// </summary>
		/// <remarks>Note that this does not return true, for instance, if this expression contains an "DISTINCT" operator or a user constant.</remarks>
		public bool IsSimple
		{
			get
			{
				if (this.IsSimpleColumn)
				{
					return true;
				}

				ParsedFunctionCall simpleFunctionSyntaxTree = SyntaxTree.As<ParsedFunctionCall>();
				// DISTINCT, over expressions and time levels all disqualify the call. A bare
				// column is also simple, even though it has no method.
				return simpleFunctionSyntaxTree != null && simpleFunctionSyntaxTree.Arguments.Count == 1 && simpleFunctionSyntaxTree.OverExpressions.Count == 0 && simpleFunctionSyntaxTree.Arguments[0] is ParsedColumnObject && !simpleFunctionSyntaxTree.Distinct && !TimeHierarchy.IsTimeLevel(simpleFunctionSyntaxTree.FunctionName);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this expression has post aggregations.
		/// </summary>
		public bool HasPostAggregateExpression
		{
			get { return this.SyntaxTree is ParsedPostAggregatingExpression && ((ParsedPostAggregatingExpression)this.SyntaxTree).PostAggregationExpressions.Any(); }
		}

		/// <summary>
		/// Gets a value indicating whether this axis is a categorical axis.
		/// </summary>
		public bool IsCategorical
		{
			get
			{
				return impl.IsCategorical;
			}
		}

		/// <summary>
		/// Gets the method names in this axis expression.
		/// </summary>
		public IImmutableSet<string> MethodNames
		{
			get
			{
				var visitor = new MethodNamesFinder();
				this.SyntaxTree.Accept(visitor);
				return visitor.MethodNames;
			}
		}

		internal ParsedSelectItem SyntaxTree
		{
			get
			{
				return impl.SyntaxTree;
			}
		}

		/// <summary>
		/// The constructor sets up lazy caches of the referred tables and the snippet display name.
		/// The caches hold only because the syntax tree never changes after construction; rewrites
		/// always build a new instance through impl.Create.
		/// </summary>
		private AxisExpressionParsed(Impl impl)
		{
			this.impl = impl;
			// Expressions are "immutable" once created. It's not a major problem to lazy evaluate, but since expressions instances will cache intermediate results for subsequent calls,
			// we run issues if we get changes in the expression
			this.referredTables = new Lazy<ImmutableSet<string>>(() =>
				{
					AllTablesFinder finder = new AllTablesFinder();
					SyntaxTree.Accept(finder);
					return new ImmutableSet<string>(finder.Tables);
				});

			this.snippetDisplayName = new Lazy<string>(
				() =>
				{
					string generatedName;
					if (ExpressionSnippetRegistry.TryGetDisplayName(this.SyntaxTree, out generatedName))
					{
						return generatedName;
					}

					return null;
				});
		}

		[Serializable]
		[NotPersisted]
		private abstract class Impl
		{
			private readonly ParsedSelectItem syntaxTree;

			public abstract bool IsCategorical { get; }

			public ParsedSelectItem SyntaxTree
			{
				get
				{
					return this.syntaxTree;
				}
			}

			public bool IsSimpleColumn
			{
				get
				{
					return this.SyntaxTree.As<ParsedColumnObject>() != null;
				}
			}

			public bool IsColumnNamesOrSubsets
			{
				get
				{
					return IsColumnNamesLevel || IsOldColumnNamesLevel || IsSubsetsName || IsInternalSubsetsName;
				}
			}

			/// <summary>
			/// Gets the column names qualified.
			/// </summary>
			public IImmutableSet<QualifiedName> ColumnNamesQualified
			{
				get
				{
					var allColumnsFinder = new AllColumnsFinder();
					this.SyntaxTree.Accept(allColumnsFinder);
					return allColumnsFinder.QualifiedColumnNames;
				}
			}

			public QualifiedName FirstColumnNameQualified
			{
				get
				{
					var allColumnsFinder = new FirstColumnFinder();
					this.SyntaxTree.Accept(allColumnsFinder);
					return allColumnsFinder.QualifiedColumnName;
				}
			}

			public bool IsRowCount
			{
				get
				{
					ParsedFunctionCall functionCall = this.syntaxTree.As<ParsedFunctionCall>();
					if (functionCall == null)
					{
						return false;
					}

					// Only Count() with no arguments counts; Count([x]) does not.
					return functionCall.FunctionName.Equals("Count", StringComparison.OrdinalIgnoreCase) && functionCall.Arguments.Count == 0;
				}
			}

			public bool IsBinByDateTime
			{
				get
				{
					return this.BinByDateTimeParameters != null;
				}
			}

			public bool IsBinByTimeSpan
			{
				get
				{
					return this.BinByTimeSpanParameters != null;
				}
			}

			public BinByTimeSpanParameters BinByTimeSpanParameters
			{
				get
				{
					ColumnExpressionParsed resultColumnExpression;
					List<TimeSpanHierarchyLevel> levels;
					int pruneLevel;

					if (!TryGetBinByTimeSpanParameters(out resultColumnExpression, out levels, out pruneLevel))
					{
						return null;
					}

					return new BinByTimeSpanParameters(resultColumnExpression, levels, pruneLevel);
				}
			}

			public BinByDateTimeParameters BinByDateTimeParameters
			{
				get
				{
					ColumnExpressionParsed columnExpression;
					TimeHierarchyLevelsExpression levels;
					int pruneLevel;
					// Plain BinByDateTime is tried first. Only when it does not match is the
					// fiscal form tried, and it is marked with the fiscal flag (true).
					if (!TryGetBinByDateTimeParameters(out columnExpression, out levels, out pruneLevel))
					{
						bool explicitMonthsOffset;
						int monthsOffset;
						if (!TryGetFiscalBinByDateTimeParameters(out columnExpression, out levels, out pruneLevel, out explicitMonthsOffset, out monthsOffset))
						{
							return null;
						}

						return new BinByDateTimeParameters(columnExpression, levels, pruneLevel, true, explicitMonthsOffset, monthsOffset);
					}

					return new BinByDateTimeParameters(columnExpression, levels, pruneLevel, false, false, 0);
				}
			}

			public bool IsPrunedHierarchy
			{
				get
				{
					PrunedHierarchyParameters parameters;
					return TryGetPrunedHierarchyParameters(out parameters);
				}
			}

			public PrunedHierarchyParameters PrunedHierarchyParameters
			{
				get
				{
					// TryGetPrunedHierarchyParameters leaves parameters null when it returns
					// false, so this getter returns null for an axis that is not a pruned
					// hierarchy, and PruneLevel then throws on the null reference.
					PrunedHierarchyParameters parameters;
					// It's used as invariant that PrunedHierarchyParameters is non-null if it returns true.
					TryGetPrunedHierarchyParameters(out parameters);

					return parameters;
				}
			}

			public bool IsColumnNamesLevel
			{
				get
				{
					return this.syntaxTree.As<ParsedColumnNames>() != null;
				}
			}

			public bool IsSubsetsName
			{
				get
				{
					return this.syntaxTree.As<ParsedSubsets>() != null;
				}
			}

			public bool IsOldColumnNamesLevel
			{
				get
				{
					var columnObject = SyntaxTree.As<ParsedColumnObject>();
					if (columnObject == null)
					{
						return false;
					}
					// This marks the column-names level produced by an unpivot; it is recognised
					// by name only.
					return columnObject.QualifiedColumnName.Name.Equals("__UnpivotId__", StringComparison.OrdinalIgnoreCase);
				}
			}

			private bool IsInternalSubsetsName
			{
				get
				{
					var columnObject = SyntaxTree.As<ParsedColumnObject>();
					if (columnObject == null)
					{
						return false;
					}

					return columnObject.QualifiedColumnName.Name.Equals("__Subset__", StringComparison.OrdinalIgnoreCase);
				}
			}

			/// <summary>
			/// Tries to get the prune level and hierarchy name from a column. Will fail if the expression
			/// is not a prune hierarchy expression.
			/// </summary>
			/// <param name="hierarchyName">The name of the hierarchy.</param>
			/// <param name="pruneLevel">The prune level.</param>
			/// <returns><see langword = "true" /> if the prune level could be fetched from the hierarchy; otherwise
			/// <see langword = "false" />.</returns>
			public bool TryGetPruneHierarchyWithColumnLevel(out string hierarchyName, out QualifiedName pruneLevel)
			{
				ParsedFunctionCall functionCall = this.SyntaxTree.As<ParsedFunctionCall>();
				if (functionCall != null && functionCall.Arguments.Count == 2)
				{
					var hierarchyObject = functionCall.Arguments[0] as ParsedHierarchyObject;
					var columnObject = functionCall.Arguments[1] as ParsedColumnObject;
					if (hierarchyObject != null && columnObject != null && functionCall.FunctionName.Equals("PruneHierarchy", StringComparison.OrdinalIgnoreCase))
					{
						hierarchyName = hierarchyObject.Name.Name;
						pruneLevel = columnObject.QualifiedColumnName;
						return true;
					}
				}

				hierarchyName = null;
				pruneLevel = null;
				return false;
			}

			public AxisExpressionParsed WithNewPruneLevel(int level)
			{
				var functionCall = SyntaxTree.As<ParsedFunctionCall>();
				if (functionCall == null)
				{
					return null;
				}

				// The separators are copied so the rebuilt argument list keeps the original commas
				// and layout.
				var argumentListBuilder = new ParsedExpressionListBuilder<ParsedSelectItem>(functionCall.Arguments);
				argumentListBuilder.AddSeparators(functionCall.Arguments.Separators);

				ParsedFunctionCall newFunctionCall;
				PrunedHierarchyParameters unused;
				if (TryGetPrunedHierarchyParameters(out unused))
				{
					// For PruneHierarchy(hierarchy, level), the level is argument 1. Its layout
					// text is dropped so the new constant is printed from its value and not from
					// the old source text.
					argumentListBuilder[1] = new ParsedConstant<int>(level, DataType.Integer, null, functionCall.Arguments[1].LayoutInformation?.WithoutText());
				}
				else if (this.BinByDateTimeParameters != null || this.BinByTimeSpanParameters != null)
				{
					// For BinByDateTime and BinByTimeSpan(column, levels, prune), the prune level
					// is argument 2. FiscalBinByDateTime also has it at index 2, so it gets the
					// same replacement.
					argumentListBuilder[2] = new ParsedConstant<int>(level, DataType.Integer, null, functionCall.Arguments[2].LayoutInformation?.WithoutText());
				}
				else
				{
					return null;
				}

				newFunctionCall = new ParsedFunctionCall(functionCall.Namespace, functionCall.FunctionName, functionCall.LeftParenLayout, functionCall.DistinctLayout, argumentListBuilder.Build(), functionCall.RightParenLayout, functionCall.OverExpressions, functionCall.OverLayout, functionCall.Alias, functionCall.LayoutInformation, functionCall.Cache, functionCall.DisableOverOptimizations);

				return Create(newFunctionCall);
			}

			public AxisExpressionParsed WithNewBinCount(int binCount, string binningMethodName)
			{
				var functionCall = this.SyntaxTree.As<ParsedFunctionCall>();
				if (functionCall == null)
				{
					return null;
				}

				var argumentListBuilder = new ParsedExpressionListBuilder<ParsedSelectItem>(functionCall.Arguments);
				argumentListBuilder.AddSeparators(functionCall.Arguments.Separators);
				// Only a two-argument call whose second argument is an integer constant is
				// rewritten, for example BinByEvenIntervals([x], 10). Any other shape returns null
				// instead of a changed expression.
				if (functionCall.Arguments.Count == 2 && functionCall.Arguments[1] is ParsedConstant<int>)
				{
					argumentListBuilder[1] = new ParsedConstant<int>(binCount, DataType.Integer, null, functionCall.Arguments[1].LayoutInformation?.WithoutText());
				}
				else
				{
					return null;
				}

				// A null binningMethodName keeps the current function name. Passing a name
				// switches the binning method and replaces the count in the same step.
				ParsedFunctionCall newFunctionCall = new ParsedFunctionCall(functionCall.Namespace, binningMethodName ?? functionCall.FunctionName, functionCall.LeftParenLayout, functionCall.DistinctLayout, argumentListBuilder.Build(), functionCall.RightParenLayout, functionCall.OverExpressions, functionCall.OverLayout, functionCall.Alias, functionCall.LayoutInformation, functionCall.Cache, functionCall.DisableOverOptimizations);

				return Create(newFunctionCall);
			}

			private bool TryGetBinByDateTimeParameters(out ColumnExpressionParsed columnExpression, out TimeHierarchyLevelsExpression levels, out int pruneLevel)
			{
				ParsedFunctionCall simpleFunctionSyntaxTree = this.syntaxTree.As<ParsedFunctionCall>();
				if (simpleFunctionSyntaxTree == null
					|| simpleFunctionSyntaxTree.Arguments.Count != 3)
				{
					columnExpression = null;
					levels = null;
					pruneLevel = -1;
					return false;
				}

				if (!simpleFunctionSyntaxTree.FunctionName.Equals("BinByDateTime", StringComparison.OrdinalIgnoreCase))
				{
					columnExpression = null;
					levels = null;
					pruneLevel = -1;
					return false;
				}

				columnExpression = new ColumnExpressionParsed(simpleFunctionSyntaxTree.Arguments[0]);

				var levelSpec = simpleFunctionSyntaxTree.Arguments[1] as ParsedConstant<string>;
				var prune = simpleFunctionSyntaxTree.Arguments[2] as ParsedConstant<int>;
				if (levelSpec == null || prune == null)
				{
					columnExpression = null;
					levels = null;
					pruneLevel = -1;
					return false;
				}

				levels = TimeHierarchyLevelsExpression.Create(levelSpec.Value);
				pruneLevel = prune.Value;

				// Returns false when the level string fails to parse. The out values are still set
				// in that case.
				return levels.IsValid;
			}

			private bool TryGetBinByTimeSpanParameters(out ColumnExpressionParsed columnExpression, out List<TimeSpanHierarchyLevel> levels, out int pruneLevel)
			{
				ParsedFunctionCall simpleFunctionSyntaxTree = this.syntaxTree.As<ParsedFunctionCall>();
				if (simpleFunctionSyntaxTree == null || simpleFunctionSyntaxTree.Arguments.Count != 3)
				{
					columnExpression = null;
					levels = null;
					pruneLevel = -1;
					return false;
				}

				if (!simpleFunctionSyntaxTree.FunctionName.Equals("BinByTimeSpan", StringComparison.OrdinalIgnoreCase))
				{
					columnExpression = null;
					levels = null;
					pruneLevel = -1;
					return false;
				}

				columnExpression = new ColumnExpressionParsed(simpleFunctionSyntaxTree.Arguments[0]);

				var levelSpec = simpleFunctionSyntaxTree.Arguments[1] as ParsedConstant<string>;
				var prune = simpleFunctionSyntaxTree.Arguments[2] as ParsedConstant<int>;
				if (levelSpec == null || prune == null)
				{
					columnExpression = null;
					levels = null;
					pruneLevel = -1;
					return false;
				}

				pruneLevel = prune.Value;

				// pruneLevel is already set when level parsing fails. columnExpression and
				// pruneLevel may then hold values even though the method returns false, so callers
				// must check the result.
				if (!BinByTimeSpanMethod.TryParseLevels(levelSpec.Value, out levels))
				{
					return false;
				}

				return true;
			}

			private bool TryGetFiscalBinByDateTimeParameters(out ColumnExpressionParsed columnExpression, out TimeHierarchyLevelsExpression levels, out int pruneLevel, out bool explicitMonthsOffset, out int monthsOffset)
			{
				columnExpression = null;
				levels = null;
				pruneLevel = -1;
				explicitMonthsOffset = false;
				monthsOffset = 0;

				var functionCall = this.SyntaxTree.As<ParsedFunctionCall>();
				// FiscalBinByDateTime takes 3 or 4 arguments; any other count is rejected.
				if (functionCall == null
					|| functionCall.Arguments.Count < 3 || functionCall.Arguments.Count > 4
					|| !functionCall.FunctionName.Equals("FiscalBinByDateTime", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}

				// Get number of months offset if specified
				var hasMonthsOffset = functionCall.Arguments.Count == 4;

				columnExpression = new ColumnExpressionParsed(functionCall.Arguments[0]);

				var levelSpec = functionCall.Arguments[1] as ParsedConstant<string>;
				var prune = functionCall.Arguments[2] as ParsedConstant<int>;
				var months = hasMonthsOffset ? functionCall.Arguments[3] as ParsedConstant<int> : null;

				// With four arguments, a non-constant fourth argument rejects the whole call; it
				// is never silently ignored.
				if (levelSpec == null || prune == null || (hasMonthsOffset && months == null))
				{				
					return false;
				}

				levels = TimeHierarchyLevelsExpression.Create(levelSpec.Value);

				if (months != null)
				{
					monthsOffset = months.Value;
					explicitMonthsOffset = true;
				}

				pruneLevel = prune.Value;

				return levels.IsValid;
			}

			private bool TryGetPrunedHierarchyParameters(out PrunedHierarchyParameters prunedHierarchyParameters)
			{
				prunedHierarchyParameters = null;

				ParsedFunctionCall functionCall = this.SyntaxTree.As<ParsedFunctionCall>();
				if (functionCall != null && functionCall.Arguments.Count == 2)
				{
					var hierarchyObject = functionCall.Arguments[0] as ParsedHierarchyObject;
					var pruneLevel = functionCall.Arguments[1] as ParsedConstant<int>;

					if (hierarchyObject != null
						&& pruneLevel != null
						&& functionCall.FunctionName.Equals("PruneHierarchy", StringComparison.OrdinalIgnoreCase))
					{
						prunedHierarchyParameters = new PrunedHierarchyParameters(hierarchyObject.Name.Name, pruneLevel.Value);

						return true;
					}
				}

				return false;
			}

			public abstract PlotExpressionParsed AsPlotExpressionWithoutPreprocessor();

			public abstract AxisExpressionParsed Create(ParsedSelectItem ast);

			protected Impl(ParsedSelectItem syntaxTree)
			{
				this.syntaxTree = syntaxTree;
			}
		}

		[Serializable]
		[NotPersisted]
		private sealed class ContinuousImpl : Impl
		{
			public override bool IsCategorical
			{
				get
				{
					return false;
				}
			}

			public ContinuousImpl(ParsedPostAggregatingExpression syntaxTree)
				: base(syntaxTree)
			{
			}

			public override PlotExpressionParsed AsPlotExpressionWithoutPreprocessor()
			{
				// The continuous tree is always a post-aggregating expression, as
				// ContinuousImpl.Create ensures, so this cast holds.
				var expr = new ParsedContinuousPlotExpression(ParsedExpressionList<ParsedPostAggregatingExpression>.Unit((ParsedPostAggregatingExpression)this.SyntaxTree));
				return new PlotExpressionParsed(expr, expr.PrettyPrint, UsedPreprocessorVariables.None, null);
			}

			/// <summary>
			/// Continuous axes must always wrap a ParsedPostAggregatingExpression, because
			/// WithoutPostAggregations and AsPlotExpressionWithoutPreprocessor cast to it. A bare
			/// item gets wrapped here, and its alias is moved from the inner item to the wrapper so
			/// the alias is not kept twice.
			/// </summary>
			public override AxisExpressionParsed Create(ParsedSelectItem ast)
			{
				var postAggrExpr = ast as ParsedPostAggregatingExpression;
				if (postAggrExpr == null)
				{
					var alias = ast.Alias;
					var replacer = new TopLevelAliasReplacer(null);
					ast = ast.Accept(replacer);
					postAggrExpr = new ParsedPostAggregatingExpression(ast, ImmutableList<ASTLayoutInformation>.Empty, ImmutableList<ParsedSelectItem>.Empty, alias);
				}

				return new AxisExpressionParsed(new ContinuousImpl(postAggrExpr));
			}
		}

		/// <summary>
		/// Internal implementation for categorical axis expressions.
		/// </summary>
		[Serializable]
		[NotPersisted]
		private sealed class CategoricalImpl : Impl
		{
			public override bool IsCategorical
			{
				get
				{
					return true;
				}
			}

			public CategoricalImpl(ParsedSelectItem syntaxTree)
				: base(syntaxTree)
			{
			}

			public override PlotExpressionParsed AsPlotExpressionWithoutPreprocessor()
			{
				var listBuilder = new ParsedExpressionListBuilder<ParsedSelectItem>();
				listBuilder.Add(this.SyntaxTree);

				// A single categorical item is wrapped in a nested plot expression with no
				// parenthesised options or alias.
				var expr = new ParsedCategoricalPlotExpression(null, PlotExpressionNestingMode.Nest, listBuilder.Build(), null);
				return new PlotExpressionParsed(expr, expr.PrettyPrint, UsedPreprocessorVariables.None, null);
			}

			public override AxisExpressionParsed Create(ParsedSelectItem ast)
			{
				return new AxisExpressionParsed(new CategoricalImpl(ast));
			}
		}

		[DoNotUseOutsideAssembly]
		internal AxisExpressionParsed AddImplicitIntersections(HashSet<string> hierarchies)
		{
			var visitor = new Visitors.Parsed.AddImplicitIntersections(hierarchies);
			SyntaxTree.Accept(visitor);
			return impl.Create((ParsedSelectItem)visitor.Result);
		}

		[DoNotUseOutsideAssembly]
		internal static string GetCumulativeSumDisplayName(string columnName)
		{
			return Localization.FormatInvariant("{0} ({1})", Properties.Resources.CumulativeSum, columnName);
		}

		internal AxisExpressionParsed OverToGroupByOver(Dictionary<string, List<QualifiedName>> axisHierarchies, QualifiedName dummyColumn)
		{
			var visitor = new OverToGroupByOverRewriter(axisHierarchies, dummyColumn);
			SyntaxTree.Accept(visitor);
			return impl.Create((ParsedSelectItem)visitor.Result);
		}

		internal AxisExpressionParsed StripHierarchyFromOverExpressions(HashSet<QualifiedName> hierarchyNames, string columnToReplaceWithInPostAggregation)
		{
			HierarchyInOverRemover hierarchyRemover = new HierarchyInOverRemover(hierarchyNames);

			// Over expressions naming the given hierarchies are removed. The given column replaces
			// references in post-aggregations that would otherwise point at the stripped axis.
			var wrapper = new OverExpressionRemover(new OverExpressionRemover.Transformation(hierarchyRemover.Method), columnToReplaceWithInPostAggregation);
			this.SyntaxTree.Accept(wrapper);
			return impl.Create((ParsedSelectItem)wrapper.Result);
		}
	}
}
