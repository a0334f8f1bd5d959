/*
 * Declares a generic absolute value method, "Abs", whose single argument type is the DataType
 * given to the constructor, so one class serves several column types. The row-by-row override
 * always throws InvalidOperationException, so this class provides only the signature, descriptive
 * text and query operator name.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class AbsMethod<T> : RowMethod<T> {
        public AbsMethod(DataType type) : base("Abs", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(type)) { }
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<T> result) {
            throw new InvalidOperationException("Implemented in C++");
        }
        public override string Description { get { return Resources.AbsMethod_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.AbsMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
