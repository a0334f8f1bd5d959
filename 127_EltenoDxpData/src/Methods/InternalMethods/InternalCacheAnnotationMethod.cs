using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Methods.InternalMethods;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Methods.InternalMethods {
	/// <summary>
	/// This class can be used to cache the row-based annotations 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class InternalCacheAnnotationMethod : NcfeMethodBase {

		/// <summary>
		/// This method constructor is used for calculation result Annotations column. 
		/// </summary>
		public InternalCacheAnnotationMethod(DataType dataType):
			base("_InternalCacheAnnotationMethod", dataType, CalculationType.Columns(dataType)) {
		}

		///<inheritdoc/>
		public override bool RowBased {
			get { return true; }
		}

		///<inheritdoc/>
		internal override string QueryOperatorName {
			// The operator name is null, unlike the other methods here that return their name.
			get { return null; }
		}
	}

}
