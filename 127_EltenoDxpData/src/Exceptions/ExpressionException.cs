using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares error occurring during expression handling. This could include errors occurring when assigning an
	/// expression string or failure in parsing the grammar of an expression.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	public class ExpressionException : DataException, ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionException"/> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ExpressionException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		internal ExpressionException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionException"/> class with a specified
		/// error message and a reference to the inner exception that is the cause of this
		/// exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		internal ExpressionException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionException"/> class with serialized data.
		/// </summary>
		/// <param name="serializationInfo">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="streamingContext">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The class name is null or <see cref="System.Exception.HResult"/> is zero (0).</exception>
		/// <exception cref="System.Runtime.Serialization.SerializationException">The class name is <see langword="null"/> or <see cref="System.Exception.HResult"/> is zero (0).</exception>
		[ApiVersion("2.0")]
		protected ExpressionException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
		}

		#region ISerializable Members

		/// <summary>
		/// Sets the System.Runtime.Serialization.SerializationInfo with information about the exception.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The <paramref name="info"/> parameter is a null reference.
		///   </exception><PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1"
		///     Flags="SerializationFormatter"/>
		///   </PermissionSet>
		[ApiVersion("2.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Delegates entirely to the base; derived types such as the parse and type exceptions
			// add their own fields before or after this call.
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
