using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// This is an internal class
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum TransformationType
	{
		/// <summary>
		/// Distinct and Pivot are the two kinds of transformation.
		/// </summary>
		Distinct,
		Pivot
	}
}
