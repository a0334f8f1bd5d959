using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Represents an exception that indicates that an operation was canceled
	/// </summary>
	[Serializable]
	[Elteno.Dxp.Internal.ApiVersion("2.0")]
	public abstract class CanceledException : Exception
	{
		/// <summary>
		/// For internal use.
		/// </summary>
		[Elteno.Dxp.Internal.Protected]
		internal CanceledException()
		{
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		/// <param name="message">The message</param>
		[Elteno.Dxp.Internal.Protected]
		internal CanceledException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		/// <param name="message">The message</param>
		/// <param name="innerException">The inner exception</param>
		[Elteno.Dxp.Internal.Protected]
		internal CanceledException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		/// <param name="info">The serialization info</param>
		/// <param name="context">The streaming context</param>
		[Elteno.Dxp.Internal.Protected]
		internal CanceledException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
