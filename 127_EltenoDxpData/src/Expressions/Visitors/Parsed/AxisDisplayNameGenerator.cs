/*
 * Builds the text shown as an axis title from a parsed axis expression by visiting its root node.
 * Most node kinds are pretty-printed through one shared invariant-culture context built in the
 * constructor. Plain column references give the bare column name. Well-known function calls (row
 * count, row id, binning, hierarchy pruning, date/time and time-span bins) get friendlier names,
 * with a shorter variant when useShortDisplayName is set. Post-aggregation nodes that refer to
 * another axis's final value are named after that axis through axisNameMapper. Selection objects
 * and low-level column expressions raise an exception instead of producing a name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Methods.BinningMethods;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Each Visit returns the name for one node kind. All fields are read-only settings, so naming
	/// one expression leaves no state behind for the next.
	/// </summary>
	internal sealed class AxisDisplayNameGenerator : IParsedSelectItemVisitor<String>
	{
		/// <summary>
		/// Optional; only PruneHierarchy naming uses it, to look up hierarchy level names, and a
		/// null table skips that lookup.
		/// </summary>
		private readonly IDataTable dataTable;
		private readonly Boolean useShortDisplayName;
		private readonly PrettyPrintContext displayNameContext;
		/// <summary>
		/// Maps an axis name to its display name for post-aggregation references; may be null,
		/// which turns that naming off.
		/// </summary>
		private readonly IDictionary<String, String> axisNameMapper;

		public AxisDisplayNameGenerator(IDataTable dataTable, IEnumerable<String> unqualifyTables, Boolean useShortDisplayName = false, IDictionary<String, String> axisNameMapper = null)
		{
			this.dataTable = dataTable;
			this.useShortDisplayName = useShortDisplayName;
			// Display text is always formatted with the invariant culture, whatever the current
			// culture is; unqualifyTables is handed to this shared context.
			displayNameContext = new PrettyPrintContext(CultureInfo.InvariantCulture, true, unqualifyTables, false);
			this.axisNameMapper = axisNameMapper;
		}

		public String Visit<T>(ParsedConstant<T> constant)
		{
			return constant.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedBinaryOperator binaryOperator)
		{
			return binaryOperator.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedUnaryOperator unaryOperator)
		{
			return unaryOperator.PrettyPrint(displayNameContext);
		}

		/// <summary>
		/// Special names are tried by argument count and function name. Whenever a shape doesn't
		/// match (wrong argument node types, unparsable levels, index out of range), control falls
		/// through to the FiscalBinByDateTime check and finally to the pretty-printed call text.
		/// </summary>
		public String Visit(ParsedFunctionCall functionCall)
		{
			// Windowed (OVER) and DISTINCT calls are never shortened; they keep their full
			// expression text.
			if (functionCall.OverExpressions.Count > 0)
				return functionCall.PrettyPrint(displayNameContext);

			if (functionCall.Distinct)
				return functionCall.PrettyPrint(displayNameContext);

			if (functionCall.Arguments.Count == 0)
			{
				if (functionCall.FunctionName.Equals("Count", StringComparison.OrdinalIgnoreCase))
				{
					if (!useShortDisplayName)
						return Resources.AxisExpressionRowCountDisplayName;

					// The short form removes every '(' and ')' from the resource text; in both
					// modes the result ignores the call's arguments.
					return Resources.AxisExpressionRowCountDisplayName.ReplaceOrdinal("(", String.Empty).ReplaceOrdinal(")", String.Empty);
				}

				if (functionCall.FunctionName.Equals("BaseRowId", StringComparison.OrdinalIgnoreCase) || functionCall.FunctionName.Equals("RowId", StringComparison.OrdinalIgnoreCase))
				{
					if (!useShortDisplayName)
						return Resources.AxisExpressionRowNumberDisplayName;

					return Resources.AxisExpressionRowNumberDisplayName.ReplaceOrdinal("(", String.Empty).ReplaceOrdinal(")", String.Empty);
				}
			}
			else if (functionCall.Arguments.Count == 1 || (functionCall.Arguments.Count == 2 && functionCall.FunctionName.StartsWith("Fiscal", StringComparison.OrdinalIgnoreCase) ))
			{
				var columnReference = functionCall.Arguments[0] as ParsedColumnObject;
				if (columnReference != null)
				{
					if (useShortDisplayName)
						return columnReference.QualifiedColumnName.Name;

					// Default(column) shows just the column name, even in long mode.
					if (functionCall.FunctionName.Equals("Default", StringComparison.OrdinalIgnoreCase))
						return columnReference.QualifiedColumnName.Name;

					String columnnName = columnReference.QualifiedColumnName.Name;
					if (functionCall.Distinct)
						columnnName = Localization.FormatInvariant("{0} {1}", "distinct", columnnName);

					String displayName;
					// Without a time-hierarchy display name the function name is kept, so a
					// function F gives "F(Sales)" for F([Sales]); with a display name D found, it
					// gives "D (Sales)" with a space.
					if(!TimeHierarchy.TryGetDisplayName(functionCall.FunctionName, out displayName))
						return Localization.FormatInvariant("{0}({1})", functionCall.FunctionName, columnnName);

					return Localization.FormatInvariant("{0} ({1})", displayName, columnnName);
				}
			}
			else if (functionCall.Arguments.Count == 2)
			{
				if (functionCall.FunctionName.Equals("BinByEvenIntervals", StringComparison.OrdinalIgnoreCase))
				{
					ParsedColumnObject column = functionCall.Arguments[0] as ParsedColumnObject;
					ParsedConstant<Int32> numberOfCategories = functionCall.Arguments[1] as ParsedConstant<Int32>;
					// Both arguments must have exactly these node types; any other shape falls
					// through to the pretty-printed text.
					if (column != null && numberOfCategories != null)
					{
						if (!useShortDisplayName)
							return Localization.Format(Resources.AxisExpressionBinnedColumnDisplayName, column.QualifiedColumnName.Name, numberOfCategories.Value);
						return column.QualifiedColumnName.Name;
					}
				}
				else if (functionCall.FunctionName.Equals("AutoBinNumeric", StringComparison.OrdinalIgnoreCase))
				{
					ParsedColumnObject column = functionCall.Arguments[0] as ParsedColumnObject;
					ParsedConstant<Int32> numberOfCategories = functionCall.Arguments[1] as ParsedConstant<Int32>;
					if (column != null && numberOfCategories != null)
					{
						// The category count is required for the match but does not appear in the
						// name.
						if (!useShortDisplayName)
							return Localization.Format(Resources.AxisExpressionNiceBinnedColumnDisplayName, column.QualifiedColumnName.Name);
						return column.QualifiedColumnName.Name;
					}
				}
				else if (functionCall.FunctionName.Equals("PruneHierarchy", StringComparison.OrdinalIgnoreCase))
				{
					ParsedHierarchyObject hierarchyObject = functionCall.Arguments[0] as ParsedHierarchyObject;
					ParsedConstant<Int32> levelConstant = functionCall.Arguments[1] as ParsedConstant<Int32>;
					if (hierarchyObject != null && levelConstant != null)
					{
						String columnName = hierarchyObject.Name.Name;
						if (useShortDisplayName)
							return columnName;

						// A negative level counts as level 0.
						Int32 level = Math.Max(0, levelConstant.Value);

						IDataColumn column = null;
						if (dataTable != null && dataTable.TryGetColumn(columnName, out column))
						{
							IDataHierarchyMetaData hierarchy = DataColumn.GetMetadataHierarchy(column);
							if (hierarchy != null)
							{
								// The level is clamped to the last level of the column's hierarchy
								// metadata, so level 7 on a three-level hierarchy uses the display
								// name of level index 2.
								String levelName = hierarchy.GetLevelDisplayName(Math.Min(hierarchy.LevelCount - 1, level));
								return Localization.Format("{0} ({1})", columnName, levelName);
							}
						}

						// Without a table, a matching column or hierarchy metadata, the level is
						// shown 1-based: level 0 is passed to the resource as 1.
						return Localization.Format(Resources.AxisExpressionHierarchyDisplayName, columnName, level + 1);
					}
				}
			}
			else if (functionCall.Arguments.Count == 3)
			{
				if (functionCall.FunctionName.Equals("BinByDateTime", StringComparison.OrdinalIgnoreCase))
				{
					ParsedColumnObject column = functionCall.Arguments[0] as ParsedColumnObject;
					ParsedConstant<String> levelsConstant = functionCall.Arguments[1] as ParsedConstant<String>;
					ParsedConstant<Int32> indexConstant = functionCall.Arguments[2] as ParsedConstant<Int32>;
					if (column != null && levelsConstant != null && indexConstant != null)
					{
						QualifiedName columnName = column.QualifiedColumnName;
						if (useShortDisplayName)
							return columnName.Name;

						// When the level specification string doesn't parse or the index is
						// outside its levels, naming falls through.
						TimeHierarchyLevelsExpression hierarchyLevels = TimeHierarchyLevelsExpression.Create(levelsConstant.Value);
						Int32 index = indexConstant.Value;
						if (hierarchyLevels.IsValid && index >= 0 && index < hierarchyLevels.Levels.Count)
						{
							// A single level puts the level name first with no space, "L(Date)";
							// several levels give "Date (L)".
							if(hierarchyLevels.Levels.Count == 1)
								return Localization.Format("{1}({0})", columnName.Name, TimeHierarchy.GetDisplayName(hierarchyLevels.Levels[index]));
							else
								return Localization.Format("{0} ({1})", columnName.Name, TimeHierarchy.GetDisplayName(hierarchyLevels.Levels[index]));
						}
					}
				}
				// This is a separate if rather than an else-if, but the names differ, so at most
				// one of the two blocks matches. This block has no short form, so both modes give
				// "column (level)".
				if (functionCall.FunctionName.Equals("BinByTimeSpan", StringComparison.OrdinalIgnoreCase))
				{
					ParsedColumnObject column = functionCall.Arguments[0] as ParsedColumnObject;
					ParsedConstant<String> levelsConstant = functionCall.Arguments[1] as ParsedConstant<String>;
					ParsedConstant<Int32> indexConstant = functionCall.Arguments[2] as ParsedConstant<Int32>;
					if (column != null && levelsConstant != null && indexConstant != null)
					{
						QualifiedName columnName = column.QualifiedColumnName;
						List<TimeSpanHierarchyLevel> hierarchyLevels;
						if (BinByTimeSpanMethod.TryParseLevels(levelsConstant.Value, out hierarchyLevels))
						{
							Int32 index = indexConstant.Value;
							if (index >= 0 && index < hierarchyLevels.Count)
							{
								return Localization.Format("{0} ({1})", columnName.Name, BinByTimeSpanMethod.GetDisplayName(hierarchyLevels[index]));
							}
						}
					}
				}
			}
			// Checked after the argument-count chain, so it handles both 3- and 4-argument calls;
			// only the first three arguments are read.
			if (3 <= functionCall.Arguments.Count && functionCall.Arguments.Count <= 4 && functionCall.FunctionName.Equals("FiscalBinByDateTime", StringComparison.OrdinalIgnoreCase))
			{
				ParsedColumnObject column = functionCall.Arguments[0] as ParsedColumnObject;
				// Short mode only needs the first argument to be a column; the other arguments are
				// not checked then.
				if (useShortDisplayName && column != null)
					return column.QualifiedColumnName.Name;
				ParsedConstant<String> levelsConstant = functionCall.Arguments[1] as ParsedConstant<String>;
				ParsedConstant<Int32> indexConstant = functionCall.Arguments[2] as ParsedConstant<Int32>;
				if (column != null && levelsConstant != null && indexConstant != null)
				{
					QualifiedName columnName = column.QualifiedColumnName;
					TimeHierarchyLevelsExpression hierarchyLevels = TimeHierarchyLevelsExpression.Create(levelsConstant.Value);
					Int32 index = indexConstant.Value;
					if (hierarchyLevels.IsValid && index >= 0 && index < hierarchyLevels.Levels.Count)
					{
						String displayname;
						// The level's name is prefixed with Fiscal to look up its display name;
						// when there is no match, the call is pretty-printed.
						if (TimeHierarchy.TryGetDisplayName("Fiscal" + hierarchyLevels.Levels[index].ToString(), out displayname))
						{
							// Unlike BinByDateTime, the single-level form here puts a space before
							// the parenthesis: "L (Date)".
							if (hierarchyLevels.Levels.Count == 1)
								return Localization.Format("{1} ({0})", columnName.Name, displayname);
							else
								return Localization.Format("{0} ({1})", columnName.Name, displayname);
						}
					}
				}
			}

			// Any call not named above keeps its full pretty-printed expression text.
			return functionCall.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedSearchComparisonOperator searchComparisonOperator)
		{
			return searchComparisonOperator.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedNullComparison nullComparison)
		{
			return nullComparison.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedCast cast)
		{
			return cast.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedSimpleCase simpleCase)
		{
			return simpleCase.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedSearchedCase searchedCase)
		{
			return searchedCase.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedColumnObject columnObject)
		{
			// Only the column part is shown, without its table, even when the reference is
			// qualified.
			return columnObject.QualifiedColumnName.Name;
		}

		public String Visit(ParsedHierarchyObject hierarchyObject)
		{
			return hierarchyObject.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedSelectionObject selectionObject)
		{
			// UnexpectedAxisExpression raises the exception itself, so this method never returns a
			// value.
			throw UnexpectedAxisExpression(selectionObject);
		}

		public String Visit(ParsedNullConstant nullConstant)
		{
			return nullConstant.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedScalarSubQuery subQuery)
		{
			return subQuery.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedInComparison inComparison)
		{
			return inComparison.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedSelectTupleComparison inComparison)
		{
			return inComparison.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedTuplesComparison inComparison)
		{
			return inComparison.PrettyPrint(displayNameContext);
		}

		public String Visit(ParsedLowLevelColumnExpression expression)
		{
			throw UnexpectedAxisExpression(expression);
		}

		public String Visit(ParsedPostAggregatingExpression postAggregatingExpression)
		{
			String thenReferenceDisplayName;
			// A lone post-aggregation with no inner expression, whose alias points at another
			// axis's final value (for example "Color.FinalValue"), is named from axisNameMapper's
			// entry for that axis.
			if (postAggregatingExpression.PostAggregationExpressions.Count == 1 && postAggregatingExpression.Expression == null && axisNameMapper != null
				&& TryGetThenReferenceDisplayName(postAggregatingExpression.PostAggregationExpressions[0].ImplicitAlias, axisNameMapper, out thenReferenceDisplayName))
				return thenReferenceDisplayName;

			// Any other post-aggregation is printed with PrettyPrint's default settings, not with
			// displayNameContext.
			if (postAggregatingExpression.PostAggregationExpressions.Count > 0)
				return postAggregatingExpression.PrettyPrint();

			// With no post-aggregations, the inner expression is named by this same visitor, in
			// the same mode.
			return postAggregatingExpression.Expression.Accept(this);
		}

		public string Visit(ParsedColumnNames columnNames)
		{
			// The column-names axis gets a title only in long mode; short mode gives an empty
			// string.
			if (!useShortDisplayName)
				return Resources.AxisExpressionColumnNamesDisplayName;
			return String.Empty;
		}

		public String Visit(ParsedSubsets subsets)
		{
			// Gives the same title in both modes.
			return Resources.AxisExpressionSelectionsDisplayName;
		}

		/// <summary>
		/// axisNameMapper must not be null, because it is read whenever the name contains
		/// ".FinalValue". On success displayName is the axis-values resource formatted with the
		/// mapped name; otherwise it stays null and false is returned.
		/// </summary>
		internal static Boolean TryGetThenReferenceDisplayName(String columnName, IDictionary<String, String> axisNameMapper, out String displayName)
		{
			displayName = null;
			String axisName;
			if (TryExtractThenReferredAxisName(columnName, out axisName))
			{
				String axisDisplayName;
				if (axisNameMapper.TryGetValue(axisName, out axisDisplayName))
				{
					displayName = Localization.Format(Resources.AxisExpressionAxisValuesDisplayName, axisDisplayName);
					return true;
				}
			}
			return false;
		}

		private static Boolean TryExtractThenReferredAxisName(String columnName, out String axisName)
		{
			axisName = null;

			// This is an ordinal, case-sensitive search for the first occurrence. Index 0 is
			// rejected, so an empty axis name is never produced. Everything from the match onward
			// is dropped, so "A.FinalValue" gives "A".
			Int32 index = columnName.IndexOf(".FinalValue", StringComparison.Ordinal);
			if (index > 0)
			{
				axisName = columnName.Remove(index);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The message carries the offending node's text from its default pretty-print.
		/// </summary>
		private static Exception UnexpectedAxisExpression(ParsedSqlAst ast)
		{
			throw ExceptionHelper.InvalidOperation("Unexpected expression in an axisexpression displayname {0}", ast.PrettyPrint());
		}
	}
}
