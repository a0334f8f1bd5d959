using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares error occurring when a resource could not be reloaded and still keep the loaded analytic data in
	/// the analytic model. This exception is thrown to indicate that the previously retrieved data should be used even though
	/// the reload operation failed i.e. keeping the DataTable.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class KeepExistingDataException : DataException
	{
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public KeepExistingDataException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KeepExistingDataException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public KeepExistingDataException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KeepExistingDataException"/> class.
		/// </summary>
		public KeepExistingDataException()
		{
		}

		/// <summary>
		/// Required for deserialization; this type has no extra state.
		/// </summary>
		private KeepExistingDataException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
