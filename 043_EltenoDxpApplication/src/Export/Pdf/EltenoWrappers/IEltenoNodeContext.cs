/*
 * Generic lookups for a node: find an ancestor of a given reference type, or obtain a service of
 * that type.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Internal.INodeContext
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoNodeContext
	{
		T GetAncestor<T>() where T : class;
		T GetService<T>() where T : class;

	}
}
