/*
 * Implements the "/" operator for two Currency columns, dividing decimal values row by row. It is
 * also exposed for expression insertion: ExpressionString inserts the bare operator name, and
 * InsertionPoint is 0. Division errors become null results instead of exceptions.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class DecimalDivideOperator : RowMethod<Decimal>, IInsertExpression, IPublicMethod {
        public DecimalDivideOperator() : 
            base("/", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Currency, DataType.Currency)) { }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result) {
            try {
                // Decimal division throws on errors instead of producing infinity. For example,
                // 10m / 0m raises DivideByZeroException and decimal.MaxValue / 0.5m raises
                // OverflowException. Both are caught below.
                result.ValidValue = ((DataValue<decimal>)arguments[0]).ValidValue / ((DataValue<decimal>)arguments[1]).ValidValue;
            } catch (DivideByZeroException) {
                // A zero divisor yields a null result for that row, so one bad row does not stop
                // the whole calculation.
                result.SetNullValue();
            } catch (OverflowException) {
                result.SetNullValue();
            }
        }

        public override string Description { get { return Resources.DivideOperator_Description; } }
        public override string DisplayName { get { return Resources.DivideOperator_DisplayName; } }
        public override string Section { get { return Sections.Operators; } }

        public string ExpressionString { get { return Name; } }

        public int InsertionPoint { get { return 0; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
