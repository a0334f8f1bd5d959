using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// CommandLine Exception, any unexpected error or warning from CommandLine will cause this exception to be thrown by the CommandLine API.
	/// </summary>
	[Serializable]
	internal class CommandLineParseException : Exception
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public CommandLineParseException()
			: base(string.Empty)
		{
		}
		/// <summary>
		/// Constructor with message
		/// </summary>
		public CommandLineParseException(string message) : base(message)
		{

		}

		/// <summary>
		/// Constructor with message and exception to enable cascading of messages
		/// </summary>
		public CommandLineParseException(string message, Exception innerException)
			: base(message, innerException)
		{

		}

		/// <summary>
		/// Serialization constructor used by the CLR
		/// </summary>
		protected CommandLineParseException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}
}
