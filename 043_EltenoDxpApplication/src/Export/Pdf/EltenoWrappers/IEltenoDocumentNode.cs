/*
 * Document node that can look up its own ancestors and services, and also exposes the node context
 * it belongs to.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document.DocumentNode
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoDocumentNode : IEltenoNodeContext
	{
		IEltenoNodeContext Context
		{
			get;
		}
	}

}
