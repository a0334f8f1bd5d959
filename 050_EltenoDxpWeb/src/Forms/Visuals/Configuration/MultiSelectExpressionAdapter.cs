/*
 * Presents several expression adapters as one, so a single editor can show and change the
 * expressions of many selected visuals at once. Boolean capabilities combine with All, or with Any
 * for IsParameterized and ProhibitEditing, while context such as the data table, node, registries
 * and services comes from the first adapter. Reads that differ are merged into one text block in
 * which every expression but the last is commented out, with each part headed by the title the
 * callback gives for its adapter. Writes run in one transaction on the first adapter's node and
 * reach only adapters with enough axis expressions. Members that use First or index 0 need a
 * non-empty adapter array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
	internal sealed class MultiSelectExpressionAdapter : IMultiSelectExpressionAdapter
	{
		/// <summary>
		/// Gives the heading written above each adapter's part when differing expressions are
		/// merged.
		/// </summary>
		private readonly Func<IExpressionAdapter, string> getVisualTitle;
		/// <summary>
		/// Kept in the order passed to Create, which decides which adapter counts as first and sets
		/// the merge order when no adapter has valid expressions.
		/// </summary>
		private readonly IExpressionAdapter[] adapters;

		private MultiSelectExpressionAdapter(Func<IExpressionAdapter, string> getVisualTitle, IExpressionAdapter[] adapters)
		{
			this.getVisualTitle = getVisualTitle.ValidateNotNull();
			this.adapters = adapters.ValidateNotNull();
		}

		public DocumentNode[] Nodes => this.adapters.Select(x => x.Node).ToArray();

		public static string IndeterminateDisplayName => Resources.VisualizationPropertiesPanel_Axis_Expression_DisplayName_Indeterminate;

		/// <summary>
		/// Only the first adapter's type picks the header, and where-clause adapters get their own
		/// wording.
		/// </summary>
		public string IndeterminateExpressionHeader => this.adapters[0] is WhereClauseExpressionAdapter ? Resources.VisualizationPropertiesPanel_Where_Clause_Expression_Indeterminate_Expression_Header : Resources.VisualizationPropertiesPanel_Axis_Expression_Indeterminate_Expression_Header;

		/// <summary>
		/// Prefix put before every line that must not stay live in merged text, so only the final
		/// expression in a merge is parsed.
		/// </summary>
		public static string LineComment => "// ";

		public bool AllowCategorical => this.adapters.All(a => a.AllowCategorical);

		public bool AllowContinuous => this.adapters.All(a => a.AllowContinuous);

		public bool AllowMultiple => this.adapters.All(a => a.AllowMultiple);

		public bool AllowsPreProcessorSyntax => this.adapters.All(a => a.AllowsPreProcessorSyntax);

		public IDataPropertyRegistry DataPropertyRegistry => this.adapters.First().DataPropertyRegistry;

		public DataTable DataTable => this.adapters.First().DataTable;

		public string EmptyText => this.adapters.First().EmptyText;

		public string ErrorMessage
		{
			get
			{
				// Distinct messages are joined one per line, and when none pass the filter the
				// result is null rather than an empty string.
				var unique = this.Unique(a => a.ErrorMessage);
				return unique.Length == 0 ? null : string.Join(Environment.NewLine, unique);
			}
		}

		public string Expression
		{
			get
			{
				// A single adapter is returned as it is, without the merge step.
				if (this.adapters.Length == 1)
				{
					return this.adapters.First().Expression;
				}
				// Valid adapters are ordered by ascending axis-expression count, so the adapter
				// with the most expressions comes last and stays uncommented. If none are valid,
				// the original order is used.
				var adapterArray = this.AdaptersSortedByExpressionCount().ToArray();
				if (adapterArray.Length == 0)
				{
					adapterArray = this.adapters;
				}
				return this.MergeIndeterminateExpressions(adapterArray, a => a.Expression);
			}
			// A required index of -1 lets every adapter qualify, because an axis-expression count
			// is never below zero.
			set => this.Transaction(-1, a => a.Expression = value);
		}

		private string MergeIndeterminateExpressions(IExpressionAdapter[] adapters, Func<IExpressionAdapter, string> getExpression)
		{
			string CommentEachLine(string text) => text.Lines().Select(l => LineComment + l).ToArray().UnLines();
			var expressions = adapters.Select(getExpression).ToArray();
			// Identical texts collapse to one entry, so no header is added when every adapter
			// agrees.
			if (new HashSet<string>(expressions).Count == 1)
			{
				return expressions[0];
			}
			// Example with expressions A, B and C: a commented header, then for each adapter a
			// blank line, its commented title and its expression. A and B are commented out, so
			// the result parses as C alone.
			var lines = new List<string> { CommentEachLine(this.IndeterminateExpressionHeader) };
			for(var i = 0; i < adapters.Length; i++)
			{
				var adapter = adapters[i];
				lines.Add(string.Empty);
				lines.Add(CommentEachLine(this.getVisualTitle(adapter)));
				var expressionText = expressions[i];
				lines.Add(i == adapters.Length - 1 ? expressionText : CommentEachLine(expressionText));
			}
			return lines.ToArray().UnLines();
		}

		public bool HasColor => this.adapters.All(a => a.HasColor);

		public PlotExpressionParsed InternalExpressions
		{
			get
			{
				// Uses the parsed expressions of the valid adapter that has the most axis
				// expressions. When none are valid, the result is an empty parse whose kind
				// follows AllowCategorical.
				var prioritized = this.AdaptersSortedByExpressionCount().ToList();
				if(prioritized.Count>0)
				return prioritized.Last().InternalExpressions;
				return this.AllowCategorical ? PlotExpressionParsed.EmptyCategorical : PlotExpressionParsed.EmptyContinuous;
			}
		}

		public string GetExpressionPart(int index)
		{
			var adapterArray = this.AdaptersSortedByExpressionCount().ToArray();
			// For index 2 with adapters holding 1 and 3 axis expressions, the first adapter gives
			// its EmptyText and the second pretty-prints its third expression. The two parts are
			// then merged as in Expression.
			return this.MergeIndeterminateExpressions(adapterArray, a =>
			{
				var axisExpressions = a.InternalExpressions.AxisExpressions;
				return index >= axisExpressions.Count ? a.EmptyText : axisExpressions[index].PrettyPrint();
			});
		}

		private IEnumerable<IExpressionAdapter> AdaptersSortedByExpressionCount() => this.adapters.Where(a => a.InternalExpressions.IsValid).OrderBy(a => a.InternalExpressions.AxisExpressions.Count);

		public bool IsAggregationEnabled => this.adapters.All(a => a.IsAggregationEnabled);

		/// <summary>
		/// Values dropped by the filter in Unique do not count, so the selection is indeterminate
		/// only when at least two distinct kept expressions remain.
		/// </summary>
		public bool IsIndeterminate => this.Unique(a => a.Expression).Length > 1;

		public bool IsInner => this.adapters.All(a => a.IsInner);

		public bool IsParameterized => this.adapters.Any(a => a.IsParameterized);

		public LicensedMethodRegistry LicensedMethodRegistry => this.adapters.First().LicensedMethodRegistry;

		public Trigger ModificationTrigger => Trigger.CreateCompositeTrigger(this.adapters.Select(a => a.ModificationTrigger).ToArray());

		public DocumentNode Node => this.adapters.First().Node;

		public bool ProhibitEditing => this.adapters.Any(a => a.ProhibitEditing);

		public IEnumerable<DataTable> SecondaryDataTables => this.adapters.SelectMany(a => a.SecondaryDataTables);

		public bool ShowAddButton => this.adapters.All(a => a.ShowAddButton);

		public bool SupportsAlias => this.adapters.All(a => a.SupportsAlias);

		public bool SupportsBinary => this.adapters.All(a => a.SupportsBinary);

		public bool SupportsMultipleTables => this.adapters.All(a => a.SupportsMultipleTables);

		public bool SupportsPostAggregation => this.adapters.All(a => a.SupportsPostAggregation);

		public bool SupportsRemove => this.adapters.All(a => a.SupportsRemove);

		public QualifiedTypeCheckContext TypeCheckContext => this.adapters.First().TypeCheckContext;

		public ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> TypeChecked => this.adapters.First().TypeChecked;

		public Visualization Visualization => this.adapters.First().Visualization;

		public static MultiSelectExpressionAdapter Create(Func<IExpressionAdapter, string> getVisualTitle, params IExpressionAdapter[] adapters) => new MultiSelectExpressionAdapter(getVisualTitle, adapters);

		public string GetAxisName() => this.adapters.First().GetAxisName();

		public Color GetColor(int index) => this.adapters.First().GetColor(index);

		public string GetDisplayName(int expressionIndex, bool excludeAlias, bool useShortName = false)
		{
			// An adapter without an expression at this index counts as an empty string. A mix of
			// adapters that have one and adapters that lack one therefore gives the indeterminate
			// name.
			var unique = this.Unique(adapter =>
				expressionIndex < adapter.InternalExpressions.AxisExpressions.Count
					? adapter.GetDisplayName(expressionIndex, excludeAlias, useShortName)
					: string.Empty);
			if (unique.Length > 1)
				return IndeterminateDisplayName;
			return unique.First();
		}

		public IEnumerable<AxisExpressionParsed> GetExtraExpressionsForTable(DataTable table) => this.adapters.SelectMany(a => a.GetExtraExpressionsForTable(table));

		public T GetService<T>() where T : class => this.adapters.First().GetService<T>();

		/// <summary>
		/// Adapters whose count is not above index are skipped, so removing index 2 touches only
		/// adapters with three or more expressions.
		/// </summary>
		public void RemoveExpression(int index) => this.Transaction(index, a => a.RemoveExpression(index));

		public void SetAggregationMethod(int index, string aggregationMethodName) => this.Transaction(index, a => a.SetAggregationMethod(index, aggregationMethodName));

		/// <summary>
		/// With lastIndex - 1 as the required index, only adapters holding at least lastIndex axis
		/// expressions are updated.
		/// </summary>
		public void SetExpressionsWithHeuristics(PlotExpressionParsed expressions, int firstIndex, int lastIndex)
			=> this.Transaction(lastIndex - 1, a => a.SetExpressionsWithHeuristics(expressions, firstIndex, lastIndex));

		public void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions) => this.Transaction(-1, a => a.SetExpressionsWithoutHeuristics(expressions));

		public void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index) => this.Transaction(index, a => a.SetExpressionWithHeuristics(expression, index));

		public void SetExpressionWithoutHeuristics(AxisExpressionParsed expression, int index) => this.Transaction(index, a => a.SetExpressionWithoutHeuristics(expression, index));

		public bool SupportsDataType(DataType dataType) => this.adapters.All(a => a.SupportsDataType(dataType));

		public void Validate(PlotExpressionParsed expression) => this.adapters.ForEach(a => a.Validate(expression));

		/// <summary>
		/// All changes share one transaction on the first adapter's node. Each adapter is tested
		/// against requiredIndex inside that transaction before the action runs on it.
		/// </summary>
		private void Transaction(int requiredIndex, Action<IExpressionAdapter> action) => this.adapters.First().Node.Transactions.ExecuteTransaction(() =>
		{
			this.adapters.Where(a => a.InternalExpressions.AxisExpressions.Count > requiredIndex).ForEach(action);
		});

		/// <summary>
		/// Collects distinct values after the ConfigurablePropertyWebView.NotNull filter. Because a
		/// HashSet is used, the result's order need not follow adapter order.
		/// </summary>
		private string[] Unique(Func<IExpressionAdapter, string> func) => new HashSet<string>(this.adapters.Select(func).Where((Func<string, bool>)ConfigurablePropertyWebView.NotNull)).ToArray();
	}
}
