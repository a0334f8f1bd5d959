using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception indicating an expression that is too deep.
	/// </summary>
	[Serializable]
	internal sealed class ExpressionTooDeepException : ExpressionException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionTooDeepException"/> class.
		/// </summary>
		public ExpressionTooDeepException()
		{
		}

		/// <summary>
		/// Required for deserialization; the parameterless constructor leaves the message to the
		/// base default.
		/// </summary>
		private ExpressionTooDeepException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
