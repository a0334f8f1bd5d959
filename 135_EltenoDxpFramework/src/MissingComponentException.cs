using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework
{
	/// <summary>
	/// Thrown when a component that a type relies on, such as the extension base class of an
	/// extension, is missing or does not fit.
	/// </summary>
	[Serializable]
	internal sealed class MissingComponentException : Exception
	{
		/// <summary>
		/// Creates the exception with a message.
		/// </summary>
		/// <param name="message">What is missing.</param>
		public MissingComponentException(string message)
			: base(message)
		{
		}

		private MissingComponentException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
