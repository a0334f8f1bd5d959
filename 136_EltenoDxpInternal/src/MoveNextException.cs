using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Thrown by an enumerator's MoveNext when one element failed but the enumeration can go on
	/// with the next one.
	/// </summary>
	[Serializable]
	internal class MoveNextException : Exception
	{
		public MoveNextException()
		{
		}

		public MoveNextException(string message) : base(message)
		{
		}

		public MoveNextException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected MoveNextException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
