using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Registers SQL aggregate functions in the statistical section, limited to the aggregates the
    /// driver reports.
    /// </summary>
    internal class AggregateFunctionsRegistrator : IOdbcMethodRegistrator
    {
        private readonly AggregateFunctions aggregateFunctions;
        
        public AggregateFunctionsRegistrator(AggregateFunctions aggregateFunctions)
        {
            this.aggregateFunctions = aggregateFunctions;
        }

        public void RegisterMethods(OdbcDataAdapterMethodRegistrar registrar)
        {
            AddAggregateFunctions(aggregateFunctions, registrar.Section(
                DataAdapterMethodSections.StatisticalFunctions,
                DataAdapterMethodCategory.Aggregation,
                new Sql92SetFunctionsCallFormatter()));
        }
        
        /// <summary>
        /// All acts as a wildcard: each aggregate is registered when either All or its own flag is
        /// set.
        /// </summary>
        internal static void AddAggregateFunctions(AggregateFunctions aggregateFunctions, OdbcDataAdapterMethodRegistrar.SetFunctionSectionRegistrar section)
        {
            // Bool and Binary are excluded because Max and Min are offered only for orderable
            // value types.
            var argTypes = Access.DataValueType.AllTypes.Where(t => t != Access.DataValueType.Bool && t != Access.DataValueType.Binary).ToArray();
            // When the driver supports All or Distinct set quantifiers, the aggregates are
            // registered in their quantified form, which also enables UniqueCount.
            var countOverloadMatchingCorrespondingAggregate = aggregateFunctions.HasFlag(AggregateFunctions.All) || aggregateFunctions.HasFlag(AggregateFunctions.Distinct);
            
            if (aggregateFunctions.HasFlag(AggregateFunctions.All) || aggregateFunctions.HasFlag(AggregateFunctions.Max))
                section.Method("Max", "Max", FormatInvariant(Resources.OdbcSqlFunctionDescription, "Max"), countOverloadMatchingCorrespondingAggregate).UnaryFunctions(argTypes);
                
            if (aggregateFunctions.HasFlag(AggregateFunctions.All) || aggregateFunctions.HasFlag(AggregateFunctions.Min))
                section.Method("Min", "Min", FormatInvariant(Resources.OdbcSqlFunctionDescription, "Min"), countOverloadMatchingCorrespondingAggregate).UnaryFunctions(argTypes);
                
            if (aggregateFunctions.HasFlag(AggregateFunctions.All) || aggregateFunctions.HasFlag(AggregateFunctions.Sum))
                section.Method("Sum", "Sum", FormatInvariant(Resources.OdbcSqlFunctionDescription, "Sum"), countOverloadMatchingCorrespondingAggregate).UnaryOverloads(Access.DataValueType.Double,  Access.DataValueType.NumericTypes);
                
            if (aggregateFunctions.HasFlag(AggregateFunctions.All) || aggregateFunctions.HasFlag(AggregateFunctions.Avg))
                section.Method("Avg", "Avg", FormatInvariant(Resources.OdbcSqlFunctionDescription, "Avg"), countOverloadMatchingCorrespondingAggregate).UnaryOverloads(Access.DataValueType.Double,  Access.DataValueType.NumericTypes);
                
            if (aggregateFunctions.HasFlag(AggregateFunctions.All) || aggregateFunctions.HasFlag(AggregateFunctions.Count))
            {
                // UniqueCount needs the Distinct form, so it is only added when the quantified
                // overloads exist.
                if (countOverloadMatchingCorrespondingAggregate)
                {
                    section.Method("Count", "Count", FormatInvariant(Resources.OdbcSqlFunctionDescription, "Count"), true).UnaryOverloads(Access.DataValueType.Long, Access.DataValueType.AllTypes);
                    section.Method("UniqueCount", "UniqueCount", FormatInvariant(Resources.OdbcSqlFunctionDescription, "Count"), true).UnaryOverloads(Access.DataValueType.Long, Access.DataValueType.AllTypes);
                }
                // A plain Count with no argument is always registered, returning Long, so row
                // counting works even without quantifier support.
                section
                    .Method("Count", "Count", FormatInvariant(Resources.OdbcSqlFunctionDescription, "Count"), false)
                    .Overload(Access.DataValueType.Long);
            }
        }
        
        /// <summary>
        /// Invariant culture keeps the function descriptions independent of the current thread
        /// culture.
        /// </summary>
        internal static string FormatInvariant(string format, params object[] args)
            => string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
