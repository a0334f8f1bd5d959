/*
 * Builds one rule's typechecked form from a condition expression and optional additional value
 * expressions. The main constructor collects grouping columns for trellis and category evaluation
 * and folds in the context filter. It then either expands the placeholder across all columns
 * inside aggregations (multi-calculation mode) or substitutes each column in turn. Results are
 * stored per column, with null wherever a step fails, and multi-calculation mode also adds alias
 * columns to the typecheck context.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data.Rules {
	/// <summary>
	/// Represents a definition of a single rule.
	/// Rule definitions are typechecked and if they
	/// </summary>
	[Immutable]
	internal class RuleDefinition {

		/// <summary>
		/// Convenience overload: passing null for evaluatePerTrellis lets the context's
		/// EvaluatePerTrellis decide, with hideMatchedItems false and no warnings collected.
		/// </summary>
		public RuleDefinition(QualifiedTypeCheckContext typeCheckContext, GlobalMethodRegistry methodRegistry, RuleDefinitionContext context, Guid ruleId, bool isInner, string conditionExpression, IList<string> additionalValueExpressions, string tableName)
			: this(typeCheckContext, methodRegistry, context, ruleId, isInner, conditionExpression, additionalValueExpressions, tableName, null, false, null) {
		}

		public Guid RuleId {
			get { return this.ruleId; }
		}

		public IEnumerable<String> ColumnStrings {
			get { return this.context.ColumnStrings; }
		}

		public bool IsInner {
			get { return this.isInner; }
		}

		public RuleDefinitionContext Context {
			get { return this.context; }
		}

		public IList<ICategoryKey> ColumnDisplayNames {
			get { return this.context.ColumnDisplayNames; }
		}

		public List<ColumnExpressionParsed> Conditions {
			get { return this.conditions; }
		}

		public List<ColumnOrigin> ConditionOrigins {
			get { return conditionOrigins; }
		}

		public Dictionary<string, ColumnExpressionParsed> MultiAggregations {
			get { return this.multiAggregations; }
		}

		public Dictionary<string, IList<ColumnExpressionParsed>> ColumnToAdditionalValueExpressions {
			get { return this.columnToAdditionalValueExpressions; }
		}

		public bool UsesMultiCalculations {
			get { return this.useMultiCalculations; }
		}

		public bool IsFilterRule {
			get { return context.IsFiltering; }
		}

		public bool HideMatchedItems {
			get { return this.hideMatchedItems; }
		}

		internal bool NeedsColumnNameSmearing { get { return this.context.NeedsColumnNamesSmearing; } }

		/// <summary>
		/// Expects an alias that is a key of MultiAggregations; the dictionary indexers throw
		/// KeyNotFoundException for any other alias.
		/// </summary>
		public DataType GetMultiAggregationType(string alias, out ColumnOrigin origin) {
			origin = this.multiAggregationOrigins[alias];
			return this.multiAggregationTypes[alias];
		}
		/// <summary>
		/// ExpressionExceptions raised while rewriting or typechecking are caught and recorded as
		/// null entries rather than thrown, so callers must expect nulls in Conditions and in the
		/// additional value lists.
		/// </summary>
		public RuleDefinition(QualifiedTypeCheckContext typeCheckContext, GlobalMethodRegistry methodRegistry, RuleDefinitionContext context, Guid ruleId, bool isInner, string conditionExpression, IList<string> additionalValueExpressions, string tableName, bool? evaluatePerTrellis, bool hideMatchedItems, Dictionary<string, System.Collections.Generic.IList<string>> warnings) {
			this.context = context;
			this.ruleId = ruleId;
			this.conditions = new List<ColumnExpressionParsed>();
			this.conditionOrigins = new List<ColumnOrigin>();
			this.columnToAdditionalValueExpressions = new Dictionary<string, IList<ColumnExpressionParsed>>();
			this.isInner = isInner;
			this.hideMatchedItems = hideMatchedItems;
			this.multiAggregations = new Dictionary<string, ColumnExpressionParsed>();
			// Columns to group each result over: trellis first, then category, both applied
			// through AddGroupByOver below.
			var scoreboardColumns = new List<TypecheckedColumnObject>();
			var scoreboardSourceExpressions = new List<string>();
			// A non-null evaluatePerTrellis overrides the context setting; the trellis column is
			// used only if the typecheck context knows it, otherwise trellis grouping is skipped
			// without error.
			if (evaluatePerTrellis ?? context.EvaluatePerTrellis) {
				QualifiedName trellisName = new QualifiedName("Feature_TRELLIS_FEATURE_MAP", tableName);
				if (typeCheckContext.ContainsColumn(trellisName)) {
					ColumnExpressionParsed trellisScoreboardExpression = ColumnExpressionParsed.Column(trellisName);
					ColumnExpressionTypeChecked trellisScoreboardExpressionTC = trellisScoreboardExpression.CreateTypecheckedExpression(typeCheckContext, tableName);
					scoreboardColumns.Add((TypecheckedColumnObject)trellisScoreboardExpressionTC.TypecheckedSyntaxTree);
					scoreboardSourceExpressions.Add(trellisScoreboardExpression.ToString());
				}
			}
			if (context.EvaluatePerCategory) {
				QualifiedName categoryName = new QualifiedName(context.CategoryColumn, tableName);
				if (typeCheckContext.ContainsColumn(categoryName)) {
					ColumnExpressionParsed columnScoreboardExpression = ColumnExpressionParsed.Column(categoryName);
					ColumnExpressionTypeChecked columnScoreboardExpressionTC = columnScoreboardExpression.CreateTypecheckedExpression(typeCheckContext, tableName);
					scoreboardColumns.Add((TypecheckedColumnObject)columnScoreboardExpressionTC.TypecheckedSyntaxTree);
					scoreboardSourceExpressions.Add(columnScoreboardExpression.ToString());
				}
			}
			ColumnExpressionTypeChecked filterExpressionTC = null;
			string expressionToTypeCheck = conditionExpression;
			// With a filter, a condition of exactly true (any letter case) becomes if(filter,
			// true, null), so the filter alone decides; any other condition keeps its text and the
			// filter is typechecked separately, to be attached to each column's condition later.
			if (!string.IsNullOrWhiteSpace(context.Filter)) {
				if (string.Equals(conditionExpression, "true", StringComparison.InvariantCultureIgnoreCase)) {
					// No need to filter the condition expression
					expressionToTypeCheck = "if(" + context.Filter + ", true, null)";
				} else {
					filterExpressionTC = ColumnExpressionParsed.Create(context.Filter).
						QualifyNames(tableName).
						CreateTypecheckedExpression(typeCheckContext, tableName);
				}
			}
			// expressionValid is set true when the condition fails to parse, and a true value
			// gives each column below null condition and origin entries.
			bool expressionValid = false;
			var condition = ColumnExpressionParsed.Create(expressionToTypeCheck);
			if (!condition.IsValid) {
				expressionValid = true;
			}

			List<QualifiedName> columnsList = new List<QualifiedName>();
			foreach (string columnString in this.context.ColumnStrings) {
				columnsList.Add(new QualifiedName(columnString, tableName));
			}

			var placeHolderColumn = context.PlaceHolderColumn;

			// Multi-calculation mode holds when the rule is not evaluated per column and has more
			// than one column; e.g. columns A, B, C with EvaluatePerColumn false give true, a
			// single column gives false.
			useMultiCalculations = !(context.EvaluatePerColumn) && this.context.ColumnStrings.Count() > 1;
				
			if (useMultiCalculations && !expressionValid) {
				try {
					// Rewrites placeholder references inside aggregations to cover every column
					// and returns the extracted aggregations as alias-to-expression pairs in
					// multiAggregations.
					condition = condition.ReplaceMarkerWithAllColumnsInsideAggregations(placeHolderColumn.Name, columnsList, methodRegistry, out multiAggregations);
					this.multiAggregationTypes = new Dictionary<string, DataType>(multiAggregations.Count);
					this.multiAggregationOrigins = new Dictionary<string, ColumnOrigin>(multiAggregations.Count);

					Dictionary<string, ColumnExpressionParsed> fixTypeMultiAggregations = new Dictionary<string, ColumnExpressionParsed>(multiAggregations.Count);
					foreach (KeyValuePair<string, ColumnExpressionParsed> kvp in multiAggregations) {
						ColumnExpressionTypeChecked multiCondition = kvp.Value.CreateTypecheckedExpression(typeCheckContext, tableName);
						// Each alias is registered as an extra column of the table with the
						// aggregation's type and origin, before any per-column condition below is
						// typechecked.
						typeCheckContext.AddAdditionalColumn(tableName, kvp.Key, multiCondition.ReturnType.DataType.DefaultProperties, multiCondition.TypecheckedSyntaxTree.ColumnOrigin);
						ColumnExpressionParsed conditionToUse = kvp.Value;
						// With grouping columns, the stored type, origin and expression come from
						// the grouped version, while the alias registered above keeps the
						// ungrouped type.
						if (scoreboardColumns.Count > 0) {
							multiCondition = multiCondition.AddGroupByOver(scoreboardColumns);
							conditionToUse = multiCondition.Parsed;
						}
						multiAggregationTypes.Add(kvp.Key, multiCondition.ReturnType.DataType);
						multiAggregationOrigins.Add(kvp.Key, multiCondition.TypecheckedSyntaxTree.ColumnOrigin);
						fixTypeMultiAggregations.Add(kvp.Key, conditionToUse);
					}
					// Swaps in the possibly grouped expressions; an ExpressionException anywhere
					// in this block sets expressionValid, which nulls every column's condition.
					multiAggregations = fixTypeMultiAggregations;
				} catch (ExpressionException) {
					expressionValid = true;
				}
			}
			// Each column adds exactly one entry to conditions and conditionOrigins on every path,
			// keeping both lists index-aligned with ColumnStrings.
			foreach (string columnToConsider in context.ColumnStrings) {
				if (expressionValid) {
					conditions.Add(null);
					conditionOrigins.Add(null);
				} else {
					try {
						ColumnExpressionParsed myCondition = condition.
							ReplaceHierarchyWithColumn(placeHolderColumn.Name, new QualifiedName(columnToConsider, tableName)).
							QualifyNames(tableName);
						ColumnExpressionTypeChecked rTC = myCondition.CreateTypecheckedExpression(typeCheckContext, tableName);
						// Grouping is applied before the filter, and the condition is re-derived
						// from the typechecked tree only when either was added.
						if (scoreboardColumns.Count > 0 || filterExpressionTC != null) {
							if (scoreboardColumns.Count > 0) {
								rTC = rTC.AddGroupByOver(scoreboardColumns);
							}
							if (filterExpressionTC != null) {
								rTC = rTC.AddFilterToColumns(filterExpressionTC);
							}
							myCondition = rTC.Parsed;
						}

						// Conditions that do not return a boolean are dropped as null. For filter
						// rules a warning is also recorded when a warnings dictionary is given,
						// once per title.
						if (rTC.ReturnType.DataType != DataType.Boolean) {
							conditions.Add(null);
							conditionOrigins.Add(null);
							if (IsFilterRule && warnings != null) {
								warnings[Data.Properties.Resources.FilterRuleConfigErrorPlotIssueTitle] = new List<string>() { Data.Properties.Resources.FilterRuleConfigErrorPlotIssue };
							}
						} else {
							conditions.Add(myCondition);
							conditionOrigins.Add((ColumnOrigin)rTC.TypecheckedSyntaxTree.ColumnOrigin);
						}
					} catch (ExpressionException) {
						conditions.Add(null);
						conditionOrigins.Add(null);
					}
				}
				// Additional values are rebuilt for every column, with one slot per input
				// expression and null where parsing or typechecking failed.
				List<ColumnExpressionParsed> myAdditionalValues = new List<ColumnExpressionParsed>();
				additionalValueExpressions = additionalValueExpressions ?? new List<string>();
				foreach (string additionalValueToConsider in additionalValueExpressions) {
					ColumnExpressionParsed av = ColumnExpressionParsed.Create(additionalValueToConsider);
					// Outside multi-calculation mode only parsing happens here; column
					// substitution and typechecking follow per column below.
					if (!useMultiCalculations) {
						myAdditionalValues.Add(av.IsValid ? av : null);
						continue;
					}
					if (!av.IsValid) {
						myAdditionalValues.Add(null);
						continue;
					}
					// The placeholder is expanded across all columns inside aggregations, which
					// does not depend on the current column.
					try {
						av = av.
							QualifyNames(tableName).
							ReplaceMarkerWithAllColumnsInsideAggregations(placeHolderColumn.Name, columnsList, methodRegistry);
						ColumnExpressionTypeChecked rTC = av.CreateTypecheckedExpression(typeCheckContext, tableName);
						myAdditionalValues.Add(rTC.Parsed);
					} catch (ExpressionException) {
						myAdditionalValues.Add(null);
					}
				}
				// All columns therefore share one list stored under the empty-string key,
				// overwritten on each pass, and the per-column step is skipped.
				if (useMultiCalculations) {
					columnToAdditionalValueExpressions[string.Empty] = myAdditionalValues;
					continue;
				}

				// Replaces the placeholder with the current column and typechecks; the stored
				// value is a new ColumnExpressionParsed built from the typechecked tree.
				List<ColumnExpressionParsed> adjustedAdditionalValues = new List<ColumnExpressionParsed>(additionalValueExpressions.Count);
				foreach (ColumnExpressionParsed additionalValue in myAdditionalValues) {
					if (additionalValue == null) {
						adjustedAdditionalValues.Add(null);
						continue;
					}
					try {
						var rTC2 = additionalValue.
							ReplaceHierarchyWithColumn(placeHolderColumn.Name, new QualifiedName(columnToConsider, tableName)).
							QualifyNames(tableName).
							CreateTypecheckedExpression(typeCheckContext, tableName);
						adjustedAdditionalValues.Add(new ColumnExpressionParsed(rTC2.TypecheckedSyntaxTree.Parsed));
					} catch (ExpressionException) {
						adjustedAdditionalValues.Add(null);
					}
				}
				columnToAdditionalValueExpressions[columnToConsider] = adjustedAdditionalValues;
			}
		}

		readonly Guid ruleId;
		readonly RuleDefinitionContext context;
		/// <summary>
		/// Index-aligned with ColumnStrings; null marks a condition that failed or did not return a
		/// boolean.
		/// </summary>
		readonly List<ColumnExpressionParsed> conditions;
		readonly List<ColumnOrigin> conditionOrigins;
		readonly Dictionary<string, IList<ColumnExpressionParsed>> columnToAdditionalValueExpressions;
		readonly bool isInner;
		readonly bool useMultiCalculations;
		readonly Dictionary<string, ColumnExpressionParsed> multiAggregations;
		/// <summary>
		/// Null unless the multi-calculation step ran; filled alongside multiAggregationOrigins
		/// with the same aliases.
		/// </summary>
		readonly Dictionary<string, DataType> multiAggregationTypes;
		readonly Dictionary<string, ColumnOrigin> multiAggregationOrigins;
		readonly bool hideMatchedItems;
	}
}
