/*
 * Declares a row-based internal method named NodeId that returns an Integer per row and is passed
 * to queries under the same operator name.
 */
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Methods.InternalMethods {
	[DoNotUseOutsideAssembly]
	internal class NodeIdMethod : NcfeMethodBase {
		/// <summary>
		/// The arguments are one Undefined-typed value followed by any number of further
		/// Undefined-typed values, so any column types are accepted.
		/// </summary>
		public NodeIdMethod(): 
			base(
			"NodeId", 
			DataType.Integer, 
			new ImmutableList<CalculationType>(DataType.Undefined.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType)) {
		}

		///<inheritdoc/>
		public override bool RowBased {
			get { return true; }
		}
	
		///<inheritdoc/>
		internal override string QueryOperatorName {
			get { return Name; }
		}
	}
	
}
