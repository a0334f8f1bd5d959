using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// Exception thrown if the expression is too complex and causes stack overflow.
	/// </summary>
	[Serializable]
	internal class ExpressionTooDeepException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionTooDeepException"/> class.
		/// </summary>
		public ExpressionTooDeepException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionTooDeepException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public ExpressionTooDeepException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionTooDeepException"/> with a specified error message
		/// and a reference to the inner exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ExpressionTooDeepException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionTooDeepException"/> class with serialized data.
		/// </summary>
		/// <param name="serializationInfo">The System.Runtime.Serialization.SerializationInfo that holds the serialized
		/// object data about the exception being thrown.</param>
		/// <param name="streamingContext">The System.Runtime.Serialization.StreamingContext that contains contextual
		/// information about the source or destination.</param>
		public ExpressionTooDeepException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
