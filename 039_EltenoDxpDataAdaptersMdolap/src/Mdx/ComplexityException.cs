/*
 * Exception type with the three usual constructors, plus the private serialization constructor
 * that a [Serializable] exception needs to be rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	[Serializable]
	public sealed class ComplexityException : Exception
	{
		public ComplexityException()
		{
		}

		public ComplexityException(string message) : base(message)
		{
		}

		public ComplexityException(string message, Exception innerException) : base(message, innerException)
		{
		}

		private ComplexityException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
