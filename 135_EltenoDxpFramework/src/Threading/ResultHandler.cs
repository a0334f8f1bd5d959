using System.ComponentModel.Design;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// A handler that which will be called after a completed request. Can by used by implementations as a callback.
	/// </summary>
	/// <param name="resultContainer">An interface for accessing the result.</param>
	internal delegate void ResultHandler(ResultContainer resultContainer);

	/// <summary>
	/// A handler that which will be called after a completed request. Can by used by implementations as a callback.
	/// </summary>
	/// <typeparam name="TOutput">The type of the output.</typeparam>
	/// <param name="resultContainer">An interface for accessing the result, and the type.</param>
	internal delegate void ResultHandler<TOutput>(ResultContainer<TOutput> resultContainer);
}
