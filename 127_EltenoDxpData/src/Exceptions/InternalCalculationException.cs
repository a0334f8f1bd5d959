using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that indicates an error in calculation code.
	/// This exception and its error message and stack trace should not be shown to the user.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class InternalCalculationException : Exception, ISerializable
	{
		/// <summary>
		/// The serialization key for the error field; the constructor and GetObjectData must both
		/// use it.
		/// </summary>
		private const string ErrorSerializationName = "InternalError";
		private readonly string error;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message"> The error message. </param>
		/// <param name="innerException"> The exception that caused this one. </param>
		public InternalCalculationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Creates an internal calculation exception, with a generic message and no internal error string.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal InternalCalculationException() : base("Internal calculation error.")
		{
		}

		[DoNotUseOutsideAssembly]
		internal InternalCalculationException(string error) : this()
		{
			// Set only through this constructor; per the property contract, pass only text fit for
			// the end user.
			this.error = error;
		}

		private InternalCalculationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			error = info.GetString(ErrorSerializationName);
		}

		/// <summary>
		/// Returns a dummy stack trace to avoid leaking internal information.
		/// </summary>
		public override string StackTrace
		{
			// Hides the real trace from anyone reading StackTrace; InternalStackTrace still
			// exposes base.StackTrace for diagnostics.
			get { return "Internal stack trace."; }
		}

		/// <summary>
		/// Gets this exception's inner error, if set.
		/// This property should only be set if it is safe to show to the end user.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string InternalError
		{
			get { return error; }
		}

		/// <summary>
		/// Gets the internal stack trace of this exception.
		/// </summary>
		internal string InternalStackTrace
		{
			get { return base.StackTrace; }
		}

		#region ISerializable Members

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Calls the public base GetObjectData, not this explicit implementation, so there is
			// no recursion; the error is added after the base data.
			this.GetObjectData(info, context);
			info.AddValue(ErrorSerializationName, error);
		}

		#endregion
	}
}
