/*
 * Registers the row-wise exponential "Exp" for one Real column and computes e raised to each row's
 * value with Math.Exp. Its text comes from the resources, and QueryOperatorName returns the method
 * name.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class ExpMethod : RowMethod<double> {
        public ExpMethod() : base("Exp", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            DataValue<double> a = (DataValue<double>)arguments[0];
            // For example, 1.0 gives about 2.718. Inputs above about 709.78 give positive
            // infinity, and very negative inputs give 0, with no exception in either case.
            result.ValidValue = Math.Exp(a.ValidValue);
        }
        public override string Description { get { return Resources.ExpMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.ExpMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
