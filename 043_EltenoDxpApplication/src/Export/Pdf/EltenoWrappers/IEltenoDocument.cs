using System.Collections.Generic;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document document that is used when used with an analysis project
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoDocument : IEltenoDocumentNode, IEltenoNodeContext
	{
		/// <summary>
		/// Page that is active in the client.
		/// </summary>
		IEltenoPage ActivePageReference
		{
			get;
		}

		/// <summary>
		/// Visual that is active in the client.
		/// </summary>
		IEltenoVisual ActiveVisualReference
		{
			get;
		}

		IEnumerable<IEltenoPage> Pages
		{
			get;
		}
	}
}
