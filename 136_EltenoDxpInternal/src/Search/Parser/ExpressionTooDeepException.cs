namespace Elteno.Dxp.Internal.Search.Parser
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// The exception for a search expression that is nested too deeply.
	/// </summary>
	[Serializable]
	internal sealed class ExpressionTooDeepException : Exception
	{
		/// <summary>
		/// Means to create a new instance of the <see cref="ExpressionTooDeepException"/> exception.
		/// </summary>
		public ExpressionTooDeepException()
		{
		}

		/// <summary>
		/// Means to create a new instance of the <see cref="ExpressionTooDeepException"/> exception
		/// with a specific message.
		/// </summary>
		/// <param name="message">the specific message for the exception</param>
		public ExpressionTooDeepException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Means to create a new instance of the <see cref="ExpressionTooDeepException"/> exception
		/// with a specific message and a specific internal exception.
		/// </summary>
		/// <param name="message">the specific message for the exception</param>
		/// <param name="innerException">the internal exception</param>
		public ExpressionTooDeepException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Means to create a new instance of the <see cref="ExpressionTooDeepException"/> exception
		/// from serialized data.
		/// </summary>
		/// <param name="serializationInfo">The serialization info.</param>
		/// <param name="streamingContext">The streaming context.</param>
		private ExpressionTooDeepException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
