using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Modeling.Prompting
{
	/// <summary>
	/// Builds SQL query based on prompt values.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The class performs a lot of different tasks.")]
	[DoNotUseOutsideAssembly]
	internal class PromptExpressionBuilder
	{
		private readonly IEnumerable<PromptDefinition> promptValues;
		private readonly DataTableSchema tableSchema;
		private readonly ISet<string> assignedFilterParameters;
		private readonly ISet<string> assignedNamedParameters;

		/// <summary>
		/// Creates an instance of the <see cref="PromptExpressionBuilder"/> class.
		/// </summary>
		public PromptExpressionBuilder(IEnumerable<PromptDefinition> promptValues, DataTableSchema tableSchema)
			: this(promptValues, tableSchema, new HashSet<string>(), new HashSet<string>()) { }

		/// <summary>
		/// Creates an instance of the <see cref="PromptExpressionBuilder"/> class.
		/// </summary>
		public PromptExpressionBuilder(IEnumerable<PromptDefinition> promptValues, DataTableSchema tableSchema, ISet<string> assignedFilterParameters, ISet<string> assignedNamedParameters)
		{
			this.promptValues = promptValues;
			this.tableSchema = tableSchema;
			this.assignedFilterParameters = assignedFilterParameters;
			this.assignedNamedParameters = assignedNamedParameters;
		}

		/// <summary>
		/// Builds a <see cref="SqlExpression"/> that represent a SQL expression constructed using prompt values.
		/// </summary>
		public SqlExpression Build()
		{
			// Only where-type schema prompts whose names are not in the assigned set take part;
			// keys are collected so promptValues can be matched by InternalKey rather than by
			// name.
			HashSet<string> nonAssigned = new HashSet<string>(EnumerateNonAssignedFilterParameters().Select(p => p.InternalKey));

			// Answered prompts with no matching unassigned schema prompt are dropped, so unrelated
			// or already-assigned values never reach the filter.
			IEnumerable<PromptDefinition> selectedPromptValues = promptValues.Where(p => nonAssigned.Contains(p.InternalKey));

			WhereExpressionFactory factory = new WhereExpressionFactory(tableSchema, false);

			// If nothing is left unassigned, the AND expression is built over an empty sequence.
			return factory.CreateAndExpression(selectedPromptValues);
		}

		/// <summary>
		/// Adds named parameters to the <paramref name="query"/>.
		/// </summary>
		public SqlQuery AppendNamedParameters(SqlQuery query)
		{
			// Copies existing query parameters so a prompt value with the same name replaces the
			// earlier entry instead of failing on a duplicate key.
			Dictionary<string, SqlParameterValue> queryParameters = query.Parameters.ToDictionary(k => k.Key, v => v.Value);

			foreach (PromptDefinition originalSchemaPrompt in EnumerateNonAssignedNamedParameters())
			{
				//fetch the equivalent PromptDefinition in promptValues
				PromptDefinition promptValue = promptValues.FirstOrDefault(p => p.InternalKey == originalSchemaPrompt.InternalKey);

				// Every unassigned named-parameter prompt in the schema must have an answered
				// value; a missing one aborts the whole append rather than sending the query
				// without it.
				if (promptValue == null)
				{
					throw new InvalidOperationException(Localization.FormatInvariant("The prompt parameter value for '{0}' is missing.",
						originalSchemaPrompt.Name));
				}

				// The entry is keyed by the answered prompt's Name, while the lookup above matched
				// on InternalKey.
				queryParameters[promptValue.Name] = promptValue.AsSqlParameterValue();
			}

			// A new query is returned; the passed-in query is not altered here.
			return SqlQueryFactory.CreateQuery(query, SqlQueryFactory.CreateParameterCollection(queryParameters));
		}

		/// <summary>
		/// Enumerates the prompt parameters that are not yet assigned.
		/// </summary>
		private IEnumerable<PromptDefinition> EnumerateNonAssignedFilterParameters()
		{
			// The assigned set holds prompt names, not internal keys, so entries must be added by
			// Name.
			return tableSchema.PromptDefinitions.Where(p => p.IsWhereParameterType && !assignedFilterParameters.Contains(p.Name));
		}

		/// <summary>
		/// Enumerates the prompt parameters that are not yet assigned.
		/// </summary>
		private IEnumerable<PromptDefinition> EnumerateNonAssignedNamedParameters()
		{
			// Same name-based exclusion as for filter parameters, but drawing on a separate set,
			// so one prompt name can be assigned as a filter and still be pending as a named
			// parameter.
			return tableSchema.PromptDefinitions.Where(p => p.IsNamedParameterType && !assignedNamedParameters.Contains(p.Name));
		}
	}
}
