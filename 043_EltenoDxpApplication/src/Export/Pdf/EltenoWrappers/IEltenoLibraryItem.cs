/*
 * Item stored in a library that exposes only its title as read-only text.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Data.Library.LibraryItem
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoLibraryItem
	{
		string Title
		{
			get;
		}
	}
}
