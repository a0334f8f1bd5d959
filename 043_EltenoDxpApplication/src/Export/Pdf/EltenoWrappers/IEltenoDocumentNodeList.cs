using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Document.DocumentNodeList&lt;T&gt;
	/// </summary>
	/// <typeparam name="T"></typeparam>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoDocumentNodeList<T>
	{
		/// <summary>
		/// Returns the node at the given zero based index.
		/// </summary>
		T this[int index] { get; }
	}
}
