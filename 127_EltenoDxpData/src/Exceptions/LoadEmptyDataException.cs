using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares error occurring when an analytic model become completely empty after reloading i.e. all tables and columns have been removed presumably because of absence of items,
	/// The analytic model is severely incapable of supporting visualizations and producing calculations. No visualizations or calculations can be done on the model.
	/// This exception is thrown to indicate that the data is empty i.e. loaded as DataTable with no column.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class LoadEmptyDataException : DataException
	{
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public LoadEmptyDataException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LoadEmptyDataException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public LoadEmptyDataException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LoadEmptyDataException"/> class.
		/// </summary>
		public LoadEmptyDataException()
		{
		}

		/// <summary>
		/// Required for deserialization; this type has no fields of its own.
		/// </summary>
		private LoadEmptyDataException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
