/*
 * Text view of a type identifier (description, display name and name), plus the underlying
 * identifier as an untyped object.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Wrapper TypeIdentifier
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoTypeIdentifier
	{
		string Description
		{
			get;
		}

		string DisplayName
		{
			get;
		}

		string Name
		{
			get;
		}

		object TypeIdentifier
		{
			get;
		}
	}
}
