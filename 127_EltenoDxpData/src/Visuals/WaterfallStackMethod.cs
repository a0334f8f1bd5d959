/*
 * Describes the MinWaterfallStack or MaxWaterfallStack method, chosen by the min flag. It takes a
 * Real argument followed by multiple Integer arguments, returns Real, and is not row-based.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Visuals {
	[DoNotUseOutsideAssembly]
	internal sealed class WaterfallStackMethod : NcfeMethodBase {
		public WaterfallStackMethod(bool min)
				: base( min ? "MinWaterfallStack" : "MaxWaterfallStack",
						DataType.Real,
						new ImmutableList<CalculationType>( DataType.Real.CalculationType, DataType.Integer.MultipleArgumentsCalculationType ) ) {
		}

		public override bool RowBased {
			get { return false; }
		}

		internal override string QueryOperatorName {
			// With min false and a Real first argument, the name is "MaxWaterfallStack", then "$",
			// then the Real type's Name.
			get { return Name + "$" + ArgumentTypes[ 0 ].DataType.Name; }
		}
	}
}
