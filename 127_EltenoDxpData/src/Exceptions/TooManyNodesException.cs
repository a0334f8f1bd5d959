using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that declares error occurring when a retrieved dataset is too complex and extensive for the application i.e. the memory consumption of the retrieved analytic data is too high. This state is likely to occur when there are too many calculation dependencies on table, too many distinct after joins, too many distinct after grouping or too large datasets after join. Processing time and memory required for a solution grow exponentially in these cases.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class TooManyNodesException : DataException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TooManyNodesException"/> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal TooManyNodesException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TooManyNodesException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		[DoNotUseOutsideAssembly]
		internal TooManyNodesException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TooManyNodesException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		[DoNotUseOutsideAssembly]
		internal TooManyNodesException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Private because the class is sealed; the runtime locates it by reflection during
		/// deserialization.
		/// </summary>
		private TooManyNodesException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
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
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Nothing beyond the base state is written, matching the serialization constructor,
			// which reads nothing extra.
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
