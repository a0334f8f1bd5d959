/*
 * Registers the row-wise arc cosine function "ACos" for a single Real column and computes each
 * row's result with Math.Acos, giving an angle in radians. Description, DisplayName and Section
 * come from the resources and section tables, and QueryOperatorName returns the method name
 * unchanged.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class ACosMethod : RowMethod<double> {
        public ACosMethod() : base("ACos", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            DataValue<Double> a = (DataValue<Double>)arguments[0];
            // Math.Acos gives NaN for inputs outside [-1, 1], so an argument of 2.0 assigns NaN
            // here instead of raising an error.
            result.ValidValue = Math.Acos(a.ValidValue);
        }
        public override string Description { get { return Resources.ACosMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.ACosMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
