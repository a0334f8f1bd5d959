namespace Elteno.Dxp.Data.Expressions
{
	#region Imports

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Text;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Expressions.Parser;
	using Elteno.Dxp.Data.Expressions.SyntaxTree;
	using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
	using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
	using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Data.Expressions.Preprocessing;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Methods.BinningMethods;

	#endregion

	[Serializable, NotPersisted]
	internal sealed class ColumnExpressionParsed : ParsedExpression<ParsedSelectItem, TypecheckedColumnExpression, ColumnExpressionTypeChecked>
	{
		/// <summary>
		/// The snippet name is computed lazily, and each constructor must create it, because it is
		/// a readonly field that the deserialization path also needs.
		/// </summary>
		private readonly Lazy<string> snippetDisplayName;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnExpressionParsed"/> class.
		/// </summary>
		internal ColumnExpressionParsed(ParsedSelectItem parsedSyntaxTree)
			: this(parsedSyntaxTree.PrettyPrint, parsedSyntaxTree, UsedPreprocessorVariables.None)
		{
		}

		internal ColumnExpressionParsed(Func<string> originalExpressionGenerator, ParsedSelectItem parsedSyntaxTree, UsedPreprocessorVariables usedPreprocessorVariables, IEnumerable<ASTLayoutInformation> comments = null)
			: base(parsedSyntaxTree, originalExpressionGenerator, usedPreprocessorVariables, comments)
		{
			Robustness.ValidateArgumentNotNull("parsedSyntaxTree", parsedSyntaxTree);
			// The null check runs after the base constructor has already received the tree.
			this.snippetDisplayName = new Lazy<string>(this.ComputeSnippetDisplayName);
		}

		internal ColumnExpressionParsed(string expression, UsedPreprocessorVariables usedPreprocessorVariables, ExpressionParseException parseException) : base(() => expression, usedPreprocessorVariables, parseException)
		{
			this.snippetDisplayName = new Lazy<string>(this.ComputeSnippetDisplayName);
		}

		#endregion

		internal ColumnExpressionParsed(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.snippetDisplayName = new Lazy<string>(this.ComputeSnippetDisplayName);
		}

		/// <summary>
		/// Gets whether the expression contains one or more post-aggregation expressions.
		/// </summary>
		public bool HasPostAggregateExpression
		{
			get
			{
				ParsedPostAggregatingExpression parsed = this.SyntaxTree as ParsedPostAggregatingExpression;
				return parsed != null && parsed.PostAggregationExpressions.Any();
			}
		}

		/// <summary>
		/// An enumeration of expressions that are used for post-aggregation of the value computed by <see cref="P:Elteno.Dxp.Data.Expressions.ColumnExpressionParsed.Expression"/>.
		/// </summary>
		public IEnumerable<ColumnExpressionParsed> PostAggregateExpressions
		{
			get
			{
				ParsedPostAggregatingExpression parsed = this.SyntaxTree.As<ParsedPostAggregatingExpression>();
				if (parsed == null)
					yield break;

				foreach (ParsedSelectItem i in parsed.PostAggregationExpressions)
					yield return new ColumnExpressionParsed(i);
			}
		}

		/// <summary>
		/// Gets whether the expression is of the form <c>x postAggregate (y)</c> where
		/// <c>x</c> is missing.
		/// </summary>
		internal bool HasPostAggregateExpressionWithoutInitialExpression
		{
			get
			{
				ParsedPostAggregatingExpression parsed = this.SyntaxTree as ParsedPostAggregatingExpression;
				return parsed != null && parsed.Expression == null;
			}
		}

		/// <summary>
		/// Gets the alias for the expression, or null for no alias.
		/// </summary>
		internal string Alias
		{
			get { return this.SyntaxTree.Alias == null ? null : this.SyntaxTree.Alias.Name; }
		}

		/// <summary>
		/// Gets the parameters for binning on DateTime, or null if the expression is something else.
		/// </summary>
		internal BinByDateTimeParameters BinByDateTimeParameters
		{
			get
			{
				ColumnExpressionParsed columnExpression;
				TimeHierarchyLevelsExpression levels;
				int pruneLevel;

				// The plain form is tried first. Both forms cannot match the same call, because
				// the function names differ.
				if (this.TryGetBinByDateTimeParameters(out columnExpression, out levels, out pruneLevel))
				{
					// The trailing false, false, 0 mark the non-fiscal case with no months offset.
					return new BinByDateTimeParameters(columnExpression, levels, pruneLevel, false, false, 0);
				}

				bool explicitMonthsOffset;
				int monthsOffset;
				if (this.TryGetFiscalBinByDateTimeParameters(out columnExpression, out levels, out pruneLevel, out explicitMonthsOffset, out monthsOffset))
				{
					return new BinByDateTimeParameters(columnExpression, levels, pruneLevel, true, explicitMonthsOffset, monthsOffset);
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the parameters for binning on TimeSpan, or null if the expression is something else.
		/// </summary>
		internal Elteno.Dxp.Data.Methods.BinningMethods.BinByTimeSpanParameters BinByTimeSpanParameters
		{
			get
			{
				ColumnExpressionParsed columnExpression;
				List<TimeSpanHierarchyLevel> levels;
				int pruneLevel;

				if (!this.TryGetBinByTimeSpanParameters(out columnExpression, out levels, out pruneLevel))
					return null;

				return new Elteno.Dxp.Data.Methods.BinningMethods.BinByTimeSpanParameters(columnExpression, levels, pruneLevel);
			}
		}

		/// <summary>
		/// Gets the name of the binning function, or an empty string if the expression is not a binning function.
		/// </summary>
		internal string BinningFunctionName
		{
			get
			{
				var funCall = this.SyntaxTree.As<ParsedFunctionCall>();
				// An empty string rather than null means "not binning", so callers can compare
				// without a null check.
				return funCall == null || funCall.FunctionName == null || !IsBinningFunctionName(funCall.FunctionName) ? string.Empty : funCall.FunctionName;
			}
		}

		internal IImmutableSet<QualifiedName> ColumnNamesQualified
		{
			get
			{
				var visitor = new AllColumnsFinder();
				this.SyntaxTree.Accept(visitor);
				return visitor.QualifiedColumnNames;
			}
		}
		internal IImmutableSet<QualifiedName> DataViewOrTableColumnNamesQualified
		{
			get
			{
				var visitor = new ColumnsFinder();
				this.SyntaxTree.Accept(visitor);
				return visitor.QualifiedColumnNames;
			}
		}

		/// <summary>
		/// Gets the column name argument for property expressions.
		/// </summary>
		internal string ColumnPropertyName
		{
			get
			{
				var funCall = this.SyntaxTree.As<ParsedFunctionCall>();
				// May be wrapped in cast around function call
				if (funCall != null && IsCastFunctionName(funCall.FunctionName))
				{
					// A cast around a property call is unwrapped one level. A cast with other than
					// one argument is not a property expression.
					if (funCall.Arguments.Count == 1)
					{
						funCall = funCall.Arguments[0] as ParsedFunctionCall;
					}
					else
					{
						return string.Empty;
					}
				}
				if (funCall == null || funCall.FunctionName == null || funCall.Arguments.Count != 2 || !IsColumnPropertyFunctionName(funCall.FunctionName))
					return string.Empty;

				// A non-constant property argument yields an empty string, the same as a
				// non-property expression.
				var propertyName = funCall.Arguments[1] as ParsedConstant<string>;
				if (propertyName == null)
					return string.Empty;

				return propertyName.Value;
			}
		}

		/// <summary>
		/// Gets whether the expression contains a low-level query.
		/// </summary>
		internal bool ContainsLowLevelQuery
		{
			get
			{
				var finder = new LowLevelQueryFinder();
				this.SyntaxTree.Accept(finder);
				return finder.LowLevelQueries.Count > 0;
			}
		}

		internal bool ContainsRowIdQuery
		{
			get
			{
				var finder = new RowIdQueryFinder();
				this.SyntaxTree.Accept(finder);
				return finder.ContainsRowId;
			}
		}

		internal bool ContainsFunctionCallWithNoColumnReferenceArguments
		{
			get
			{
				var finder = new FunctionCallWithNoColumnArgumentsFinder();
				this.SyntaxTree.Accept(finder);
				return finder.ContainsFunctionCallWithNoColumnReferenceArguments;
			}
		}

		/// <summary>
		/// Gets the expression text without post-aggregation expressions and the top-level alias.
		/// </summary>
		internal string Expression
		{
			get
			{
				// An expression with only post-aggregation and no base part prints as an empty
				// string, not as "???".
				if (HasPostAggregateExpressionWithoutInitialExpression)
					return string.Empty;

				return WithoutPostAggregateAndAlias.ToString();
			}
		}

		/// <summary>
		/// Returns this expression, but with any post-aggregation expression and the top-level alias removed.
		/// </summary>
		internal ColumnExpressionParsed WithoutPostAggregateAndAlias
		{
			get
			{
				ParsedSelectItem ast = this.SyntaxTree;
				var postAgg = ast as ParsedPostAggregatingExpression;
				if (postAgg != null)
					ast = postAgg.Expression;

				// The null replacement alias removes the top-level alias from the rewritten tree.
				var replacer = new TopLevelAliasReplacer(null);
				if (ast != null)
				{
					return new ColumnExpressionParsed(ast.Accept(replacer));
				}
				// This case comes from a post-aggregating expression with no base expression; the
				// result is an invalid parsed expression carrying its preprocessor variables.
				return new ColumnExpressionParsed(string.Empty, this.UsedPreprocessorVariables, new ExpressionParseException("Invalid expression"));
			}
		}

		internal List<string> Arguments
		{
			get
			{
				var funCallParsed = this.SyntaxTree.As<ParsedFunctionCall>();
				if (funCallParsed == null || funCallParsed.FunctionName == null || funCallParsed.Arguments.Count == 0)
				{
					return new List<string>();
				}
				var arguments = new List<string>();
				foreach (ParsedSelectItem arg in funCallParsed.Arguments)
				{
					arguments.Add(arg.ToString());
				}
				return arguments;
			}
		}

		internal string FirstColumnName
		{
			get
			{
				// The first name follows the set's enumeration order and is null when no columns
				// are found.
				return (from column in this.ColumnNamesQualified select column.Name).FirstOrDefault();
			}
		}

		internal QualifiedName FirstColumnNameQualified
		{
			get
			{
				return this.ColumnNamesQualified.FirstOrDefault();
			}
		}

		internal string FirstHierarchyName
		{
			get
			{
				if (this.DataTableAndAxisHierarchyNames.Count > 0)
				{
					// DataTableAndAxisHierarchyNames runs the visitor twice here; the set's
					// enumeration order decides which hierarchy counts as first.
					return (from hierarchy in this.DataTableAndAxisHierarchyNames select hierarchy.Name).ToList()[0];
				}
				return string.Empty;
			}
		}

		internal string FunctionName
		{
			get
			{
				var funCallParsed = this.SyntaxTree.As<ParsedFunctionCall>();
				if (funCallParsed == null || funCallParsed.FunctionName == null)
				{
					return string.Empty;
				}

				return funCallParsed.FunctionName;
			}
		}

		internal bool HasColumnsOutsideProperties
		{
			get
			{
				var hasColumnsOutsidePropertiesInvestigator = new HasColumnsOutsidePropertiesInvestigator();
				this.SyntaxTree.Accept(hasColumnsOutsidePropertiesInvestigator);
				return hasColumnsOutsidePropertiesInvestigator.Result;
			}
		}

		internal bool HasDataTablePropertyFunctionCall
		{
			get
			{
				var visitor = new HasDataTablePropertyFunctionCallInvestigator();
				this.SyntaxTree.Accept(visitor);
				return visitor.DataTablePropertyFunctionCallFound;
			}
		}

		internal IImmutableSet<QualifiedName> DataTableHierarchyNames
		{
			get
			{
				var visitor = new HierarchiesFinder(HierarchiesFinder.FindFlag.DatatableHierarchies);
				this.SyntaxTree.Accept(visitor);
				return visitor.QualifiedNames;
			}
		}

		internal IImmutableSet<QualifiedName> DataTableAndAxisHierarchyNames
		{
			get
			{
				var visitor = new HierarchiesFinder(HierarchiesFinder.FindFlag.All);
				this.SyntaxTree.Accept(visitor);
				return visitor.QualifiedNames;
			}
		}

		internal IImmutableSet<QualifiedName> AxisHierarchyNames
		{
			get
			{
				var visitor = new HierarchiesFinder(HierarchiesFinder.FindFlag.AxisHierarchies);
				this.SyntaxTree.Accept(visitor);
				return visitor.QualifiedNames;
			}
		}

		/// <summary>
		/// Gets whether this expression is a TimeSpan binning function that we recognize as a binning axis.
		/// </summary>
		internal bool IsBinByTimeSpan
		{
			get { return this.BinByTimeSpanParameters != null; }
		}

		/// <summary>
		/// Gets whether this expression is a DateTime binning function that we recognize as a binning axis.
		/// </summary>
		internal bool IsBinByDateTime
		{
			get { return this.BinByDateTimeParameters != null; }
		}

		/// <summary>
		/// Gets whether this expression is a binning function that we recognize as a binning axis.
		/// </summary>
		internal bool IsBinning
		{
			get
			{
				var funCall = this.SyntaxTree.As<ParsedFunctionCall>();
				return funCall != null && funCall.FunctionName != null && IsBinningFunctionName(funCall.FunctionName);
			}
		}

		internal bool IsColumnNamesLevel
		{
			// Comparison is ordinal after trimming, so only the exact escaped spelling matches,
			// not other casings.
			get { return this.Expression.Trim().EqualsOrdinal(ExpressionUtilities.EscapeIdentifier("Axis.Default.Names")); }
		}

		/// <summary>
		/// Returns whether the expression is Subsets.Names or is the Column Names aggregation level (in all its
		/// different variants)
		/// </summary>
		internal bool IsColumnNamesOrSubsets
		{
			get { return this.IsColumnNamesLevel || this.IsOldColumnNamesLevel || this.IsSubsetsName || this.IsInternalSubsetsName; }
		}

		internal bool IsDateLiteral
		{
			get
			{
				if (this.SyntaxTree is ParsedConstant<DateTime>)
					return true;

				var funCall = this.SyntaxTree.As<ParsedFunctionCall>();
				// Only the exact-case names Date, DateTime and Time with one string constant and
				// no OVER clause count as date literals.
				if (funCall == null || funCall.OverExpressions.Count > 0 || (funCall.FunctionName != "Date" && funCall.FunctionName != "DateTime" && funCall.FunctionName != "Time") || funCall.Arguments.Count != 1)
					return false;

				return funCall.Arguments[0] is ParsedConstant<string>;
			}
		}

		internal bool IsLiteral
		{
			get
			{
				return this.IsNumericLiteral || this.IsDateLiteral || this.IsTimeSpanLiteral || this.SyntaxTree.As<ParsedConstant<string>>() != null || this.SyntaxTree.As<ParsedConstant<bool>>() != null;
			}
		}

		internal bool IsNumericLiteral
		{
			get
			{
				return this.SyntaxTree.As<ParsedConstant<double>>() != null || this.SyntaxTree.As<ParsedConstant<int>>() != null ||
					   this.SyntaxTree.As<ParsedConstant<decimal>>() != null || this.SyntaxTree.As<ParsedConstant<float>>() != null ||
						this.SyntaxTree.As<ParsedConstant<long>>() != null;
			}
		}

		/// <summary>
		/// Checks for the old Column Names level, a reference to the internal unpivot id column.
		/// </summary>
		internal bool IsOldColumnNamesLevel
		{
			get
			{
				var column = this.SyntaxTree.As<ParsedColumnObject>();
				if (column == null)
					return false;

				// This check ignores case, unlike IsInternalUnpivotId, which compares ordinally.
				return column.QualifiedColumnName.Name.Equals("__UnpivotId__", StringComparison.OrdinalIgnoreCase);
			}
		}

		internal bool IsInternalSubsetsName
		{
			get
			{
				var column = this.SyntaxTree.As<ParsedColumnObject>();
				if (column == null)
					return false;

				return column.QualifiedColumnName.Name.Equals("__Subset__", StringComparison.OrdinalIgnoreCase);
			}
		}

		internal bool IsPrunedHierarchy
		{
			get
			{
				string functionName = this.IsSimpleHierarchyIntFunctionCall();
				return functionName != null && functionName.Equals("PruneHierarchy", StringComparison.OrdinalIgnoreCase);
			}
		}

		internal bool IsRowNumber
		{
			// This compares the whole printed text, so spacing or arguments inside the parentheses
			// stop a match.
			get { return this.Expression.Equals("BaseRowId()", StringComparison.OrdinalIgnoreCase) || this.Expression.Equals("RowId()", StringComparison.OrdinalIgnoreCase); }
		}

		internal bool IsRowIdQuery
		{
			get
			{
				return this.SyntaxTree.Accept<bool>(new IsRowIdExpression());
			}
		}

		internal bool IsSubsetsName
		{
			get { return this.Expression.Trim().EqualsOrdinal(ExpressionUtilities.EscapeIdentifier("Axis.Subsets.Names")); }
		}

		/// <summary>
		/// An expression is simple if it either is a simple column or a function call with a single column argument and no OVER clause.
		/// </summary>
		internal bool IsSimple
		{
			get
			{
				if (this.IsSimpleColumn)
					return true;

				var funCall = this.SyntaxTree.As<ParsedFunctionCall>();
				// DISTINCT and OVER disqualify the call, so that only a plain single-column
				// aggregation counts as simple.
				if (funCall != null && funCall.Arguments.Count == 1 && funCall.OverExpressions.Count == 0 && funCall.Arguments[0] is ParsedColumnObject && !funCall.Distinct)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Gets whether this expression represents a single column name.
		/// </summary>
		internal bool IsSimpleColumn
		{
			get { return this.SyntaxTree.As<ParsedColumnObject>() != null; }
		}

		internal bool IsInternalUnpivotId
		{
			get
			{
				var column = this.SyntaxTree.As<ParsedColumnObject>();
				return column != null && column.QualifiedColumnName.Name == "__UnpivotId__";
			}
		}

		internal bool IsInternalSubsetsId
		{
			get
			{
				var column = this.SyntaxTree.As<ParsedColumnObject>();
				return column != null && column.QualifiedColumnName.Name == "__Subset__";
			}
		}

		internal bool IsFittingModelDefinitionOfSimpleColumnProperty
		{
			get
			{
				var funcCallParsed = this.SyntaxTree.As<ParsedFunctionCall>();

				// May be wrapped in cast around function call
				if (funcCallParsed != null && IsCastFunctionName(funcCallParsed.FunctionName))
				{
					if (funcCallParsed.Arguments.Count == 1)
					{
						funcCallParsed = funcCallParsed.Arguments[0] as ParsedFunctionCall;
					}
					else
					{
						return false;
					}
				}
				return funcCallParsed != null && funcCallParsed.Arguments.Count == 2 &&
					funcCallParsed.Arguments[0] is ParsedColumnObject && funcCallParsed.Arguments[1] is ParsedConstant<string> && IsColumnPropertyFunctionName(funcCallParsed.FunctionName);
			}
		}

		/// <summary>
		/// Gets whether this expression is a hierarchy with a pruning level applied.
		/// </summary>
		internal bool IsSimplePrunedHierarchyLevel
		{
			get { return this.IsPrunedHierarchy; }
		}

		internal bool IsTimeSpanLiteral
		{
			get
			{
				if (this.SyntaxTree.As<ParsedConstant<TimeSpan>>() != null)
					return true;

				var funCall = this.SyntaxTree.As<ParsedFunctionCall>();
				if (funCall == null || funCall.OverExpressions.Count > 0 || funCall.FunctionName != "TimeSpan" || funCall.Arguments.Count != 1)
					return false;

				return funCall.Arguments[0] is ParsedConstant<string>;
			}
		}

		/// <summary>
		/// Gets the prune level or 0 if the expression is not a hierarchy with a pruning level applied.
		/// </summary>
		internal int PruneLevel
		{
			get
			{
				if (!this.IsSimplePrunedHierarchyLevel)
				{
					return 0;
				}

				PrunedHierarchyParameters functionArguments = this.PrunedHierarchyParameters;
				// This is only reached after the pruned-hierarchy check, so the getter below does
				// not throw here.
				return functionArguments.PruneLevel;
			}
		}

		internal PrunedHierarchyParameters PrunedHierarchyParameters
		{
			get
			{
				string hierarchyName;
				int pruneLevel;
				if (!this.GetSimpleHierarchyIntFunctionCallParameters("PruneHierarchy", out hierarchyName, out pruneLevel))
				{
					// Callers must check IsPrunedHierarchy first.
					throw new InvalidOperationException("The expression is not a pruned hierarchy.");
				}
				return new PrunedHierarchyParameters(hierarchyName, pruneLevel);
			}
		}

		internal BinningParameters SimpleBinningParameters
		{
			get
			{
				string columnName;
				int binCount;
				// Only these two binning functions carry a bin count; BinByEvenDistance and the
				// others make this throw.
				if (!this.GetSimpleColumnIntFunctionCallParameters("BinByEvenIntervals", out columnName, out binCount) &&
					!this.GetSimpleColumnIntFunctionCallParameters("BinByEvenDistribution", out columnName, out binCount))
				{
					throw new InvalidOperationException("The expression does not have a BinCount argument.");
				}
				return new BinningParameters(columnName, binCount);
			}
		}

		/// <summary>
		/// Returns the method name if the expression is simple; otherwise returns the empty string. Simple expressions are restricted
		/// to column names, with an optional aggregation method.
		/// </summary>
		internal string SimpleMethod
		{
			get
			{
				IList<string> methodNames = new List<string>(this.MethodNames);
				// MethodNames is copied once so that the count and the first element come from a
				// single enumeration.
				if (this.IsSimple && !this.IsColumnNamesOrSubsets && methodNames.Count == 1)
				{
					return methodNames[0];
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the parsed syntax tree.
		/// </summary>
		internal new ParsedSelectItem SyntaxTree
		{
			get
			{
				return base.SyntaxTree;
			}
		}

		/// <summary>
		/// Gets the names of all of the tables that this expression uses.
		/// </summary>
		internal Set<string> TableNames
		{
			get { return GetTableNames(true, true); }
		}

		/// <summary>
		/// Gets the time level or an empty string if the expression is not a time level.
		/// </summary>
		internal string TimeLevel
		{
			get
			{
				IList<string> methodNames = new List<string>(this.MethodNames);
				string timeLevel = string.Empty;
				bool fiscal = false;

				// Only a simple expression with exactly one method name can denote a time level;
				// the Column Names and Subsets levels are excluded even though they may look
				// simple.
				if (this.IsSimple && !this.IsColumnNamesOrSubsets && methodNames.Count == 1)
				{
					string method = methodNames[0];
					if (method.StartsWith("Fiscal", StringComparison.OrdinalIgnoreCase))
					{
						// Six is the length of "Fiscal", so the remainder is the bare level name
						// that is compared against the TimeHierarchyLevel names.
						method = method.Substring(6);
						fiscal = true;
					}
					foreach (string level in Enum.GetNames(typeof(TimeHierarchyLevel)))
					{
						if (level.Equals(method, StringComparison.OrdinalIgnoreCase))
						{
							timeLevel = level;
							break;
						}
					}
				}
				// The & here is the non-short-circuit boolean AND, evaluated after the ! and
				// IsNullOrEmpty, so "Fiscal" is prepended only when a level matched and the method
				// had the prefix. Example: "FiscalQuarter" strips to "Quarter" and returns
				// "FiscalQuarter" if Quarter is a TimeHierarchyLevel name; "FiscalFoo" returns an
				// empty string.
				return (!string.IsNullOrEmpty(timeLevel) & fiscal ? "Fiscal" + timeLevel : timeLevel);
			}
		}

		#region Public methods

		public AxisExpressionParsed AsAxisExpression()
		{
			var parsed = this.SyntaxTree.As<ParsedPostAggregatingExpression>()
				?? new ParsedPostAggregatingExpression(WithoutAlias().SyntaxTree, Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ASTLayoutInformation>.Empty, Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ParsedSelectItem>.Empty, this.SyntaxTree.Alias);
			return AxisExpressionParsed.CreateContinuous(parsed);
		}

		/// <summary>
		/// Creates a new parsed expression where any reference to a free column marker is replaced with a set of columns.
		/// </summary>
		/// <param name="freeColumns">Mapping from marker string to a list of replacement strings.</param>
		/// <returns>A new expression with all references to a free column marker replaced.</returns>
		public ColumnExpressionParsed ReplaceFreeColumnMarkers(IDictionary<string, List<string>> freeColumns)
		{
			ReplaceFreeColumnMarkersVisitor visitor = new ReplaceFreeColumnMarkersVisitor(freeColumns);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Gets the display name of the expression, which is normally the expression itself,
		/// but that can be different in some cases, such as when dealing with calculated columns
		/// and a non-simple expression.
		/// </summary>
		/// <param name="table">The table in which the expression will be used.</param>
		/// <param name="excludeAlias">Whether to include the alias in the display name</param>
		/// <returns>The display name for this expression.</returns>
		public string GetDisplayName(IDataTable table, bool excludeAlias)
		{
			// An alias wins unless it is excluded. Next comes a snippet-registry name, computed
			// once per instance, and last the generated axis name.
			if (!excludeAlias && this.SyntaxTree.Alias != null)
				return this.SyntaxTree.Alias.Name;

			string snippetDisplayName = this.snippetDisplayName.Value;
			if (!string.IsNullOrEmpty(snippetDisplayName))
				return snippetDisplayName;

			//Now this expression should be simplely axis or value
			return this.SyntaxTree.Accept(new AxisDisplayNameGenerator(table, this.TableNames, false, null));
		}

		/// <summary>
		/// Returns a string representation of this expression.
		/// </summary>
		public override string ToString()
		{
			if (!this.IsValid)
			{
				// An invalid expression has no usable tree, so the raw input is shown and "???"
				// when even that is null.
				return this.InputString ?? "???";
			}
			return this.SyntaxTree.ToString();
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Creates a TypecheckedExpression from this expression, given the context.
		/// </summary>
		/// <param name="typecheckContext">The table to which the expression applies.</param>
		/// <param name="mainTableName">The name of the main table.</param>
		public ColumnExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName)
		{
			return this.CreateTypecheckedExpression(typecheckContext, mainTableName, TypeCheck.Settings.Default);
		}

		/// <summary>
		/// Creates a TypecheckedExpression from this expression, given the context.
		/// </summary>
		/// <param name="typecheckContext">The table to which the expression applies.</param>
		/// <param name="mainTableName">The name of the main table.</param>
		/// <param name="typeCheckOverExpressions">Specifies if over-expressions should be typechecked.</param>
		public ColumnExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName, bool typeCheckOverExpressions)
		{
			// Only the OVER flag is configurable here; the other settings are turned off.
			TypeCheck.Settings settings = new TypeCheck.Settings(typeCheckOverExpressions, false, false, false);
			return this.CreateTypecheckedExpression(typecheckContext, mainTableName, settings);
		}

		/// <summary>
		/// Creates a TypecheckedExpression from this expression, given the context.
		/// </summary>
		/// <param name="typecheckContext">The table to which the expression applies.</param>
		/// <param name="mainTableName">The name of the main table.</param>
		/// <param name="settings">Settings to use.</param>
		public ColumnExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName, TypeCheck.Settings settings)
		{
			TableScope tableScope = TableScope.FromTypeCheckContext(typecheckContext, settings.AllowMultipleTablesInColumnExpression);
			return this.CreateTypecheckedExpression(typecheckContext, tableScope, mainTableName, false, settings);
		}

		internal static ColumnExpressionParsed Create(string expression)
		{
			return Create(expression, PreprocessorContext.Default);
		}

		internal static ColumnExpressionParsed Create(string expression, DocumentNode nodeContext)
		{
			return ExpressionParser.ParseColumnExpression(expression, PreprocessorContext.From(nodeContext));
		}

		internal static ColumnExpressionParsed Create(string expression, PreprocessorContext ctx)
		{
			return ExpressionParser.ParseColumnExpression(expression, ctx);
		}

		/// <summary>
		/// Creates a new parsed expression, throwing an exception if it contains "inner" aggregations if we are
		/// in a non-expression-enabled context.
		/// </summary>
		internal static ColumnExpressionParsed CreateValidated(Func<string> originalExpressionGenerator, ParsedSelectItem parsedSyntaxTree, UsedPreprocessorVariables usedPreprocessorVariables)
		{
			// Validation runs before construction, so a forbidden tree throws and no instance is
			// created.
			parsedSyntaxTree.Accept(new NoPlotExpressionPartsValidator());
			return new ColumnExpressionParsed(originalExpressionGenerator, parsedSyntaxTree, usedPreprocessorVariables);
		}

		internal static ColumnExpressionParsed SingleColumnMethod(string method, QualifiedName column)
		{
			ParsedColumnObject col = ParsedSelectItem.Column(column);
			return new ColumnExpressionParsed(ParsedSelectItem.FunctionCall(method, col));
		}

		internal static ColumnExpressionParsed ArgumentLessMethod(string method)
		{
			return new ColumnExpressionParsed(ParsedSelectItem.FunctionCall(method));
		}

		/// <summary>
		/// Creates an expression that references the given column.
		/// </summary>
		/// <param name="column">The column to reference.</param>
		/// <returns>An expression consisting of the column reference.</returns>
		internal static ColumnExpressionParsed Column(QualifiedName column)
		{
			return new ColumnExpressionParsed(ParsedSelectItem.Column(column));
		}

		/// <summary>
		/// Rewrites pre-50 column property field style references to column property function calls.
		/// If expression can not be parsed or preprocessor variables are used, the original expression will be returned.
		/// </summary>
		/// <param name="pre50Expression">The full version of the supposedly pre-50-style expression.</param>
		/// <param name="valid">Set to true if the full version of the expression could be successfully rewritten 
		/// otherwise; false.</param>
		/// <returns>A full (50+) version of the pre-50 column property field reference expression if all references
		/// could be rewritten to their 50+ counterparts; otherwise the original expression.</returns>
		internal static string RewritePre50ColumnPropertiesToFunctionCalls(string pre50Expression, out bool valid)
		{
			// The empty preprocessor context is used so that no variables are expanded during this
			// check.
			ColumnExpressionParsed parsed = Create(pre50Expression, PreprocessorContext.Empty);

			// valid is assigned inside the condition. Expressions that use preprocessor entities
			// are returned unchanged, because rewriting them would lose the variables.
			if(valid = (parsed.IsValid && !parsed.IsPreprocessorEntitiesUsed))
			{
				ObsoletePre50PropertiesReplacer rewriteVisitor = new ObsoletePre50PropertiesReplacer();
				parsed.SyntaxTree.Accept(rewriteVisitor);
				return rewriteVisitor.Result.PrettyPrint();
			}

			return pre50Expression;
		}

		/// <summary>
		/// Returns whether the given function call name is a valid binning function.
		/// </summary>
		/// <param name="functionName">The name of the function.</param>
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal static bool IsBinningFunctionName(string functionName)
		{
			return functionName.Equals("BinByEvenDistance", StringComparison.OrdinalIgnoreCase) ||
				functionName.Equals("AutoBinNumeric", StringComparison.OrdinalIgnoreCase) ||
				functionName.Equals("BinByEvenDistribution", StringComparison.OrdinalIgnoreCase) ||
				functionName.Equals("BinByEvenIntervals", StringComparison.OrdinalIgnoreCase) ||
				functionName.Equals("BinBySpecificLimits", StringComparison.OrdinalIgnoreCase) ||
				functionName.Equals("BinByStdDev", StringComparison.OrdinalIgnoreCase) ||
				functionName.Equals("BinByDateTime", StringComparison.OrdinalIgnoreCase) ||
				functionName.Equals("FiscalBinByDateTime", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns whether the given function call name is a Data Type casting function.
		/// </summary>
		/// <param name="functionName">The function call name to check.</param>
		/// <returns>A boolean; whether the given function call name is a Data Type casting function.</returns>
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal static bool IsCastFunctionName(string functionName)
		{
			return DataType.GetDataType(functionName) != DataType.Undefined;
		}

		/// <summary>
		/// Gets the table names used in this expression.
		/// </summary>
		internal Set<string> GetTableNames(bool visitScalarSubQueries, bool inspectColumnReferences)
		{
			var allTablesFinder = new AllTablesFinder(visitScalarSubQueries, inspectColumnReferences);
			this.SyntaxTree.Accept(allTablesFinder);
			return allTablesFinder.Tables;
		}

		/// <summary>
		/// Adds cache annotations to parsed tree
		/// </summary>
		/// <remarks>
		/// When this expression is no longer used it can be garbage collected with all its cached typechecks etc
		/// </remarks>
		internal ColumnExpressionParsed AddCacheAnnotations()
		{
			AddCacheAnnotationVisitor visitor = new AddCacheAnnotationVisitor();
			this.SyntaxTree.Accept(visitor);
			// The printed text is produced lazily from the annotated tree, so the original text
			// and comments are not kept.
			return new ColumnExpressionParsed(visitor.Result.PrettyPrint, (ParsedSelectItem)visitor.Result, UsedPreprocessorVariables);
		}

		internal ColumnExpressionParsed AddImplicitIntersections(HashSet<string> hierarchies)
		{
			AddImplicitIntersections visitor = new AddImplicitIntersections(hierarchies);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		internal ColumnExpressionParsed OverToGroupByOver(Dictionary<string, List<QualifiedName>> axisHierarchies, QualifiedName dummyColumn)
		{
			OverToGroupByOverRewriter visitor = new OverToGroupByOverRewriter(axisHierarchies, dummyColumn);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		internal bool ContainsAggregationMethod(QualifiedTypeCheckContext context, string mainTableName)
		{
			//Simple columns are never aggregations
			if (this.SyntaxTree is ParsedColumnObject)
			{
				return false;
			}
			// Any OVER expression counts as an aggregation without type checking; otherwise a type
			// check with OVER expressions skipped decides.
			if (this.HasOverMethod)
			{
				return true;
			}
			// This performs a full type check, so an unresolvable column can make it throw instead
			// of returning false.
			ColumnExpressionTypeChecked typechecked = this.CreateTypecheckedExpression(context, mainTableName, typeCheckOverExpressions: false);
			return typechecked.ContainsAggregationMethod();
		}

		internal ColumnExpressionParsed ConvertRowIdToColumnReference(QualifiedName qualifiedName)
		{
			Robustness.ValidateArgumentNotNull("qualifiedName", qualifiedName);
			RowIdToColumnReferenceVisitor visitor = new RowIdToColumnReferenceVisitor(qualifiedName);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		internal bool TryGetFunctionCall(out string functionName, out List<ColumnExpressionParsed> arguments)
		{
			functionName = null;
			arguments = new List<ColumnExpressionParsed>();

			ParsedFunctionCall parsedCall = this.SyntaxTree as ParsedFunctionCall;
			if (parsedCall == null)
			{
				return false;
			}

			functionName = parsedCall.FunctionName;
			foreach (ParsedSelectItem arg in parsedCall.Arguments)
			{
				arguments.Add(new ColumnExpressionParsed(arg));
			}

			return true;
		}

		/// <summary>
		/// Determines if this expression is a call to the BinByValues function produced from previous releases of Elteno.
		/// If so, parameters of said function are extracted.
		/// </summary>
		/// <param name="columnName">The column argument, only valid if the return value is true</param>
		/// <param name="bins">A dictionary mapping bin indices and bin value counts, only valid if the return value is true</param>
		/// <param name="nullCategory">The null category argument, only valid if the return value is true</param>
		/// <returns>True iff this expression is a call to the BinByValues function, in which case 
		/// parameters are extracted into the given arguments.</returns>
		internal bool TryGetBinByValuesParameters(out ColumnExpressionParsed columnName, out Dictionary<string, List<string>> bins, out string nullCategory)
		{
			columnName = null;
			bins = null;
			nullCategory = null;
			// Accepted shapes are a CASE of "WHEN [Col] IN (...) THEN 'label'" branches with ELSE
			// [Col], optionally inside the null-category IF described below.
			ParsedSearchedCase expression = this.SyntaxTree.As<ParsedSearchedCase>();
			if (expression == null)
			{
				return false;
			}

			ParsedColumnObject col = null;
			// The IF form wraps the CASE as "if ([Col] is null) then <label> else ...". Its ELSE
			// either returns the column directly, which gives no bins, or holds the CASE that is
			// parsed below.
			if (expression.IsIf)
			{
				if (expression.WhenClauses.Count != 1)
				{
					return false; //by construction there should always be one
				}
				ParsedWhenClause clause = expression.WhenClauses.First();
				ParsedNullComparison ifExp = clause.IfExpression.As<ParsedNullComparison>();
				if (ifExp == null)
				{
					return false;
				}
				col = ifExp.Expression.As<ParsedColumnObject>();
				if (col == null)
				{
					return false;
				}
				ParsedConstant<string> resultConst = clause.ResultExpression.As<ParsedConstant<string>>();
				if (resultConst == null)
				{
					return false;
				}
				// The null category also stays in ToString form, including its quotes. On the
				// later false paths it is left set, so callers must read the out values only when
				// the method returns true.
				nullCategory = resultConst.ToString();
				if (expression.ElseClause == null)
				{
					return false;
				}
				ParsedSearchedCase elseSearchedCase = expression.ElseClause.As<ParsedSearchedCase>();
				ParsedColumnObject elseColumn = expression.ElseClause.As<ParsedColumnObject>();
				if (elseSearchedCase == null && elseColumn == null)
				{
					return false;
				}
				else if (elseColumn != null && elseColumn.Equals(col))
				{
					//Found "if ([Col] is null) then "NULL" else [Col]"
					columnName = new ColumnExpressionParsed(col);
					bins = new Dictionary<string, List<string>>();
					return true;
				}
				else if (elseSearchedCase == null)
				{
					return false;
				}
				else
				{
					//Continue processing
					expression = elseSearchedCase;
				}
			}

			//Process the "when-then" branches
			bins = new Dictionary<string, List<string>>();
			foreach (ParsedWhenClause clause in expression.WhenClauses)
			{
				ParsedInComparison whenExp = clause.IfExpression.As<ParsedInComparison>();
				ParsedConstant<string> bin = clause.ResultExpression.As<ParsedConstant<string>>();

				if (whenExp == null || bin == null)
				{
					bins = null;
					return false;
				}
				// The first WHEN branch fixes the column when there was no IF wrapper; every later
				// branch must compare that same column, otherwise the expression is not a
				// BinByValues shape.
				if (col == null)
				{
					col = whenExp.LeftHandSide.As<ParsedColumnObject>();
					if (col == null)
					{
						bins = null;
						return false;
					}
				}
				else if (!whenExp.LeftHandSide.Equals(col))
				{
					bins = null;
					return false;
				}
				// The bin label is the quoted constant text from ToString, not its raw Value, and
				// each list holds the printed IN-list items. Dictionary.Add throws
				// ArgumentException if two WHEN branches share a label.
				bins.Add(bin.ToString(), whenExp.RightHandSide.Select(i => i.ToString()).ToList());
			}
			//Finally, process the others case
			if (expression.ElseClause == null ||
				!expression.ElseClause.Equals(col))
			{
				bins = null;
				return false;
			}
			columnName = new ColumnExpressionParsed(col);
			return true;
		}

		/// <summary>
		/// Returns a fixed-up version of the expression that has correct capitalization of names
		/// as found in the DataTable.
		/// </summary>
		internal ColumnExpressionParsed FixCaseSensitivity(IDataTable table)
		{
			CaseSensitivityFixer fixer = new CaseSensitivityFixer(table);
			this.SyntaxTree.Accept(fixer);
			return new ColumnExpressionParsed(fixer.Result.PrettyPrint, (ParsedSelectItem)fixer.Result, this.UsedPreprocessorVariables, this.Comments);
		}

		internal ColumnExpressionParsed FixCaseSensitivity(Set<string> presentNames)
		{
			ColumnExpressionParsed fixedExpression = this;
			// Each rename builds on fixedExpression, so every column that gets a match is fixed
			// in the result.
			foreach (QualifiedName column in this.ColumnNamesQualified)
			{
				// A name that is present exactly is left untouched; only missing names are matched
				// by equivalence.
				if (!presentNames.Contains(column.Name))
				{
					// Find the single case insensitive match that is present, if any
					string singleMatch = null;
					bool multipleMatches = false;
					foreach (string name in presentNames)
					{
						try
						{
							if (NameString.AreEquivalentNameStrings(name, column.Name))
							{
								if (singleMatch == null)
								{
									singleMatch = name;
								}
								else
								{
									multipleMatches = true;
								}
							}
						}
						catch (ArgumentException)
						{
							// Do not include names which could not be read/understood
						}
					}
					// Fix this column if there is a match and it is not ambiguous
					if (singleMatch != null && !multipleMatches)
					{
						fixedExpression = fixedExpression.RenameColumn(column.Name, singleMatch);
					}
				}
			}
			return fixedExpression;
		}

		internal DataType GetExpressionReturnType(QualifiedTypeCheckContext typeCheckContext, string mainTableName, out ColumnOrigin origin)
		{
			TableScope tableScope = TableScope.FromTypeCheckContext(typeCheckContext, false);
			// Type checking here always uses a single-table scope and all settings off, whatever
			// the callers' own settings.
			ColumnExpressionTypeChecked typechecked = this.CreateTypecheckedExpression(typeCheckContext, tableScope, mainTableName, false, new TypeCheck.Settings(false, false, false, false));
			origin = typechecked.TypecheckedSyntaxTree.ColumnOrigin;
			return typechecked.ReturnType.DataType;
		}

		/// <summary>
		/// Assuming that this expression represents one of the literals, returns the corresponding object.
		/// If the expression is not a literal, throws an exception.
		/// </summary>
		internal object GetLiteralValue()
		{
			// Despite its name this variable holds a DateTime constant. The order of the checks
			// does not matter for plain constants, because a node can match only one
			// ParsedConstant<T>.
			var doubleParsed = this.SyntaxTree.As<ParsedConstant<DateTime>>();
			if (doubleParsed != null)
			{
				return doubleParsed.Value;
			}

			var intParsed = this.SyntaxTree.As<ParsedConstant<int>>();
			if (intParsed != null)
			{
				return intParsed.Value;
			}

			var doubleParsed2 = this.SyntaxTree.As<ParsedConstant<double>>();
			if (doubleParsed2 != null)
			{
				return doubleParsed2.Value;
			}

			var decimalParsed = this.SyntaxTree.As<ParsedConstant<decimal>>();
			if (decimalParsed != null)
			{
				return decimalParsed.Value;
			}

			var stringParsed = this.SyntaxTree.As<ParsedConstant<string>>();
			if (stringParsed != null)
			{
				return stringParsed.Value;
			}

			var boolParsed = this.SyntaxTree.As<ParsedConstant<bool>>();
			if (boolParsed != null)
			{
				return boolParsed.Value;
			}

			var longParsed = this.SyntaxTree.As<ParsedConstant<long>>();
			if (longParsed != null)
			{
				return longParsed.Value;
			}

			var timeSpanParsed = this.SyntaxTree.As<ParsedConstant<TimeSpan>>();
			if (timeSpanParsed != null)
			{
				return timeSpanParsed.Value;
			}

			var floatParsed = this.SyntaxTree.As<ParsedConstant<float>>();
			if (floatParsed != null)
			{
				return floatParsed.Value;
			}

			var funcallParsed = this.SyntaxTree.As<ParsedFunctionCall>();
			if (funcallParsed != null)
			{
				// Function-call literals must be a single string argument with no OVER clause,
				// matching the shapes IsDateLiteral and IsTimeSpanLiteral accept.
				if (funcallParsed.OverExpressions.Count > 0 || funcallParsed.Arguments.Count != 1)
				{
					throw new InvalidOperationException();
				}

				var arg = funcallParsed.Arguments[0] as ParsedConstant<string>;
				if (arg == null)
				{
					throw new InvalidOperationException();
				}

				// The name checks here are case-sensitive, while the Time and Date checks below
				// are case-insensitive. A call such as "date(...)" therefore never reaches them
				// and ends in the InvalidOperationException further down.
				if (funcallParsed.FunctionName == "Date" || funcallParsed.FunctionName == "DateTime" || funcallParsed.FunctionName == "Time")
				{
					// The string is parsed with the invariant culture, so a literal means the same
					// thing whatever the user's locale; a malformed string makes DateTime.Parse
					// throw a FormatException, not InvalidOperationException.
					DateTime date = DateTime.Parse(arg.Value, Localization.InvariantCulture);
					if (funcallParsed.FunctionName.Equals("Time", StringComparison.OrdinalIgnoreCase))
					{
						DateTime minTime = DateTime.MinValue;
						// A Time literal keeps only the time of day and moves it onto
						// DateTime.MinValue's date. Example: Time("14:30:05") becomes 0001-01-01
						// 14:30:05.
						date = new DateTime(minTime.Year, minTime.Month, minTime.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
					}
					else if (funcallParsed.FunctionName.Equals("Date", StringComparison.OrdinalIgnoreCase))
					{
						// A Date literal drops the time part, so "2020-01-02 10:00" becomes
						// midnight of that day.
						date = date.Date;
					}

					return date;
				}

				if (funcallParsed.FunctionName == "TimeSpan")
				{
					Elteno.Dxp.Data.Formatters.TimeSpanFormatter formatter = (Elteno.Dxp.Data.Formatters.TimeSpanFormatter)DataType.TimeSpan.CreateLocalizedFormatter();
					// This allows every known format string, so a TimeSpan literal written in any
					// format the formatter understands can be read back; if none parses, the call
					// falls through to the throw below.
					formatter.TryParseAllPossibleFormatStrings = true;
					TimeSpan ts;

					if (formatter.TryParse(arg.Value, out ts))
					{
						return ts;
					}
				}

				throw new InvalidOperationException();
			}


			throw new InvalidOperationException("Invalid literal");
		}


		internal bool TryGetLiteralValue<T>(out T value)
		{
			var parsed = this.SyntaxTree.As<ParsedConstant<T>>();
			if (parsed != null)
			{
				value = parsed.Value;
				return true;
			}

			value = default(T);
			return false;
		}

		internal bool IsEqualTo(ColumnExpressionParsed other, bool compareAlias, bool ignoreIdentifierCase)
		{
			// The comparison is asymmetric in form: other's tree is given to the visitor and this
			// tree is walked.
			ParsedSqlAstComparer comparationVisitor = new ParsedSqlAstComparer(other.SyntaxTree, compareAlias, ignoreIdentifierCase);
			return this.SyntaxTree.Accept(comparationVisitor);
		}

		/// <summary>
		/// Checks whether this expression is referencing multiple tables - i.e. both the master table, and either
		/// another table in the model or an aggregated expression behind the master table.
		/// </summary>
		/// <param name="masterTableName">The name of the master table.</param>
		internal bool IsReferencingMultipleTables(string masterTableName)
		{
			var finder = new AllTablesFinder(visitScalarSubQueries: false, inspectColumnReferences: true);
			this.SyntaxTree.Accept(finder);

			var tableSet = finder.Tables;
			// More than one table is always multi-table. A single table other than the master also
			// counts when some function call has no column arguments, such as an aggregate of
			// another table.
			if (tableSet.Count > 1)
				return true;

			// Example: a set of tables holding only "Other" with masterTableName "Main" is
			// multi-table only if such a call exists.
			if (this.ContainsFunctionCallWithNoColumnReferenceArguments && tableSet.Count == 1 && !tableSet.Contains(masterTableName))
				return true;

			return false;
		}

		internal bool IsStraightLineExpression()
		{
			var visitor = new IsStraightLineExpressionVisitor();
			this.SyntaxTree.Accept(visitor);
			return visitor.IsStraightLineExpression;
		}

		internal ColumnExpressionParsed Log10Transform(string columnName)
		{
			InsertLog10TransformationVisitor visitor = new InsertLog10TransformationVisitor(columnName, false);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed(visitor.Result.PrettyPrint, (ParsedSelectItem)visitor.Result, this.UsedPreprocessorVariables);
		}

		internal ColumnExpressionParsed Log10TransformWithExplicitCast(string columnName)
		{
			InsertLog10TransformationVisitor visitor = new InsertLog10TransformationVisitor(columnName, true);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed(visitor.Result.PrettyPrint, (ParsedSelectItem)visitor.Result, this.UsedPreprocessorVariables);
		}

		/// <summary>
		/// Returns an expression that represents raising this expression to a power.
		/// </summary>
		/// <param name="exponent">The power to raise to.</param>
		/// <returns>A new expression raising this expression to the given power.</returns>
		internal ColumnExpressionParsed Power(ColumnExpressionParsed exponent)
		{
			ColumnExpressionParsed expNoAlias = this.WithoutAlias();
			exponent = exponent.WithoutAlias();

			// Both operands lose their aliases, and this expression's alias moves onto the Power
			// call. Example: "[A] as x" with 2 gives Power([A], 2) as x.
			ParsedFunctionCall call = ParsedSelectItem.FunctionCall("Power", new Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { expNoAlias.SyntaxTree, exponent.SyntaxTree }), this.SyntaxTree.Alias);
			return new ColumnExpressionParsed(call.PrettyPrint, call, this.UsedPreprocessorVariables);
		}

		internal string PrettyPrint(NameMapper mapper, PrettyPrintContext prettyPrintContext = null)
		{
			StringBuilder sb = new StringBuilder();
			PrettyPrint(mapper, prettyPrintContext, sb);
			return sb.ToString();
		}

		internal void PrettyPrint(NameMapper mapper, PrettyPrintContext context, StringBuilder sb)
		{
			MapNamesVisitor mapNamesVisitor = new MapNamesVisitor(mapper);
			PrettyPrint(mapNamesVisitor, context, sb);
		}

		internal void PrettyPrint(ParsedCreator mapNamesVisitor, PrettyPrintContext context, StringBuilder sb)
		{
			this.SyntaxTree.Accept(mapNamesVisitor);
			// The rebuilt expression keeps this instance's comments and preprocessor variables, so
			// the mapped text is printed with the same comment layout.
			ColumnExpressionParsed expr = new ColumnExpressionParsed(mapNamesVisitor.Result.ToString, (ParsedSelectItem)mapNamesVisitor.Result, this.UsedPreprocessorVariables, this.Comments);
			expr.PrettyPrint(context ?? PrettyPrintContext.Default, sb);
		}

		internal string PrettyPrint(QualifiedNameMapper mapper, bool onlyModifyInnerSelectStatementIfFound)
		{
			if (onlyModifyInnerSelectStatementIfFound)
			{
				ContainsFromClauseFinder find = new ContainsFromClauseFinder();
				this.SyntaxTree.Accept(find);
				// The inner-select restriction is kept only when the tree actually has a FROM
				// clause; otherwise the whole expression is mapped.
				onlyModifyInnerSelectStatementIfFound &= find.ContainsFromClause;
			}
			QualifiedMapNamesVisitor mapNamesVisitor = new QualifiedMapNamesVisitor(mapper, onlyModifyInnerSelectStatementIfFound);
			this.SyntaxTree.Accept(mapNamesVisitor);
			return mapNamesVisitor.Result.ToString();
		}

		internal string PrettyPrint(PrettyPrintContext context = null)
		{
			StringBuilder sb = new StringBuilder();
			PrettyPrint(context ?? PrettyPrintContext.Default, sb);
			return sb.ToString();
		}

		internal void PrettyPrint(PrettyPrintContext context, StringBuilder sb)
		{
			// The comments are stored on the shared context before PreComments runs, so leading
			// and trailing comments come from this expression.
			context.Comments = this.Comments;
			context.PreComments(sb);
			this.SyntaxTree.PrettyPrint(context, sb);
			context.FinalizeComments(sb);
		}

		/// <summary>
		/// Rewrites each occurrence of a column name to prepend the table name
		/// plus a dot.
		/// </summary>
		/// <param name="tableName">The table from which to take the table name.</param>
		/// <returns>This expression with column names rewritten to prepend the table name.</returns>
		internal ColumnExpressionParsed QualifyNames(string tableName)
		{
			QualifyNamesVisitor visitor = new QualifyNamesVisitor(tableName);
			this.SyntaxTree.Accept(visitor);

			return new ColumnExpressionParsed(visitor.Result.PrettyPrint, (ParsedSelectItem)visitor.Result, this.UsedPreprocessorVariables, this.Comments);
		}


		/// <summary>
		/// Rewrites the original expression into a valid key function. If the result is null, 
		/// then it is not possible to transform this expression into a key function.
		/// </summary>
		internal bool TryRewriteKeyExpression(DataTable dataTable, out ColumnExpressionParsed rewritten)
		{
			KeyExpressionRewriter visitor = new KeyExpressionRewriter(dataTable);
			var result = this.SyntaxTree.Accept(visitor);
			if (result == null)
			{
				rewritten = null;
				return false;
			}
			else
			{
				rewritten = new ColumnExpressionParsed(result);
				return true;
			}
		}

		/// <summary>
		/// Checks if this expression is a simple reference to a column in the given data table and also
		/// this column has a defined display value expression.
		/// </summary>
		internal bool TryGetLabelExpression(DataTable dataTable, out ColumnExpressionParsed labelExpr, out DisplayValueSortMode sortMode)
		{
			labelExpr = null;
			sortMode = DisplayValueSortMode.DataValues;

			ParsedColumnObject columnObj = this.SyntaxTree.As<ParsedColumnObject>();

			if (columnObj == null)
				return false;

			// A qualified reference to another table never counts as a label expression; an
			// unqualified name is looked up in dataTable.
			if (columnObj.QualifiedColumnName.HasTableName && columnObj.QualifiedColumnName.TableName != dataTable.Name)
				return false;

			DataColumn column;
			if (!dataTable.Columns.TryGetValue(columnObj.QualifiedColumnName.Name, out column))
				return false;

			if (string.IsNullOrEmpty(column.DisplayValueSettings.Expression))
				return false;

			labelExpr = Create(column.DisplayValueSettings.Expression, dataTable);
			sortMode = column.DisplayValueSettings.SortMode;
			// The label expression is parsed in the table's document context; an invalid parse is
			// returned in labelExpr, but the method then reports false.
			return labelExpr.IsValid;
		}

		/// <summary>
		/// Returns an unqualified expression, i.e. all column references are simple within-table references.
		/// </summary>
		/// <returns>An expression with the same column references as this expression, but with all column names unqualified.</returns>
		internal ColumnExpressionParsed Unqualify()
		{
			Unqualifier unqualifier = new Unqualifier(this.TableNames);
			this.SyntaxTree.Accept(unqualifier);
			return new ColumnExpressionParsed(unqualifier.Result.PrettyPrint, (ParsedSelectItem)unqualifier.Result, this.UsedPreprocessorVariables, this.Comments);
		}

		/// <summary>
		/// Returns an expression where every occurrence of a column name which had the given table name has
		/// been replaced with a new mapped name, with the table name of the new expression being the given
		/// table name.
		/// </summary>
		/// <param name="qualifiedNameMapper">The name mapper, mapping old names to new names.</param>
		/// <param name="possiblyNewTableName">The new name for the table the column resides in.</param>
		/// <returns>This expression with column names rewritten.</returns>
		internal ColumnExpressionParsed ReMapPossiblyUnqualifiedNames(QualifiedNameMapper qualifiedNameMapper, string possiblyNewTableName)
		{
			QualifiedMapNamesVisitor mapNamesVisitor = new QualifiedMapNamesVisitor(qualifiedNameMapper, false, possiblyNewTableName);
			this.SyntaxTree.Accept(mapNamesVisitor);

			// Returning this when nothing changed keeps the original preprocessor variables. A
			// rewritten result records None instead.
			if (!mapNamesVisitor.AstModified)
			{
				return this;
			}

			return new ColumnExpressionParsed(mapNamesVisitor.Result.PrettyPrint, (ParsedSelectItem)mapNamesVisitor.Result, UsedPreprocessorVariables.None, Comments);
		}

		/// <summary>
		/// Returns a new parsed expression where each occurrence of "oldName" is replaced with "newName".
		/// </summary>
		/// <param name="oldName">The name to rename</param>
		/// <param name="newName">The new name to give.</param>
		/// <returns>A new expression with the rename occurred.</returns>
		internal ColumnExpressionParsed RenameColumn(string oldName, string newName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("oldName", oldName);
			Robustness.ValidateArgumentNotNullOrEmptyString("newName", newName);

			RenameColumnVisitor visitor = new RenameColumnVisitor(oldName, newName);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Returns a new parsed expression where matching instances of "oldName" are replaced with "newName".
		/// </summary>
		/// <param name="oldName">The name to rename</param>
		/// <param name="newName">The new name to give.</param>
		/// <returns>A new expression with the rename occurred.</returns>
		internal ColumnExpressionParsed RenameColumn(QualifiedName oldName, QualifiedName newName)
		{
			Robustness.ValidateArgumentNotNull("oldName", oldName);
			Robustness.ValidateArgumentNotNull("newName", newName);

			RenameColumnVisitor visitor = new RenameColumnVisitor(oldName, newName);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Returns a new parsed expression where any occurrences of one of the columns
		/// as the key in the given dictionary is replaced with the value in the dictionary.
		/// </summary>
		/// <param name="oldToNewName">The mapping converting old names to new names.</param>
		/// <returns>This expression with the renames applied.</returns>
		internal ColumnExpressionParsed RenameColumns(IEnumerable<KeyValuePair<string, string>> oldToNewName)
		{
			RenameColumnVisitor visitor = new RenameColumnVisitor(oldToNewName);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Returns a new parsed expression where "oldName" is replaced with "newName".
		/// </summary>
		/// <param name="oldName">The name to rename.</param>
		/// <param name="newName">The new name to give.</param>
		/// <returns>A new expression with the rename occurred.</returns>
		internal ColumnExpressionParsed RenameTable(string oldName, string newName)
		{
			RenameTableVisitor visitor = new RenameTableVisitor(oldName, newName);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Replaces a binning function with "newFunctionName" if the function is a binning function;
		/// </summary>
		/// <param name="newFunctionName">The new binning function name, which must be one of the approved
		/// binning functions.</param>
		/// <returns>The expression with the binning function replaced.</returns>
		internal ColumnExpressionParsed ReplaceBinningFunction(string newFunctionName)
		{
			var funCall = this.SyntaxTree.As<ParsedFunctionCall>();
			if (funCall != null && funCall.FunctionName != null)
			{
				// BinByTimeSpan is accepted here although IsBinningFunctionName does not list it.
				if (IsBinningFunctionName(funCall.FunctionName) || funCall.FunctionName.Equals("BinByTimeSpan", StringComparison.OrdinalIgnoreCase))
				{
					// Only the name changes. The arguments, OVER clause, alias, layout and cache
					// are carried over, so the new function receives the old arguments unchanged.
					return new ColumnExpressionParsed(new ParsedFunctionCall(funCall.Namespace, newFunctionName, funCall.LeftParenLayout, funCall.DistinctLayout, funCall.Arguments, funCall.RightParenLayout, funCall.OverExpressions, funCall.OverLayout, funCall.Alias, funCall.LayoutInformation, funCall.Cache, funCall.DisableOverOptimizations));
				}
			}
			throw ExceptionHelper.Argument("Not a valid binning expression");
		}

		/// <summary>
		/// Replaces instances of the given column with the given expression.
		/// </summary>
		/// <param name="columnName">The column name to replace.</param>
		/// <param name="expression">The expression to replace it with.</param>
		/// <returns>A new expression with the replacement applied.</returns>
		internal ColumnExpressionParsed ReplaceColumn(string columnName, ColumnExpressionParsed expression)
		{
			ReplaceColumnWithAstNode visitor = new ReplaceColumnWithAstNode(columnName, expression.SyntaxTree);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Replaces instances of the given column with the given value.
		/// This is restricted to only working for data values of data types where we want to generate an SQL literal,
		/// currently string, boolean, and numeric types.
		/// Notably, columns of type DateTime are not supported yet.
		/// </summary>
		/// <param name="columnName">The column name to replace.</param>
		/// <param name="value">The value to replace it with.</param>
		/// <returns>A new expression with the replacement applied.</returns>
		internal ColumnExpressionParsed ReplaceColumnWithConstant(string columnName, DataValue value)
		{
			if (value.DataType == DataType.Binary)
			{
				throw new ArgumentException("Binary values not supported.");
			}
			// A null value skips the type dispatch and is substituted as an untyped null.
			if (value.IsNullValue)
			{
				return this.ReplaceColumnWithConstant<object>(columnName, DataValue.CreateNullValue());
			}
			ReplaceColumnWithDataValue v = new ReplaceColumnWithDataValue(this, columnName, value);
			// The DataType visitor calls Visit<T> with the CLR type for the value's data type,
			// which selects the generic overload with the matching DataValue<T>.
			value.DataType.Accept(v);
			return v.ReplacedExpression;
		}

		/// <summary>
		/// Replaces instances of the given column with the given value.
		/// This is restricted to only working for data values of data types where we want to generate an SQL literal,
		/// currently string, boolean, and numeric types.
		/// Notably, columns of type DateTime are not supported yet.
		/// </summary>
		/// <param name="columnName">The column name to replace.</param>
		/// <param name="value">The value to replace it with.</param>
		/// <returns>A new expression with the replacement applied.</returns>
		internal ColumnExpressionParsed ReplaceColumnWithConstant<T>(string columnName, DataValue<T> value)
		{
			ReplaceColumnWithConstantVisitor<T> visitor = new ReplaceColumnWithConstantVisitor<T>(columnName, value);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Replaces a hierarchy with a column.
		/// If the hierarchy has a prune parameter, it is dropped.
		/// </summary>
		/// <param name="hierarchyName">The hierarchy name to replace.</param>
		/// <param name="columnName">The column name to replace it with.</param>
		/// <returns>A new expression with the replacement applied.</returns>
		internal ColumnExpressionParsed ReplaceHierarchyWithColumn(string hierarchyName, QualifiedName columnName)
		{
			ReplaceHierarchyWithColumn visitor = new ReplaceHierarchyWithColumn(hierarchyName, columnName);
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// Replace the given marker with the given columns for all aggregations, except for axis continuous aggregations.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The algorithm works as follows: 
		/// 1) If the expression is an axis continuous expression, abort. Leave the expression as it is.
		/// 2) If the expression is a "Column Names" aggregation, abort. Leave the expression as it is.
		/// 3) If the expression is non-magic and contains an aggregation, wrap the expression into an ApplyRule function, using the default marker as marker.
		/// 4) For all other expressions, replace the marker with the given column list.
		/// </para>
		/// </remarks>
		/// <param name="marker">The marker to replace.</param>
		/// <param name="replacementColumns">The list of columns to insert.</param>
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal ColumnExpressionParsed ReplaceMarkerWithAllColumnsInsideAggregations(string marker, IEnumerable<QualifiedName> replacementColumns, GlobalMethodRegistry methodRegistry)
		{
			var replacer = new RuleAggregationReplacer(marker, replacementColumns, methodRegistry);
			this.SyntaxTree.Accept(replacer);
			return new ColumnExpressionParsed((ParsedSelectItem)replacer.Result);
		}

		/// <summary>
		/// Replace the given marker with the given columns for all aggregations, except for axis continuous aggregations.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The algorithm works as follows: 
		/// 1) If the expression is an axis continuous expression, abort. Leave the expression as it is.
		/// 2) If the expression is a "Column Names" aggregation, abort. Leave the expression as it is.
		/// 3) If the expression contains an aggregation, wrap the expression into an ApplyRuleAndSaveAs function, using the default marker as marker,
		///    and using the default alias as alias. Return the multiaggregation in the multiAggregations out parameter.
		/// 4) For all other expressions, replace the marker with the given column list.
		/// </para>
		/// </remarks>
		/// <param name="marker">The marker to replace.</param>
		/// <param name="replacementColumns">The list of columns to insert.</param>
		/// <param name="multiAggregations">Any multiaggregation roots.</param>
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal ColumnExpressionParsed ReplaceMarkerWithAllColumnsInsideAggregations(string marker, IEnumerable<QualifiedName> replacementColumns, GlobalMethodRegistry methodRegistry, out Dictionary<string, ColumnExpressionParsed> multiAggregations)
		{
			var replacer = new RuleAggregationReplacer(marker, replacementColumns, methodRegistry, true);
			this.SyntaxTree.Accept(replacer);
			multiAggregations = replacer.MultiAggregations;
			return new ColumnExpressionParsed((ParsedSelectItem)replacer.Result);
		}

		/// <summary>
		/// After simple column references are qualified, qualified column references are types as "derived table"
		/// because we cannot resolve them until typechecking time (when we are given all source tables).
		/// This function replaces any references to tables of the given name with other table references expressions.
		/// </summary>
		/// <param name="tableName">The name of the table to replace, probably the main table.</param>
		/// <param name="tableReferenceExpression">Some other source table expression, e.g. "data_table derived left join joinTable".</param>
		internal ColumnExpressionParsed ReplaceTableReferences(string tableName, string tableReferenceExpression)
		{
			// The table reference text is parsed inside a dummy SELECT so that its FROM clause can
			// be reused; the selected item "foo" is never used.
			QueryExpressionParsed derived = QueryExpressionParsed.Create("select foo from " + tableReferenceExpression);

			ReplaceTableReferenceVisitor visitor = new ReplaceTableReferenceVisitor(tableName, derived.SyntaxTree.FromClause.SourceTables);
			// This calls this.Accept rather than SyntaxTree.Accept, unlike the other rewriters
			// here.
			this.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		internal ColumnExpressionParsed RewriteForPrettyPrint()
		{
			PrettyPrintRewriteVisitor visitor = new PrettyPrintRewriteVisitor();
			this.SyntaxTree.Accept(visitor);
			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		/// <summary>
		/// This function attempts to remove the "Key Of" function calls inside an expression.
		/// </summary>
		internal bool TryRemoveKeyOf(out ColumnExpressionParsed newExpression)
		{
			ReplaceKeyOfFunctionCallVisitor visitor = new ReplaceKeyOfFunctionCallVisitor();
			this.SyntaxTree.Accept(visitor);
			newExpression = new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
			return visitor.AstModified;
		}

		/// <summary>
		/// Checks if this expression is a call to the ColumnProperty function with a simple column as the column argument
		/// and a constant string as the property argument.
		/// </summary>
		internal bool TryGetSimpleColumnPropertyName(out QualifiedName columnName, out string propertyName)
		{
			ParsedFunctionCall funCallParsed = this.SyntaxTree.As<ParsedFunctionCall>();

			// Wrapping in cast functions
			if (funCallParsed != null && IsCastFunctionName(funCallParsed.FunctionName))
			{
				if (funCallParsed.Arguments.Count == 1)
				{
					funCallParsed = funCallParsed.Arguments[0] as ParsedFunctionCall;
				}
				else
				{
					columnName = null;
					propertyName = string.Empty;
					return false;
				}
			}

			if (funCallParsed == null ||
				funCallParsed.FunctionName == null ||
				funCallParsed.Arguments.Count != 2 ||
				!IsColumnPropertyFunctionName(funCallParsed.FunctionName))
			{
				columnName = null;
				propertyName = string.Empty;
				return false;
			}

			ParsedColumnObject colArgument = funCallParsed.Arguments[0] as ParsedColumnObject;
			ParsedConstant<string> propertyArgument = funCallParsed.Arguments[1] as ParsedConstant<string>;

			if (colArgument == null || propertyArgument == null)
			{
				propertyName = string.Empty;
				columnName = null;
				return false;
			}

			propertyName = propertyArgument.Value;
			columnName = colArgument.QualifiedColumnName;

			return true;
		}

		internal bool TryGetSimpleDocumentPropertyName(out string propertyName)
		{
			propertyName = null;
			ParsedFunctionCall funCallParsed = this.SyntaxTree.As<ParsedFunctionCall>();

			if (funCallParsed == null ||
				funCallParsed.FunctionName == null ||
				funCallParsed.Arguments.Count != 1 ||
				!IsDocumentPropertyFunctionName(funCallParsed.FunctionName))
			{
				return false;
			}

			ParsedConstant<string> propertyArgument = funCallParsed.Arguments[0] as ParsedConstant<string>;
			if (propertyArgument == null)
			{
				return false;
			}
			propertyName = propertyArgument.Value;
			return true;
		}

		/// <summary>
		/// Checks if this expression is a function call with simple column reference as argument.
		/// </summary>
		internal bool TryGetSimpleFunctionCall(out string functionName, out QualifiedName columnName)
		{
			functionName = null;
			columnName = null;

			ParsedFunctionCall funCallParsed = this.SyntaxTree.As<ParsedFunctionCall>();
			if (funCallParsed == null ||
				funCallParsed.Arguments.Count != 1 ||
				!(funCallParsed.Arguments[0] is ParsedColumnObject) ||
				funCallParsed.OverExpressions.Count > 0)
			{
				return false;
			}

			functionName = funCallParsed.FunctionName;
			columnName = ((ParsedColumnObject)funCallParsed.Arguments[0]).QualifiedColumnName;

			return true;
		}

		internal void ValidateNoPlotExpressionParts()
		{
			this.SyntaxTree.Accept(new NoPlotExpressionPartsValidator());
		}

		/// <summary>
		/// Returns a new expression which is the same as this expression, but with an alias of the given value at top-level.
		/// </summary>
		/// <param name="alias">The new alias to apply to the expression.</param>
		/// <returns>The same expression, but with a new alias.</returns>
		internal ColumnExpressionParsed WithAlias(string alias)
		{
			var topLevel = new TopLevelAliasReplacer(new ParsedAlias(alias));
			var replacedAst = this.SyntaxTree.Accept(topLevel);
			// The alias replacement keeps the preprocessor variables but drops the comments.
			return new ColumnExpressionParsed(replacedAst.PrettyPrint, replacedAst, this.UsedPreprocessorVariables);
		}

		/// <summary>
		/// Returns a new expression which is the same as this expression, but with no alias.
		/// </summary>
		/// <returns>The expression without an alias.</returns>
		internal ColumnExpressionParsed WithoutAlias(bool keepComments = false)
		{
			var topLevel = new TopLevelAliasReplacer(null);
			var replacedAst = this.SyntaxTree.Accept(topLevel);
			// Comments are dropped unless asked for, because they may be attached to the alias
			// that is removed.
			return new ColumnExpressionParsed(replacedAst.PrettyPrint, replacedAst, this.UsedPreprocessorVariables, keepComments ? this.Comments : null);
		}
		#endregion

		#region protected methods
		protected override ParsedExpression<ParsedSelectItem, TypecheckedColumnExpression, ColumnExpressionTypeChecked> Create(
			Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedSelectItem ast,
			Func<string> originalExpressionGenerator,
			UsedPreprocessorVariables usedPreprocessorVariables)
		{
			return new ColumnExpressionParsed(originalExpressionGenerator, ast, usedPreprocessorVariables);
		}

		protected override ColumnExpressionTypeChecked Create(
			Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked.TypecheckedColumnExpression typeCheckedAst,
			Func<string> originalExpressionGenerator,
			UsedPreprocessorVariables usedPreprocessorVariables)
		{
			return new ColumnExpressionTypeChecked(typeCheckedAst, originalExpressionGenerator, usedPreprocessorVariables);
		}

		#endregion

		#region private methods

		/// <summary>
		/// Returns whether the given function call name is a ColumnProperty function name.
		/// </summary>
		/// <param name="functionName">The function name to check.</param>
		/// <returns>A boolean; whether the given function call name is a ColumnProperty function.</returns>
		private static bool IsColumnPropertyFunctionName(string functionName)
		{
			return functionName.Equals("ColumnProperty", StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsDocumentPropertyFunctionName(string functionName)
		{
			return functionName.Equals("DocumentProperty", StringComparison.OrdinalIgnoreCase);
		}

		private string ComputeSnippetDisplayName()
		{
			string displayName;
			if (Snippets.ExpressionSnippetRegistry.TryGetDisplayName(this.SyntaxTree, out displayName))
				return displayName;
			return null;
		}

		private bool GetSimpleColumnIntFunctionCallParameters(string functionName, out string columnName, out int intValue)
		{
			columnName = null;
			intValue = 0;

			ParsedFunctionCall funCallParse = this.SyntaxTree.As<ParsedFunctionCall>();
			// FunctionName is dereferenced without a null check, unlike the property getters
			// above.
			if (funCallParse != null && funCallParse.FunctionName.Equals(functionName, StringComparison.OrdinalIgnoreCase) && funCallParse.Arguments.Count == 2)
			{
				ParsedColumnObject ci = funCallParse.Arguments[0] as ParsedColumnObject;
				ParsedConstant<int> li = funCallParse.Arguments[1] as ParsedConstant<int>;
				if (ci != null && li != null)
				{
					columnName = ci.QualifiedColumnName.Name;
					intValue = li.Value;
					return true;
				}
			}
			return false;
		}

		private bool GetSimpleHierarchyIntFunctionCallParameters(string functionName, out string hierarchyName, out int intValue)
		{
			hierarchyName = null;
			intValue = 0;

			ParsedFunctionCall funCallParse = this.SyntaxTree.As<ParsedFunctionCall>();
			if (funCallParse != null && funCallParse.FunctionName.Equals(functionName, StringComparison.OrdinalIgnoreCase) && funCallParse.Arguments.Count == 2)
			{
				ParsedHierarchyObject hierarchyObj = funCallParse.Arguments[0] as ParsedHierarchyObject;
				ParsedConstant<int> li = funCallParse.Arguments[1] as ParsedConstant<int>;
				if (hierarchyObj != null && li != null)
				{
					hierarchyName = hierarchyObj.Name.Name;
					intValue = li.Value;
					return true;
				}
			}
			return false;
		}

		//Return an function name if hierarchy is function call with hierarchy name as first parameter and intvalue as another

		private string IsSimpleHierarchyIntFunctionCall()
		{
			// Any function name is returned; callers compare it themselves, as IsPrunedHierarchy
			// does.
			var funCallParse = this.SyntaxTree.As<ParsedFunctionCall>();
			if (funCallParse != null && funCallParse.Arguments.Count == 2)
			{
				var hierarchyObj = funCallParse.Arguments[0] as ParsedHierarchyObject;
				var li = funCallParse.Arguments[1] as ParsedConstant<int>;
				if (hierarchyObj != null && li != null)
				{
					return funCallParse.FunctionName;
				}

			}
			return null;
		}

		private bool TryGetBinByDateTimeParameters(out ColumnExpressionParsed columnExpression, out TimeHierarchyLevelsExpression levels, out int pruneLevel)
		{
			ParsedFunctionCall funCall = this.SyntaxTree.As<ParsedFunctionCall>();
			// The argument count is checked before the name, so FunctionName is read only for
			// calls with three arguments.
			if (funCall == null || funCall.Arguments.Count != 3)
			{
				columnExpression = null;
				levels = null;
				pruneLevel = -1;
				return false;
			}

			if (!funCall.FunctionName.Equals("BinByDateTime", StringComparison.OrdinalIgnoreCase))
			{
				columnExpression = null;
				levels = null;
				pruneLevel = -1;
				return false;
			}

			// columnExpression is assigned before the argument types are validated; every later
			// false path resets it to null.
			columnExpression = new ColumnExpressionParsed(funCall.Arguments[0]);

			var arg1 = funCall.Arguments[1] as ParsedConstant<string>;
			var arg2 = funCall.Arguments[2] as ParsedConstant<int>;
			if (arg1 == null || arg2 == null)
			{
				columnExpression = null;
				levels = null;
				pruneLevel = -1;
				return false;
			}

			levels = TimeHierarchyLevelsExpression.Create(arg1.Value);
			pruneLevel = arg2.Value;
			// levels and pruneLevel stay set when the level string is invalid, so callers must
			// trust them only on true.
			return levels.IsValid;
		}

		private bool TryGetBinByTimeSpanParameters(out ColumnExpressionParsed columnExpression, out List<TimeSpanHierarchyLevel> levels, out int pruneLevel)
		{
			ParsedFunctionCall funCall = this.SyntaxTree.As<ParsedFunctionCall>();
			if (funCall == null || funCall.Arguments.Count != 3)
			{
				columnExpression = null;
				levels = null;
				pruneLevel = -1;
				return false;
			}

			if (!funCall.FunctionName.Equals("BinByTimeSpan", StringComparison.OrdinalIgnoreCase))
			{
				columnExpression = null;
				levels = null;
				pruneLevel = -1;
				return false;
			}

			columnExpression = new ColumnExpressionParsed(funCall.Arguments[0]);

			var levelsArg = funCall.Arguments[1] as ParsedConstant<string>;
			var pruneArg = funCall.Arguments[2] as ParsedConstant<int>;
			if (levelsArg == null || pruneArg == null)
			{
				columnExpression = null;
				levels = null;
				pruneLevel = -1;
				return false;
			}
			pruneLevel = pruneArg.Value;

			// pruneLevel and columnExpression stay set when level parsing fails; levels then comes
			// from TryParseLevels.
			if (!Elteno.Dxp.Data.Methods.BinningMethods.BinByTimeSpanMethod.TryParseLevels(levelsArg.Value, out levels))
				return false;

			return true;
		}

		private bool TryGetFiscalBinByDateTimeParameters(out ColumnExpressionParsed columnExpression, out TimeHierarchyLevelsExpression levels, out int pruneLevel, out bool explicitMonthsOffset, out int monthsOffset)
		{
			columnExpression = null;
			levels = null;
			pruneLevel = -1;
			explicitMonthsOffset = false;
			monthsOffset = 0;

			ParsedFunctionCall funCall = this.SyntaxTree.As<ParsedFunctionCall>();
			// The fiscal variant takes three or four arguments; the fourth is the months offset,
			// which must be an int constant.
			if (funCall == null || funCall.Arguments.Count < 3 || funCall.Arguments.Count > 4 || !funCall.FunctionName.Equals("FiscalBinByDateTime", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			var hasMonthsOffsetArgument = funCall.Arguments.Count == 4;

			columnExpression = new ColumnExpressionParsed(funCall.Arguments[0]);
			var levelsArg = funCall.Arguments[1] as ParsedConstant<string>;
			var pruneArg = funCall.Arguments[2] as ParsedConstant<int>;
			var monthOffsetArg = hasMonthsOffsetArgument ? funCall.Arguments[3] as ParsedConstant<int> : null;

			if (levelsArg == null || pruneArg == null || (hasMonthsOffsetArgument && monthOffsetArg == null))
			{
				return false;
			}

			levels = TimeHierarchyLevelsExpression.Create(levelsArg.Value);

			// explicitMonthsOffset tells an offset written as 0 apart from an omitted offset,
			// which also leaves monthsOffset at 0.
			if (monthOffsetArg != null)
			{
				monthsOffset = monthOffsetArg.Value;
				explicitMonthsOffset = true;
			}

			pruneLevel = pruneArg.Value;
			return levels.IsValid;
		}
		#endregion

		private class RowIdQueryFinder : ParsedSqlAstVisitor
		{
			private bool containsRowId;

			public bool ContainsRowId
			{
				get { return this.containsRowId; }
			}

			public override void Visit(ParsedFunctionCall fc)
			{
				// Children are visited first, so nested row-id calls are also found.
				base.Visit(fc);
				if (fc.FunctionName.Equals("BaseRowId", StringComparison.OrdinalIgnoreCase)
					|| fc.FunctionName.Equals("RowId", StringComparison.OrdinalIgnoreCase)
					|| fc.FunctionName.Equals("_InternalRowIndex", StringComparison.OrdinalIgnoreCase))
				{
					this.containsRowId = true;
				}
			}
		}

		private sealed class ReplaceColumnWithDataValue : DataTypeVisitorAdapter
		{
			private readonly string columnName;
			private readonly DataValue dataValue;
			private ColumnExpressionParsed expression;

			public ReplaceColumnWithDataValue(ColumnExpressionParsed expression, string columnName, DataValue dataValue)
			{
				this.expression = expression;
				this.columnName = columnName;
				this.dataValue = dataValue;
			}

			public ColumnExpressionParsed ReplacedExpression
			{
				get { return this.expression; }
			}

			protected override void Visit<T>(DataType dataType)
			{
				// The cast relies on the visited data type matching the runtime type of dataValue;
				// otherwise it throws InvalidCastException.
				this.expression = this.expression.ReplaceColumnWithConstant(this.columnName, (DataValue<T>)this.dataValue);
			}
		}
	}



}
