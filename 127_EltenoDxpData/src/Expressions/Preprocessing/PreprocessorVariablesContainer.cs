/*
 * Collects the variables an expression refers to, grouped by scope: document variables in one set,
 * and table and column variables each keyed by variable name to the tables or qualified columns
 * used with them. Null variable names are ignored by every Add method.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Preprocessing
{
	[DoNotUseOutsideAssembly]
	internal sealed class PreprocessorVariablesContainer
	{
		readonly Set<string> documentProperties = new Set<string>();
		readonly Dictionary<string, Set<string>> tableProperties = new Dictionary<string, Set<string>>();
		readonly Dictionary<string, Set<QualifiedName>> columnProperties = new Dictionary<string, Set<QualifiedName>>();
		readonly List<PreprocessedPart> expressionParts = new List<PreprocessedPart>();

		[DoNotUseOutsideAssembly]
		internal PreprocessorVariablesContainer()
		{}

		[DoNotUseOutsideAssembly]
		internal Set<string> DocumentProperties
		{
			get { return documentProperties; }
		}

		[DoNotUseOutsideAssembly]
		internal Dictionary<string, Set<string>> TableProperties
		{
			get { return tableProperties; }
		}

		[DoNotUseOutsideAssembly]
		internal Dictionary<string, Set<QualifiedName>> ColumnProperties
		{
			get { return columnProperties; }
		}

		internal List<PreprocessedPart> ExpressionParts
		{
			get { return expressionParts; }
		}

		[DoNotUseOutsideAssembly]
		internal bool HasVariables()
		{
			// Only the three variable collections count; expression parts alone do not make this
			// true.
			return documentProperties.Count != 0 || tableProperties.Count != 0 || columnProperties.Count != 0;
		}

		[DoNotUseOutsideAssembly]
		internal void AddDocumentVariable(string variableName)
		{
			if (variableName != null)
			{
				documentProperties.Add(variableName);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void AddTableVariable(string variableName, string tableName)
		{
			if (variableName != null)
			{
				Set<string> table = null;
				// The set is created on a variable's first use and reused later, so adding "v" for
				// tables A and B gives one entry "v" holding both.
				if (!tableProperties.TryGetValue(variableName, out table))
				{
					table = new Set<string>();
					tableProperties[variableName] = table;
				}
				table.Add(tableName);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void AddColumnVariable(string variableName, QualifiedName columnName)
		{
			if (variableName != null)
			{
				Set<QualifiedName> column = null;
				if (!columnProperties.TryGetValue(variableName, out column))
				{
					column = new Set<QualifiedName>();
					columnProperties[variableName] = column;
				}
				column.Add(columnName);
			}
		}
	}
}
