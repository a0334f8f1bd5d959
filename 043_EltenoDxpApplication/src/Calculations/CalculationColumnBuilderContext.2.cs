using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations
{
    /// <summary>
    /// This is a place to store columnbuilder together with a calculationcolumn idendifier so that
    /// we understand later what column belongs to what
    /// </summary>
    public class CalculationColumnBuilderContext
    {
        CalculationResultsIdentifier id;
        ColumnBuilder builder;

        /// <summary>
        /// Pairs a builder with the identifier it was added under, so each builder can be traced
        /// back to its calculation result; both values are stored as given and never change
        /// afterwards.
        /// </summary>
        internal CalculationColumnBuilderContext(CalculationResultsIdentifier id, ColumnBuilder builder)
        {
            this.id = id;
            this.builder = builder;
        }

        internal CalculationResultsIdentifier Id { get { return id; } }
        internal ColumnBuilder Builder { get { return builder; } }

    }
}
