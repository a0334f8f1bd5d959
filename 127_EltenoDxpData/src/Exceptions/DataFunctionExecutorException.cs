using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares errors occurring during UDF script execution using an <see cref="Elteno.Dxp.Data.Daldatro.DataFunctionExecutor"/>.
	/// </summary>
	[Serializable]
	[ApiVersion("3.1.0")]
	public sealed class DataFunctionExecutorException : DataException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataFunctionExecutorException"/> class.
		/// </summary>
		internal DataFunctionExecutorException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataFunctionExecutorException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		internal DataFunctionExecutorException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataFunctionExecutorException"/> class with a specified
		/// error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		internal DataFunctionExecutorException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataFunctionExecutorException"/> class with a specified
		/// inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		internal DataFunctionExecutorException(Exception innerException) : base("Exception thrown during function execution", innerException)
		{
		}

		/// <summary>
		/// Private because the class is sealed; the runtime finds this constructor by reflection
		/// when deserializing, so removing it makes deserialization throw.
		/// </summary>
		private DataFunctionExecutorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#region ISerializable Members

		/// <summary>
		/// Sets the <see cref="SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The <paramref name="info"/> parameter is a null reference.
		///   </exception><PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1"
		///     Flags="SerializationFormatter"/>
		///   </PermissionSet>
		[ApiVersion("3.1.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Adds no fields of its own, so the base writes all the state that the private
			// serialization constructor reads back.
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
