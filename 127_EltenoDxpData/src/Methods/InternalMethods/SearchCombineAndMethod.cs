/*
 * Declares a row-based internal method, _InternalSearchCombineAnd, that takes two columns of the
 * given types and returns an integer. Both types are kept so the operator name encodes them: for
 * types named X and Y it is $SearchCombAnd$X$Y.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Methods.InternalMethods {
    [DoNotUseOutsideAssembly]
    internal class SearchCombineAndMethod : NcfeMethodBase {
        private readonly DataType inputType1;
        private readonly DataType inputType2;
        public SearchCombineAndMethod(DataType input1, DataType input2)
            : base("_InternalSearchCombineAnd", DataType.Integer, Computations.CalculationType.Columns(input1, input2)) {
            inputType1 = input1;
            inputType2 = input2;
        }
        public override bool RowBased {
            get { return true; }
        }
        internal override string QueryOperatorName {
            get { return "$SearchCombAnd$" + inputType1.Name + "$" + inputType2.Name; }
        }
    }
}
