using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Methods.InternalMethods {
	/// <summary>
	/// Internal row based method that computes an integer group key from its integer arguments.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GroupByArbIntMethod : NcfeMethodBase {

		/// <summary>
		/// This method constructor is used for generate the method definition.
		/// </summary>
		public GroupByArbIntMethod()
			: base("_InternalGroupByArbInt", DataType.Integer, new ImmutableList<CalculationType>(DataType.Integer.CalculationType, DataType.Integer.MultipleArgumentsCalculationType)) { }

		///<inheritdoc/>
		public override bool RowBased {
			// Row based, so one group key is produced for each row.
			get { return true; }
		}

		///<inheritdoc/>
		internal override string QueryOperatorName {
			get { return Name; }
		}
	}
}
