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
    partial class CalculationColumnBuilderContext
    {
        internal ColumnBuilder Builder { get { return builder; } }

    }
}
