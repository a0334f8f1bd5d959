/*
 * Registers the row-wise natural logarithm "Ln" for one Real column and computes each row with
 * Math.Log. Its text comes from the resources, and QueryOperatorName returns the registered name
 * "Ln".
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class LNMethod : RowMethod<double> {
        public LNMethod() 
            : base("Ln", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            DataValue<double> a = (DataValue<double>)arguments[0];
            // The single-argument Math.Log uses base e. An input of 0 gives negative infinity and
            // negative inputs give NaN, so -1.0 assigns NaN instead of throwing.
            result.ValidValue = Math.Log(a.ValidValue);
        }
        public override string Description { get { return Resources.LnMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.LnMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
