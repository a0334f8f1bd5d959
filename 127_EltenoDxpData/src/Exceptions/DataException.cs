using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares general error occurring while communicating, processing or executing a
	/// request for analytic data.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	public class DataException : Exception, ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataException"/> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		[DoNotUseOutsideAssembly]
		internal DataException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataException"/> class with a specified
		/// error message and a reference to the inner exception that is the cause of this
		/// exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		[DoNotUseOutsideAssembly]
		internal DataException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataException"/> class with serialized data.
		/// </summary>
		/// <param name="serializationInfo">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="streamingContext">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The class name is null or <see cref="System.Exception.HResult"/> is zero (0).</exception>
		/// <exception cref="System.Runtime.Serialization.SerializationException">The class name is <see langword="null"/> or <see cref="System.Exception.HResult"/> is zero (0).</exception>
		[DoNotUseOutsideAssembly]
		internal DataException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
		}

		#region ISerializable Members

		/// <summary>
		/// Sets the System.Runtime.Serialization.SerializationInfo with information about the exception.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is a null reference.
		///   </exception><PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1"
		///     Flags="SerializationFormatter"/>
		///   </PermissionSet>
		[ApiVersion("2.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Adds nothing to the base; an override here keeps the public serialization entry
			// point on this type, and subclasses that store extra fields must call it so the
			// message, inner exception and stack trace are still written.
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
