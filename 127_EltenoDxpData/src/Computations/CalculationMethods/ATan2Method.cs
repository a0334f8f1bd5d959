/*
 * Declares the two-argument arc tangent "ATan2" over two Real columns, so that the method has a
 * name, a signature, descriptive text and a query operator name. Its row-by-row override never
 * computes a value: it always throws the exception built by ExceptionHelper.InvalidOperation, so
 * callers must not evaluate it row by row.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class ATan2Method : RowMethod<Double> {
        public ATan2Method()
            : base("ATan2", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real)) { }
        public override string Description { get { return Resources.ATan2Method_Description; } }
        public override string Section { get { return Sections.MathFunctions; } }
        public override string DisplayName { get { return Resources.ATan2Method_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
        /// <summary>
        /// Argument order matters for ATan2 because swapping the two Real columns changes the
        /// angle, and the throw below means nothing is computed on this path.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            // This is only to get an expression - preserving the order of the arguments. 
            throw ExceptionHelper.InvalidOperation("Only implemented in the low level engine");
        }
    }
}
