/*
 * Registers the row-wise arc tangent "ATan" for one Real column and computes each row with
 * Math.Atan. Its text comes from the resources, and QueryOperatorName returns the method name.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class ATanMethod : RowMethod<double> {
        public ATanMethod() : base("ATan", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            DataValue<double> a = (DataValue<double>)arguments[0];
            // Math.Atan keeps results inside (-π/2, π/2) for any finite input, so 1.0 gives about
            // 0.785 and very large inputs approach 1.571.
            result.ValidValue = Math.Atan(a.ValidValue);
        }
        public override string Description { get { return Resources.ATanMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.ATanMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
