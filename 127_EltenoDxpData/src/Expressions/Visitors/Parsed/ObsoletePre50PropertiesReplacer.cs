/*
 * Rewrites calls of the form ColumnProperty(x, "Name") whose property is a string constant into
 * equivalent aggregation calls. ParsedCreator walks the tree and calls Replace for each function
 * call; GetNewCreator returns a fresh instance, as the class holds no state. Each rewritten call
 * keeps the old call's alias, layout, cache setting and over-optimization flag, but namespace,
 * parenthesis layout and over expressions are not carried over. Calls with another name, another
 * argument count, a non-constant property or an unrecognised property come back unchanged.
 */
using System;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Substitute some obsolete pre 5.0 column properties with corresponding new functions to achieve backward compatibility of pre 5.0 expressions.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ObsoletePre50PropertiesReplacer : ParsedCreator
	{
		public ObsoletePre50PropertiesReplacer()
		{
		}

		public override ParsedCreator GetNewCreator()
		{
			return new ObsoletePre50PropertiesReplacer();
		}

		/// <summary>
		/// Only two-argument calls named ColumnProperty, in any letter case, qualify;
		/// ColumnProperty(x) or ColumnProperty(x, y, z) is returned as is.
		/// </summary>
		protected override ParsedSqlAst Replace(ParsedFunctionCall old)
		{
			if (!old.FunctionName.Equals("ColumnProperty", StringComparison.OrdinalIgnoreCase) ||
				old.Arguments.Count != 2)
			{
				return old;
			}

			// The property must be a string constant; a column or other expression in second place
			// cannot be matched against the names below, so the call is kept.
			var propertyArg = old.Arguments[1] as ParsedConstant<string>;
			if (propertyArg == null)
			{
				return old;
			}

			string propertyName = propertyArg.Value;

			// ColumnProperty([c], "DistinctValueCount") becomes UniqueCount([c]); only the first
			// argument is carried over.
			if (propertyName.Equals("DistinctValueCount", StringComparison.OrdinalIgnoreCase))
			{
				return new ParsedFunctionCall(
					null,
					"UniqueCount",
					null,
					null,
					ParsedExpressionList<ParsedSelectItem>.Unit(old.Arguments[0]),
					null,
					ParsedSelectItem.EmptyList,
					null,
					old.Alias,
					old.LayoutInformation,
					old.Cache,
					old.DisableOverOptimizations);
			}

			// RowCount drops the column and becomes Count() with no arguments.
			if (propertyName.Equals("RowCount", StringComparison.OrdinalIgnoreCase))
			{
				return new ParsedFunctionCall(
					null,
					"Count",
					null,
					null,
					ParsedExpressionList<ParsedSelectItem>.Empty,
					null,
					ParsedSelectItem.EmptyList,
					null,
					old.Alias,
					old.LayoutInformation,
					old.Cache,
					old.DisableOverOptimizations);
			}

			// MaxValue and MinValue map to Max and Min of the first argument.
			if (propertyName.Equals("MaxValue", StringComparison.OrdinalIgnoreCase))
			{
				return new ParsedFunctionCall(
					null,
					"Max",
					null,
					null,
					ParsedExpressionList<ParsedSelectItem>.Unit(old.Arguments[0]),
					null,
					ParsedSelectItem.EmptyList,
					null,
					old.Alias,
					old.LayoutInformation,
					old.Cache,
					old.DisableOverOptimizations);
			}

			if (propertyName.Equals("MinValue", StringComparison.OrdinalIgnoreCase))
			{
				return new ParsedFunctionCall(
					null,
					"Min",
					null,
					null,
					ParsedExpressionList<ParsedSelectItem>.Unit(old.Arguments[0]),
					null,
					ParsedSelectItem.EmptyList,
					null,
					old.Alias,
					old.LayoutInformation,
					old.Cache,
					old.DisableOverOptimizations);
			}

			// InvalidRowCount is built as Count() minus Count([c]); the two inner calls get no
			// alias, layout or caching, and only the outer "-" call takes over the old call's
			// settings.
			if (propertyName.Equals("InvalidRowCount", StringComparison.OrdinalIgnoreCase))
			{
				ParsedFunctionCall invalidCount = new ParsedFunctionCall(
					null,
					"Count",
					null,
					null,
					ParsedExpressionList<ParsedSelectItem>.Unit(old.Arguments[0]),
					null,
					ParsedSelectItem.EmptyList,
					null,
					null,
					null,
					false,
					false);
				ParsedFunctionCall rowCount = new ParsedFunctionCall(
					null,
					"Count",
					null,
					null,
					ParsedExpressionList<ParsedSelectItem>.Empty,
					null,
					ParsedSelectItem.EmptyList,
					null,
					null,
					null,
					false,
					false);
				// Operand order rowCount, invalidCount makes this all rows minus counted values,
				// e.g. 10 rows with 7 counted values give 3.
				return new ParsedFunctionCall(
					null,
					"-",
					null,
					null,
					new ParsedExpressionList<ParsedSelectItem>(new ImmutableList<ParsedSelectItem>(rowCount, invalidCount), ImmutableList<ASTLayoutInformation>.Empty),
					null,
					ParsedSelectItem.EmptyList,
					null,
					old.Alias,
					old.LayoutInformation,
					old.Cache,
					old.DisableOverOptimizations);
			}

			// ValidRowCount is the count over the column, the same call used as the subtrahend for
			// InvalidRowCount.
			if (propertyName.Equals("ValidRowCount", StringComparison.OrdinalIgnoreCase))
			{
				return new ParsedFunctionCall(
					null,
					"Count",
					null,
					null,
					ParsedExpressionList<ParsedSelectItem>.Unit(old.Arguments[0]),
					null,
					ParsedSelectItem.EmptyList,
					null,
					old.Alias,
					old.LayoutInformation,
					old.Cache,
					old.DisableOverOptimizations);
			}

			// Any other property name, such as a misspelling, leaves the call unchanged.
			return old;
		}
	}
}
