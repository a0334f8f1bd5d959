using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Represents an error indicating that a view handle does not support streaming.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class StreamingNotSupportedViewHandleError : InternalViewHandleError
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StreamingNotSupportedViewHandleError"/> class with a message.
		/// </summary>
		/// <param name="message">The message.</param>
		public StreamingNotSupportedViewHandleError(string message)
			: base(message, string.Empty)
		{
		}
	}
}
