/*
 * Registers the "/" operator for two Real columns and exposes it for expression insertion as the
 * bare operator name at InsertionPoint 0. It also supplies the descriptive text shared with the
 * Currency divide. The row-by-row override always throws the exception built by
 * ExceptionHelper.InvalidOperation, so this class contributes only the signature, text and query
 * operator name.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class RealDivideOperator : RowMethod<double>, IInsertExpression, IPublicMethod {
        public RealDivideOperator() : 
            base("/", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real)) { }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result) {
            // This path never divides. Any caller that evaluates it row by row gets the exception.
            throw ExceptionHelper.InvalidOperation("Method implemented in C++ - use queries instead");
        }

        public override string Description { get { return Resources.DivideOperator_Description; } }
        public override string DisplayName { get { return Resources.DivideOperator_DisplayName; } }
        public override string Section { get { return Sections.Operators; } }

        public string ExpressionString { get { return Name; } }

        public int InsertionPoint  { get { return 0; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
