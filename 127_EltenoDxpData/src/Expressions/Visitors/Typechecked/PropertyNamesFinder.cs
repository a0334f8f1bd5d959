/*
 * Collects the upper-cased names of column, data table and document properties that a parsed
 * expression reads, adding them to three sets seeded from already-used preprocessor variables.
 * Only function calls are inspected. ColumnProperty, DocumentProperty or AnalysisProperty, and
 * DataTableProperty calls with the right argument count add their constant name argument to the
 * matching set. The one-argument fiscal date functions, and FiscalBinByDateTime with fewer than
 * four arguments, add FiscalYearOffset. Any other call goes to the base visitor. The sets are
 * exposed through three read-only properties.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// Captures what column properties are accessed when an expression gets typechecked.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PropertyNamesFinder : ParsedSqlAstVisitor
	{
		/// <summary>
		/// Each set starts with the keys already recorded as used, so names found while visiting
		/// extend those rather than replace them.
		/// </summary>
		private readonly Set<string> columnProperties;
		private readonly Set<string> tableProperties;
		private readonly Set<string> documentProperties;

		public PropertyNamesFinder(UsedPreprocessorVariables usedPreprocessorVariables)
		{
			this.columnProperties = new Set<string>(usedPreprocessorVariables.ColumnProperties.Keys);
			this.tableProperties = new Set<string>(usedPreprocessorVariables.TableProperties.Keys);
			this.documentProperties = new Set<string>(usedPreprocessorVariables.DocumentProperties);
		}

		public Set<string> ColumnProperties
		{
			get
			{
				return columnProperties;
			}
		}

		public Set<string> DataTableProperties
		{
			get { return tableProperties; }
		}

		public Set<string> DocumentProperties
		{
			get { return documentProperties; }
		}

		[DoNotUseOutsideAssembly]
		internal static bool IsColumnPropertyFunctionCall(ParsedFunctionCall functionCall)
		{
			// Only the two-argument form counts; Visit reads the property name from the second
			// argument.
			return functionCall.FunctionName.Equals("ColumnProperty", StringComparison.OrdinalIgnoreCase) && (functionCall.Arguments.Count == 2);
		}

		[DoNotUseOutsideAssembly]
		internal static bool IsDocumentPropertyFunctionCall(ParsedFunctionCall functionCall)
		{
			return (functionCall.FunctionName.Equals("DocumentProperty", StringComparison.OrdinalIgnoreCase) ||
					functionCall.FunctionName.Equals("AnalysisProperty", StringComparison.OrdinalIgnoreCase)
				   ) && (functionCall.Arguments.Count == 1);
		}

		[DoNotUseOutsideAssembly]
		internal static bool IsDataTablePropertyFunctionCall(ParsedFunctionCall functionCall)
		{
			return functionCall.FunctionName.Equals("DataTableProperty", StringComparison.OrdinalIgnoreCase) && (functionCall.Arguments.Count == 1);
		}

		public static string GetPropertyNameFromArgument(ParsedSelectItem argument)
		{
			// Only a string constant yields a name; any other argument, such as a column reference
			// or computed string, gives null, which Visit skips.
			var strArg = argument as ParsedConstant<string>;
			if (strArg != null)
			{
				return strArg.Value;
			}

			return null;
		}

		public override void Visit(ParsedFunctionCall fc)
		{
			if (IsColumnPropertyFunctionCall(fc))
			{
				string propName = GetPropertyNameFromArgument(fc.Arguments[1]);
				if (string.IsNullOrEmpty(propName))
				{
					return;
				}

				// Upper-casing with the invariant culture makes "unit" and "Unit" a single entry
				// in the set.
				propName = propName.ToUpper(Localization.InvariantCulture);

				if (!columnProperties.Contains(propName))
				{
					columnProperties.Add(propName);
				}
			}
			else if (IsDocumentPropertyFunctionCall(fc))
			{

				string propName = GetPropertyNameFromArgument(fc.Arguments[0]);
				if (string.IsNullOrEmpty(propName))
				{
					return;
				}

				propName = propName.ToUpper(Localization.InvariantCulture);

				if (!documentProperties.Contains(propName))
				{
					documentProperties.Add(propName);
				}
			}
			else if (IsDataTablePropertyFunctionCall(fc))
			{
				string propName = GetPropertyNameFromArgument(fc.Arguments[0]);
				if (string.IsNullOrEmpty(propName))
				{
					return;
				}

				propName = propName.ToUpper(Localization.InvariantCulture);

				if (!tableProperties.Contains(propName))
				{
					tableProperties.Add(propName);
				}
			}
			else if (("FiscalYear".Equals(fc.FunctionName, StringComparison.OrdinalIgnoreCase) ||
					  "FiscalQuarter".Equals(fc.FunctionName, StringComparison.OrdinalIgnoreCase) ||
					  "FiscalMonth".Equals(fc.FunctionName, StringComparison.OrdinalIgnoreCase)) && fc.Arguments.Count == 1)
			{
				// For these date functions we need to check that the DocumentProperty FiscalYearOffset is used
				// if the optional parameter isn't supplied
				documentProperties.Add("FiscalYearOffset");
			}
			else if ("FiscalBinByDateTime".Equals(fc.FunctionName, StringComparison.OrdinalIgnoreCase) && fc.Arguments.Count < 4)
			{
				// Like the one-argument fiscal functions above, calls given fewer than four
				// arguments record FiscalYearOffset.
				documentProperties.Add("FiscalYearOffset");
			}
			else
			{
				// Only unrecognised calls reach the base visitor; a recognised call returns before
				// this point, so its arguments are not visited.
				base.Visit(fc);
			}
		}
	}
}
