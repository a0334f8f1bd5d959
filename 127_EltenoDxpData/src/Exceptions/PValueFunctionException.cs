using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares error occurring while performing analytic functions.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class PValueFunctionException : Exception, ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PValueFunctionException"/> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PValueFunctionException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PValueFunctionException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		[DoNotUseOutsideAssembly]
		internal PValueFunctionException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PValueFunctionException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		[DoNotUseOutsideAssembly]
		internal PValueFunctionException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Required so the runtime can rebuild the exception; there is no extra state to read.
		/// </summary>
		private PValueFunctionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#region ISerializable Members

		/// <summary>
		/// Resolves to the public Exception.GetObjectData, not back into this explicit member, so
		/// the call does not recurse.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info, context);
		}

		#endregion
	}
}
