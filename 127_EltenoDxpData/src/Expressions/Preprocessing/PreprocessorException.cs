/*
 * Signals preprocessing failures as an ExpressionParseException subtype, so handlers for that type
 * also catch it; the private constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Exceptions;
namespace Elteno.Dxp.Data.Expressions.Preprocessing
{
	[Serializable]
	internal sealed class PreprocessorException : ExpressionParseException
	{
		internal PreprocessorException(string message)
			: base(message)
		{
		}

		private PreprocessorException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
