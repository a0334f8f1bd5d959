using System;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	/// <summary>
	/// Base class for ready-made snippets that the user
	/// can select from the expression editor.
	/// </summary>
	internal abstract class ExpressionSnippet
	{
		/// <summary>
		/// Built on first use, so the pattern is parsed only once per snippet and only when a
		/// snippet is created or matched.
		/// </summary>
		private readonly Lazy<ExpressionPatternMatcher> matcher;

		/// <summary>
		/// Display name of the snippet.
		/// </summary>
		public abstract string DisplayName { get; }

		/// <summary>
		/// Gets the default rolling aggregation method to use with this snippet, if applicable.
		/// </summary>
		public virtual string AggregationMethodName
		{
			get { return "Sum"; }
		}

		/// <summary>
		/// Additional search words that will match this snippet.
		/// </summary>
		public virtual string AdditionalSearchWords
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// The pattern used to create this expression snippet.
		/// </summary>
		public abstract string Pattern { get; }

		/// <summary>
		/// Gets an Id for this snippet. Used for persistence.
		/// </summary>
		public virtual string TypeId
		{
			// The full type name is what gets persisted, so renaming or moving a snippet class
			// changes its id and stops GetSnippet from finding stored references.
			get { return GetType().FullName; }
		}

		/// <summary>
		/// The ExpressionPatternMatcher used to detect whether a snippet is applied or not.
		/// </summary>
		private ExpressionPatternMatcher Matcher
		{
			get { return matcher.Value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionSnippet"/> class.
		/// </summary>
		protected ExpressionSnippet()
		{
			// The matcher cannot be built here because Pattern is abstract and derived state may
			// not be ready during base construction; the Lazy defers the virtual call.
			matcher = new Lazy<ExpressionPatternMatcher>(CreateMatcher);
		}

		/// <summary>
		/// Gets whether this snippet can be used with the current plot,
		/// axis and selected column.
		/// </summary>
		/// <param name="dataTable">The data table to use for the evaluation.</param>
		/// <param name="plotDataConfiguration">The plot configuration.</param>
		/// <param name="expression">The plot expression.</param>
		/// <param name="qualifiedName">The qualified name of the data table column.</param>
		/// <param name="isSupportedDataType">The delegate which says whether a respective data type can be expressed with this snippet.</param>
		/// <param name="aggregationMethodName">The rolling aggregation method to use.</param>
		public virtual bool CanBeUsedOn(DataTable dataTable,
			Visuals.PlotDataConfiguration plotDataConfiguration, AxisExpressionParsed expression,
			QualifiedName qualifiedName, Predicate<DataType> isSupportedDataType, string aggregationMethodName)
		{
			// No column means nothing to aggregate, so the snippet is not offered.
			if (qualifiedName == null)
				return false;

			DataColumn dataColumn;
			// A name qualified with another table's name is rejected, and an unqualified name must
			// still exist in this table.
			if ((qualifiedName.HasTableName && !qualifiedName.TableName.EqualsOrdinal(dataTable.Name)) ||
				!dataTable.Columns.TryGetValue(qualifiedName.Name, out dataColumn))
				return false;

			// The aggregation has to exist for the column's data type before typechecking is
			// attempted.
			var aggMethods = dataTable.Capabilites.MethodRegistry.FindAggregationMethods(dataColumn.Properties.DataType);

			// Check if the aggregation method is available.
			if (!aggMethods.Any(method => aggregationMethodName.Equals(method.Name, StringComparison.Ordinal)))
				return false;

			// Check that they aggregation method works for the data type in question.
			var typechecked = ColumnExpressionParsed.SingleColumnMethod(aggregationMethodName, qualifiedName)
				.QualifyNames(dataTable.Name)
				.CreateTypecheckedExpression(new QualifiedTypeCheckContext(dataTable, null), dataTable.Name);

			// The decision rests on the aggregated result type, not the column type; for example
			// Count over a string column yields a number.
			return isSupportedDataType(typechecked.ReturnType.DataType);
		}

		/// <summary>
		/// Creates an expression for this snippet from the current context.
		/// </summary>
		/// <param name="view">The Data View.</param>
		/// <param name="plotDataConfiguration">The PlotDataConfiguration.</param>
		/// <param name="qualifiedName">The ColumnName to use for the snippet (may be null)</param>
		/// <param name="axisName">The AxisName to use for the snippet (may be null).</param>
		/// <param name="aggregationMethodName">The aggregation method name to use.</param>
		/// <returns>An expression representing the snippet in the given context.</returns>
		public ColumnExpressionParsed CreateExpression(DataView2WithHierarchies view, Elteno.Dxp.Data.Visuals.PlotDataConfiguration plotDataConfiguration, QualifiedName qualifiedName, string axisName, string aggregationMethodName)
		{
			// Each call gets a fresh template from the cached matcher, so the assignments below do
			// not leak between created expressions.
			var match = Matcher.GetTemplate();

			// Only use the Column Name and Axis Name, if allowed. Some snippets can be added with empty Axis and Column metatdata.
			if (qualifiedName != null && match.HasColumnName("ColumnName"))
			{
				match.AssignColumnName("ColumnName", qualifiedName);
			}
			if (match.ContainsBoundVariable("AxisName"))
			{
				match.AssignAxisName("AxisName", axisName);
			}

			// Always assigned, since every snippet pattern here names its aggregation through
			// AggMethodName.
			match.AssignFunctionName("AggMethodName", aggregationMethodName);

			// Runs after the common slots so overrides can fill snippet-specific variables such as
			// window size or category column.
			AssignVariables(view, plotDataConfiguration, match, axisName);

			return match.CreateExpression();
		}

		/// <summary>
		/// Tries to detect whether this snippet was applied to the given expression.
		/// </summary>
		/// <param name="expression">The expression to match against.</param>
		/// <param name="match">The pattern matched against the expression.</param>
		public bool TryMatch(AxisExpressionParsed expression, out ExpressionPatternMatch match)
		{
			return TryMatchCore(expression.SyntaxTree, out match);
		}

		/// <summary>
		/// Tries to detect whether this snippet was applied to the given expression.
		/// </summary>
		/// <param name="expression">The expression to match against.</param>
		/// <param name="match">The pattern matched against the expression.</param>
		public bool TryMatch(ColumnExpressionParsed expression, out ExpressionPatternMatch match)
		{
			return TryMatchCore(expression.SyntaxTree, out match);
		}

		/// <summary>
		/// Tries to detect whether this snippet was applied to the given expression.
		/// </summary>
		/// <param name="expression">The expression to match against.</param>
		/// <param name="match">The pattern matched against the expression.</param>
		public bool TryMatch(Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedSelectItem expression, out ExpressionPatternMatch match)
		{
			return TryMatchCore(expression, out match);
		}

		/// <summary>
		/// Gets the display name of this snippet for the given expression.
		/// Used as a way to display a more contextual display name for the snippet, rather than the standard display name.
		/// </summary>
		/// <param name="match">The expression pattern match to check.</param>
		/// <param name="displayName">The returned display name, if any was returned.</param>
		/// <returns>Whether a display name was returned.</returns>
		public virtual bool TryGetDisplayNameOverride(ExpressionPatternMatch match, out string displayName)
		{
			displayName = null;
			return false;
		}

		/// <summary>
		/// Assigns the variables for this snippet. Can be overridden if the snippet pattern uses operators that are context sensitive.
		/// </summary>
		/// <param name="view">The current Data View.</param>
		/// <param name="plotDataConfiguration">The current PlotDataConfiguration.</param>
		/// <param name="template">The current template.</param>
		/// <param name="axisName">The current axisName.</param>
		protected virtual void AssignVariables(DataView2WithHierarchies view, Elteno.Dxp.Data.Visuals.PlotDataConfiguration plotDataConfiguration,
			ExpressionPatternMatch template, string axisName)
		{
		}

		/// <summary>
		/// Tries to detect whether this snippet was applied to the given expression.
		/// </summary>
		/// <param name="syntaxTree">The expression to match against.</param>
		/// <param name="match">The pattern matched against the expression.</param>
		protected virtual bool TryMatchCore(Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedSelectItem syntaxTree, out ExpressionPatternMatch match)
		{
			// Returns false without a match when the tree does not fit the pattern.
			return Matcher.TryMatch(syntaxTree, out match);
		}

		/// <summary>
		/// Local help method for creating a matcher.
		/// </summary>
		private ExpressionPatternMatcher CreateMatcher()
		{
			return ExpressionPatternMatcher.Create(Pattern);
		}
	}
}
