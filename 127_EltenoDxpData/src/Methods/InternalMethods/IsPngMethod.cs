/*
 * Declares a row-based internal method that takes one Binary column and returns a Boolean per row,
 * queried under the operator name IsPNG.
 */
using Elteno.Dxp.Internal;
using System;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Methods.InternalMethods {
	[DoNotUseOutsideAssembly]
	internal sealed class IsPngMethod : NcfeMethodBase {
		public IsPngMethod() :
			base("_InternalIsPng", DataType.Boolean, CalculationType.Columns(DataType.Binary)) {
		}

		///<inheritdoc/>
		public override bool RowBased {
			get { return true; }
		}

		///<inheritdoc/>
		internal override string QueryOperatorName {
			// The operator name differs from the method name.
			get { return "IsPNG"; }
		}
	}
}
