using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	/// <summary>
	/// The mode of the library dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum Mode
	{
		/// <summary>
		/// NotSpecified is 0, the default of an unset mode.
		/// </summary>
		NotSpecified = 0,
		Open = 1,
		Search = 2,
		Save = 3
	}
}
