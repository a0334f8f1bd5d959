using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// Provides a help keyword.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IDxpHelpProvider
	{
		/// <summary>
		/// Gets the help keyword.
		/// </summary>
		string GetHelpKeyword();
	}
}
