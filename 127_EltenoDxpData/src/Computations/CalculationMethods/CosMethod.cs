/*
 * Registers the row-wise cosine function "Cos" for one Real column and computes each row with
 * Math.Cos. Its text comes from the resources, and QueryOperatorName returns the method name.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class CosMethod : RowMethod<double> {
        public CosMethod() : base("Cos", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            DataValue<double> a = (DataValue<double>)arguments[0];
            // The input is taken as radians, so π gives -1.0 and 0 gives 1.0. Infinite input gives
            // NaN rather than throwing.
            result.ValidValue = Math.Cos(a.ValidValue);
        }
        public override string Description { get { return Resources.CosMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.CosMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
