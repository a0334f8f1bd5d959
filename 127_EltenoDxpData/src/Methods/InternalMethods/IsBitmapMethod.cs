using Elteno.Dxp.Internal;
using System;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Methods.InternalMethods {
	[DoNotUseOutsideAssembly]
	internal sealed class IsBitmapMethod : NcfeMethodBase {
		/// <summary>
		/// This method constructor is used for generate the method definition.
		/// </summary>
		public IsBitmapMethod() :
			base("_InternalIsBitmap", DataType.Boolean, CalculationType.Columns(DataType.Binary)) {
		}

		///<inheritdoc/>
		public override bool RowBased {
			get { return true; }
		}

		///<inheritdoc/>
		internal override string QueryOperatorName {
			// The query operator name differs from the method name "_InternalIsBitmap".
			get { return "IsBitmap"; }
		}
	}
}
