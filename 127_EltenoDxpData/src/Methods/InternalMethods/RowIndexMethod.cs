/*
 * Declares an internal method, _InternalRowIndex, that takes no arguments, returns an integer, is
 * not row-based and uses its own name as its query operator name.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Methods.InternalMethods {
    [DoNotUseOutsideAssembly]
    internal class RowIndexMethod : NcfeMethodBase {
        public RowIndexMethod()
            : base("_InternalRowIndex", DataType.Integer, ImmutableList<CalculationType>.Empty) {
        }
        public override bool RowBased {
            get { return false; }
        }
        internal override string QueryOperatorName {
            get { return Name; }
        }
    }
}
