/*
 * Registers a non-row-based method named "PlotNormalize" that returns Real and takes a Real
 * argument plus an Integer multiple-arguments argument; its query operator name adds "$" and the
 * Real type name to the method name.
 */
using System.Security.Permissions;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Visuals {
    [DoNotUseOutsideAssembly]
    internal sealed class NormalizeMethod : NcfeMethodBase {
        public NormalizeMethod() : base("PlotNormalize", DataType.Real, new ImmutableList<CalculationType>(new CalculationType[] {
			DataType.Real.CalculationType,
			DataType.Integer.MultipleArgumentsCalculationType
		})) {
        }

        /// <summary>
        /// False, so the method is not treated as computing each row on its own.
        /// </summary>
        public override bool RowBased => false;

        internal override string QueryOperatorName => Name + "$" + DataType.Real.Name;
    }
}
