/*
 * Computes a row-wise "Avg" across several columns of the same row, with one class for Real
 * (double) and one for Currency (decimal). Both are built with MethodProperties.None, so null
 * arguments reach the body, where they are skipped rather than counted. The signature requires at
 * least two arguments: two fixed entries followed by a repeatable one. QueryOperatorName builds a
 * type-qualified name from the method name and the result type.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class RealAverageMethod : RowMethod<double> {
        public RealAverageMethod()
            : base("Avg", "Elteno", MethodProperties.None, new ImmutableList<CalculationType>(DataType.Real.CalculationType, DataType.Real.CalculationType, DataType.Real.MultipleArgumentsCalculationType)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            try {
                int validArgumentCount = 0;
                double sum = 0;
                for (int i = 0; i < arguments.Length; i++) {
                    DataValue<double> cur = (DataValue<double>)arguments[i];
                    // Null arguments are excluded from both the sum and the count. For example,
                    // [2.0, null, 4.0] gives a sum of 6.0 and a count of 2.
                    if (cur.HasValidValue) {
                        sum += cur.ValidValue;
                        validArgumentCount++;
                    }
                }

                // If every argument is null, the result is null rather than a division by zero.
                // For example, [null, null] returns null.
                if (validArgumentCount == 0) {
                    result.SetNullValue();
                    return;
                }

                // Continuing the example, 6.0 / 2 gives 3.0. The average is over valid values
                // only, not over all argument slots.
                result.ValidValue = sum / validArgumentCount;
            } catch (OverflowException) {
                result.SetNullValue();
            }
        }
        public override string Description { get { return Resources.AverageAggregation_Description; } }
        public override string Section { get { return Sections.StatisticalFunctions; } }
        public override string DisplayName { get { return Resources.AverageAggregation_DisplayName; } }
        /// <summary>
        /// The operator name has the form "Avg$" + ResultType.Name + "$row", so the double and
        /// decimal variants get distinct operator names even though they share the name "Avg".
        /// </summary>
        internal override string QueryOperatorName { get { return Name + "$" + ResultType.Name + "$row"; } }
    }

    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class DecimalAverageMethod : RowMethod<decimal> {
        public DecimalAverageMethod()
            : base("Avg", "Elteno", MethodProperties.None, new ImmutableList<CalculationType>(DataType.Currency.CalculationType, DataType.Currency.CalculationType, DataType.Currency.MultipleArgumentsCalculationType)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result) {
            try { 
                int validArgumentCount = 0;
                decimal sum = 0;
                for (int i = 0; i < arguments.Length; i++) {
                    DataValue<decimal> cur = (DataValue<decimal>)arguments[i];
                    if (cur.HasValidValue) {
                        // A decimal sum that exceeds decimal.MaxValue throws OverflowException.
                        // The catch below turns that into a null result for the row.
                        sum += cur.ValidValue;
                        validArgumentCount++;
                    }
                }

                if (validArgumentCount == 0) {
                    result.SetNullValue();
                    return;
                }

                // Decimal division keeps exact results. For example, [1m, 2m] gives 3m / 2, which
                // is 1.5m.
                result.ValidValue = sum / validArgumentCount;
            } catch (OverflowException) {
                result.SetNullValue();
            }
        }
        public override string Description { get { return Resources.AverageAggregation_Description; } }
        public override string Section { get { return Sections.StatisticalFunctions; } }
        public override string DisplayName { get { return Resources.AverageAggregation_DisplayName; } }
        internal override string QueryOperatorName { get { return Name + "$" + ResultType.Name + "$row"; } }
    }
}
