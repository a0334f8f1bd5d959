using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// Extracts which data tables that have properties
	/// that are used for user-defined functions.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
	internal class AllDataTablePropertiesFinder : ParsedSqlAstVisitor
	{
		/// <summary>
		/// Every property that is found is recorded against this single table name; table arguments
		/// in the expression are not examined.
		/// </summary>
		readonly string defaultTable;
		readonly Dictionary<string, HashSet<string>> propertyNameToTable;
		readonly GlobalMethodRegistry methodRegistry;

		/// <summary>
		/// Constructs a new instance of the AllDataTablePropertiesFinder class.
		/// </summary>
		public AllDataTablePropertiesFinder(UsedPreprocessorVariables preProcessorProperties, string defaultTable, GlobalMethodRegistry methodRegistry)
		{
			// Starts from a mutable copy of the table properties the preprocessor already knows.
			propertyNameToTable = preProcessorProperties.TablePropertiesAsMutableCopy;
			this.methodRegistry = methodRegistry;
			this.defaultTable = defaultTable;
		}

		/// <summary>
		/// Gets a dictionary that has property names as keys and sets of tables as values.
		/// </summary>
		public Dictionary<string, HashSet<string>> PropertyNameToTable
		{
			get
			{
				return propertyNameToTable;
			}
		}

		#region " -- Visiting -- "

		/// <summary>
		/// Called when visiting a function call.
		/// </summary>
		/// <param name="fc"></param>
		public override void Visit(ParsedFunctionCall fc)
		{
			HashSet<string> addProperties = new HashSet<string>();
			if (IsDataTablePropertyFunctionCall(fc))
			{
				// Reads the property name from the first argument without checking the argument
				// count.
				string propertyName = PropertyNamesFinder.GetPropertyNameFromArgument(fc.Arguments[0]);
				if (String.IsNullOrEmpty(propertyName))
				{
					// A missing or empty property name skips the call entirely, including its
					// child nodes.
					return;
				}

				// Upper-cased in the invariant culture so that differently cased names share one
				// key.
				addProperties.Add(propertyName.ToUpper(Localization.InvariantCulture));
			}
			else
			{
				HashSet<string> properties;
				if (methodRegistry.NameToTablePropertiesUsed.TryGetValue(fc.FunctionName, out properties))
				{
					addProperties.AddRange(properties);
				}
			}

			// Child calls are visited before this call's properties are recorded.
			base.Visit(fc);

			if (addProperties.Count > 0)
			{
				foreach (string property in addProperties)
				{
					string propertyName = property.ToUpperInvariant();
					if (!propertyNameToTable.ContainsKey(propertyName))
					{
						propertyNameToTable.Add(propertyName, new HashSet<string>());
					}

					propertyNameToTable[propertyName].Add(defaultTable);
				}
			}
		}

		static bool IsDataTablePropertyFunctionCall(ParsedFunctionCall functionCall)
		{
			return functionCall.FunctionName.Equals("DataTableProperty", StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
}
