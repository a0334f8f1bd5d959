using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using ExceptionHelper = Elteno.Dxp.Internal.Utilities.ExceptionHelper;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares the condition of an empty expression.
	/// </summary>
	[Serializable]
	internal sealed class ExpressionEmptyException : ExpressionParseException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionEmptyException"/> class.
		/// </summary>
		private ExpressionEmptyException() 
			: base("The expression is empty.")
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="ExpressionEmptyException"/> class with a message set for the user.
		/// </summary>
		/// <returns>The new instance.</returns>
		public static ExpressionEmptyException Create()
		{
			// The plain message is for diagnostics; the user message is attached separately from a
			// localized resource, which is why the constructor is private and Create is the only
			// way in.
			return ExceptionHelper.SetUserMessage(new ExpressionEmptyException(), Resources.Expression_EmptyExpression);
		}

		/// <summary>
		/// Needed by the runtime to deserialize; it reads nothing extra because this type adds no
		/// fields.
		/// </summary>
		private ExpressionEmptyException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
