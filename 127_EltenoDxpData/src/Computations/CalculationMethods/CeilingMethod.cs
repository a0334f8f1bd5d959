/*
 * Registers two row-wise "Ceiling" methods that share a name and text but not types. CeilingMethod
 * takes a Real column and rounds a double. CeilingDecimalMethod takes a Currency column and rounds
 * a decimal. Each one reads its single argument and rounds it up toward positive infinity with the
 * matching Math.Ceiling overload.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class CeilingMethod : RowMethod<double> {
        public CeilingMethod() 
            : base("Ceiling", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            DataValue<double> a = (DataValue<double>)arguments[0];
            // Rounding is toward positive infinity rather than away from zero, so 1.2 becomes 2.0
            // and -1.5 becomes -1.0.
            result.ValidValue = Math.Ceiling(a.ValidValue);
        }
        public override string Description { get { return Resources.CeilingMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.CeilingMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }

    [DoNotUseOutsideAssembly]
    internal class CeilingDecimalMethod : RowMethod<decimal> {
        public CeilingDecimalMethod()
            : base("Ceiling", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Currency)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result) {
            DataValue<decimal> a = (DataValue<decimal>)arguments[0];
            // The decimal overload of Math.Ceiling returns an exact whole decimal, so 2.01m
            // becomes 3m and -2.99m becomes -2m.
            result.ValidValue = Math.Ceiling(a.ValidValue);
        }
        public override string Description { get { return Resources.CeilingMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.CeilingMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
