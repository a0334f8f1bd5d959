/*
 * Builds prompt definitions for an adapter schema from table named parameters and column search
 * capabilities. GetPromptDefinitions makes three passes over the tables, turning named parameters
 * into parameter prompts and searchable columns into filter prompts, then freezes each definition.
 * Column prompt types come from a WherePredicate read from the column's attributes or else from
 * the type scope given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class TypeScopePromptDefinitionsProvider : IPromptDefinitionsProvider
    {
        private readonly SqlTypeScope types;

        public TypeScopePromptDefinitionsProvider(SqlTypeScope types)
        {
            this.types = types;
        }

        public DataAdapterMethodError GetPromptDefinitions(AdapterDataSchema schema,
            out IReadOnlyList<PromptDefinition> promptDefinitions, CancellationToken cancellationToken)
        {
            var resultList = new List<MutablePromptDefinition>();

            //Handle parameters: NamedParameters on tables that have IsCustomQuery == true
            foreach (var table in schema.DataSchema.Tables.Where(t => t.IsCustomQuery))
            {
                // First pass: tables built from a custom query contribute their named parameters.
                foreach (var parameter in table.NamedParameters)
                {
                    // Checked before each parameter or column, so a cancelled token throws
                    // OperationCanceledException part way through and no list is returned.
                    cancellationToken.ThrowIfCancellationRequested();

                    if (TryGetPromptDefFromNamedParameter(parameter, table, out var promptDef))
                    {
                        resultList.Add(promptDef);
                    }
                }
            }

            //Handle named parameters on tables that support custom definition
            foreach (var table in schema.DataSchema.Tables.Where(p => p.SupportsCustomDefinition && !p.IsCustomQuery))
            {
                // Second pass: tables that allow a custom definition but are not a custom query
                // also contribute named parameters.
                foreach (var parameter in table.NamedParameters)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (TryGetPromptDefFromNamedParameter(parameter, table, out var onePromptDef))
                    {
                        resultList.Add(onePromptDef);
                    }
                }
            }

            //Handle columns
            foreach (var table in schema.DataSchema.Tables.Where(p => !p.SupportsCustomDefinition))
            {
                // This pass filters only on SupportsCustomDefinition, so a custom-query table
                // without that support yields both its parameter prompts and its column prompts.
                foreach (var column in table.Columns)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (TryGetPromptDefFromColumn(column, table, out var promptDef))
                    {
                        resultList.Add(promptDef);
                    }
                }
            }

            promptDefinitions = resultList.Select(x => x.AsImmutable()).ToList();

            // Null means no error; the out list holds the collected definitions in pass order.
            return null;
        }

        /// <summary>
        /// Filter and Lookup are always added; for example EqualityOrIncluded yields Filter, Lookup
        /// and Parameter, and All yields all four types.
        /// </summary>
        private static void SetPromptTypes(MutablePromptDefinition promptDef, WherePredicate wherePredicate)
        {
            //Filter only
            promptDef.PromptTypes.Add(PromptType.Filter);

            //Lookup only
            promptDef.PromptTypes.Add(PromptType.Lookup);

            //Include parameter
            if (wherePredicate == WherePredicate.All || wherePredicate == WherePredicate.EqualityOrIncluded)
            {
                promptDef.PromptTypes.Add(PromptType.Parameter);
            }

            //Exclude parameter
            if (wherePredicate == WherePredicate.All || wherePredicate == WherePredicate.EqualityOrExcluded)
            {
                promptDef.PromptTypes.Add(PromptType.ExcludeFilter);
            }
        }

        private bool TryGetPromptDefFromNamedParameter(DataTableNamedParameter parameter, DataTableSchema table,
            out MutablePromptDefinition promptDef)
        {
            var writeTypeInfo = types.FromExternalTypeName(parameter.ExternalType.TypeName);

            promptDef = new MutablePromptDefinition
            {
                CanLoadData = false,
                Description = "No desc",
                DisplayName = parameter.Name,
                ExternalValueParsing = false,
                LoadDataAutomatically = false,
                Name = parameter.Name,
                OrderPriority = 0,
                ParameterType = "Parameter",
                TableName = table.Name,
                ValueType = parameter.ValueType
            };
            // Parameter prompts allow only the Parameter type, cannot load data and sort before
            // column prompts, whose OrderPriority is 10000.
            promptDef.PromptTypes.Add(PromptType.Parameter);

            // Always succeeds, so every named parameter in the chosen tables becomes a prompt.
            return true;
        }

        private bool TryGetPromptDefFromColumn(DataColumnSchema column, DataTableSchema table,
            out MutablePromptDefinition promptDef)
        {
            WherePredicate searchPredicateType;

            // An ODBC.Searchable attribute takes precedence and must hold a WherePredicate member
            // name or number, or Enum.Parse throws.
            if (column.Attributes.TryGetValue("ODBC.Searchable", out string outValue))
            {
                searchPredicateType = (WherePredicate)(Enum.Parse(typeof(WherePredicate), outValue));
            }
            else
            {
                // Without it the column needs an ODBC.TypeCode attribute in hexadecimal, such as
                // "1A" parsed as 26, which is looked up in the type scope.
                var sqlTypeInfo =
                    types.FromExternalTypeCode(short.Parse(column.Attributes["ODBC.TypeCode"], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                // A code unknown to the type scope counts as None, and None means the column gets
                // no prompt.
                searchPredicateType = sqlTypeInfo?.WherePredicate ?? WherePredicate.None;
            }

            if (searchPredicateType == WherePredicate.None)
            {
                promptDef = null;
                return false;
            }

            promptDef = new MutablePromptDefinition
            {
                CanLoadData = true,
                Description = "No desc",
                DisplayName = column.DisplayName,
                ExternalValueParsing = false,
                LoadDataAutomatically = false,
                Name = column.Name,
                OrderPriority = 10000,
                ParameterType = "Elteno.WhereParameter",
                TableName = table.Name,
                ValueType = column.ValueType
            };

            SetPromptTypes(promptDef, searchPredicateType);
            return true;
        }
    }
}
