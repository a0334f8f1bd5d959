using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares error occurring while processing and loading a file or a set of data into an analytic model.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	public sealed class ImportException : DataException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImportException"/> class with a specified error message and a reference to the inner exception that is the cause of this
		/// exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		[ApiVersion("2.0")]
		public ImportException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		[ApiVersion("2.0")]
		public ImportException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportException"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public ImportException()
		{
		}

		/// <summary>
		/// When the inner exception has no validation results the caller's message is used
		/// unchanged; otherwise it becomes the intro line above one localized line per result.
		/// </summary>
		internal ImportException(string message, InformationModelException e)
			: base(e.ValidationResults.Length == 0 ? message : e.BuildValidationMessage(message), e)
		{
		}

		private ImportException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
