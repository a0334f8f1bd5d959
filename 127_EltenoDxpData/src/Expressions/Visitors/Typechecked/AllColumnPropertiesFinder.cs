using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// Extracts which columns and aggregation level that has properties
	/// that are used for user-defined functions.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
	internal class AllColumnPropertiesFinder : ParsedSqlAstVisitor
	{
		/// <summary>
		/// Starts from a mutable copy of the preprocessor's column properties, so the caller's
		/// source is not changed.
		/// </summary>
		readonly Dictionary<string, HashSet<QualifiedName>> propertyNameToColumn;
		readonly Stack<HashSet<QualifiedName>> columnStack;
		readonly GlobalMethodRegistry methodRegistry;
		/// <summary>
		/// Columns seen so far in the current function-call scope.
		/// </summary>
		HashSet<QualifiedName> current;

		/// <summary>
		/// Constructs a new instance of the AllColumnPropertiesFinder class.
		/// </summary>
		public AllColumnPropertiesFinder(GlobalMethodRegistry methodRegistry, UsedPreprocessorVariables usedPreProcessorVariables)
		{
			propertyNameToColumn = usedPreProcessorVariables.ColumnPropertiesAsMutableCopy;
			this.methodRegistry = methodRegistry;
			columnStack = new Stack<HashSet<QualifiedName>>();
			current = new HashSet<QualifiedName>();
		}

		/// <summary>
		/// Gets a dictionary that has property names as keys and sets of columns as values.
		/// </summary>
		public Dictionary<string, HashSet<QualifiedName>> PropertyNameToColumn
		{
			get
			{
				return propertyNameToColumn;
			}
		}

		#region " -- Visiting -- "

		/// <summary>
		/// Called when visiting a column object.
		/// </summary>
		/// <param name="column"></param>
		public override void Visit(ParsedColumnObject column)
		{
			current.Add(column.QualifiedColumnName);
		}

		/// <summary>
		/// Called when visiting a function call.
		/// </summary>
		/// <param name="fc"></param>
		public override void Visit(ParsedFunctionCall fc)
		{
			// The outer set is saved and a copy becomes the working set, so columns found inside
			// this call are credited here without leaking back to the outer scope.
			columnStack.Push(current);

			HashSet<QualifiedName> previous = current;
			current = new HashSet<QualifiedName>();
			current.AddRange(previous);

			Set<string> addProperties = new Set<string>();
			if (IsColumnPropertyFunctionCall(fc))
			{
				// ColumnProperty needs at least a column argument and a property-name argument;
				// anything shorter is skipped, after restoring the outer scope.
				if (fc.Arguments.Count < 2)
				{
					current = columnStack.Pop();
					return;
				}

				string propertyName = PropertyNamesFinder.GetPropertyNameFromArgument(fc.Arguments[1]);
				if (String.IsNullOrEmpty(propertyName))
				{
					current = columnStack.Pop();
					return;
				}
				// Names are upper-cased in the invariant culture, so keys do not depend on how the
				// name was written; for example "unit" becomes "UNIT".
				addProperties.Add(propertyName.ToUpper(Localization.InvariantCulture));
			}
			else
			{
				HashSet<string> properties;
				if (methodRegistry.NameToColumnPropertiesUsed.TryGetValue(fc.FunctionName, out properties))
				{
					addProperties.AddRange(properties);
				}
			}

			// The children are visited first, so the working set also holds columns from the
			// arguments.
			base.Visit(fc);

			// Records something only when the call uses properties and at least one column is in
			// scope.
			if (addProperties.Count > 0 && current.Count > 0)
			{
				foreach (string property in addProperties)
				{
					string propertyName = property.ToUpperInvariant();
					if (!propertyNameToColumn.ContainsKey(propertyName))
					{
						propertyNameToColumn.Add(propertyName, new HashSet<QualifiedName>());
					}

					propertyNameToColumn[propertyName].AddRange(current);
				}
			}

			// Restores the outer scope on the normal path, matching the early returns above.
			current = columnStack.Pop();
		}

		static bool IsColumnPropertyFunctionCall(ParsedFunctionCall functionCall)
		{
			// The function name is compared ordinal and ignoring case.
			return functionCall.FunctionName.Equals("ColumnProperty", StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
}
