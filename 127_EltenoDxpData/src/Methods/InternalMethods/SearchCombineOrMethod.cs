/*
 * Declares a row-based internal method, _InternalSearchCombineOr, that takes two columns of the
 * given types and returns an integer. Both types are kept so the operator name encodes them: for
 * types named X and Y it is $SearchCombOr$X$Y.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Methods.InternalMethods {
    [DoNotUseOutsideAssembly]
    internal class SearchCombineOrMethod : NcfeMethodBase {
        private readonly DataType inputType1;
        private readonly DataType inputType2;
        public SearchCombineOrMethod(DataType input1, DataType input2)
            : base("_InternalSearchCombineOr", DataType.Integer, Computations.CalculationType.Columns(input1, input2)) {
            inputType1 = input1;
            inputType2 = input2;
        }
        public override bool RowBased {
            get { return true; }
        }
        internal override string QueryOperatorName {
            get { return "$SearchCombOr$" + inputType1.Name + "$" + inputType2.Name; }
        }
    }
}
