/*
 * Named data table that is also a document node, so it can resolve ancestors and services.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Data.DataTable
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoDataTable : IEltenoDocumentNode, IEltenoNodeContext
	{
		string Name
		{
			get;
		}
	}
}
