/*
 * Describes the MinStack or MaxStack method, chosen by the min flag. It takes a Real argument
 * followed by multiple Integer arguments, returns Real, and is not row-based.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Visuals {
	[DoNotUseOutsideAssembly]
	internal sealed class StackMethod : NcfeMethodBase {
		public StackMethod(bool min)
				: base( min ? "MinStack" : "MaxStack",
					DataType.Real,
					new ImmutableList<CalculationType>( DataType.Real.CalculationType, DataType.Integer.MultipleArgumentsCalculationType ) ) {
		}

		public override bool RowBased {
			get { return false; }
		}

		internal override string QueryOperatorName {
			// With min true and a Real first argument, the name is "MinStack", then "$", then the
			// Real type's Name.
			get { return Name + "$" + ArgumentTypes[ 0 ].DataType.Name; }
		}
	}
}
