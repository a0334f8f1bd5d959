using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Implemented by data axises that constraints the expression data types.
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface ISupportedDataTypeConstraint
	{	
		///<summary>
		/// Returns true if the given data type is supported.
		/// This method should not be called more times for the same data type.
		/// </summary>
		bool IsSupportedDataType(DataType dataType);
	}
}
