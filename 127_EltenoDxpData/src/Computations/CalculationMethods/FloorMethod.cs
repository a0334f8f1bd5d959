/*
 * Registers two row-wise "Floor" methods with shared text. FloorMethod rounds a Real (double)
 * column, and FloorDecimalMethod rounds a Currency (decimal) column. Each one reads its single
 * argument and rounds it down toward negative infinity with the matching Math.Floor overload.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class FloorMethod : RowMethod<double> {
        public FloorMethod() : base("Floor", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            DataValue<double> a = (DataValue<double>)arguments[0];
            // Rounding goes toward negative infinity rather than toward zero, so 1.8 becomes 1.0
            // and -1.5 becomes -2.0.
            result.ValidValue = Math.Floor(a.ValidValue);
        }
        public override string Description { get { return Resources.FloorMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.FloorMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }

    [DoNotUseOutsideAssembly]
    internal class FloorDecimalMethod : RowMethod<decimal> {
        public FloorDecimalMethod()
            : base("Floor", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Currency)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result) {
            DataValue<decimal> a = (DataValue<decimal>)arguments[0];
            // The decimal overload keeps exact decimal values, so 2.99m becomes 2m and -0.01m
            // becomes -1m.
            result.ValidValue = Math.Floor(a.ValidValue);
        }
        public override string Description { get { return Resources.FloorMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.FloorMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
