using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Commands
{
	/// <summary>
	/// Thrown when undoing the commands of a failed or cancelled transaction fails. The inner
	/// exception is the failure of the rollback; <see cref="OriginalException"/> is the failure
	/// that made the transaction roll back, when there was one.
	/// </summary>
	[Serializable]
	internal sealed class RollbackException : Exception
	{
		/// <summary>
		/// Creates the exception for a failed rollback.
		/// </summary>
		/// <param name="rollbackException">The failure of the rollback.</param>
		public RollbackException(Exception rollbackException)
			: base("The transaction could not be rolled back: " + rollbackException.Message, rollbackException)
		{
		}

		/// <summary>
		/// Creates the exception for a rollback that failed after the transaction itself failed.
		/// </summary>
		/// <param name="originalException">The failure that made the transaction roll back.</param>
		/// <param name="rollbackException">The failure of the rollback.</param>
		public RollbackException(Exception originalException, Exception rollbackException)
			: this(rollbackException)
		{
			OriginalException = originalException;
		}

		private RollbackException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Gets the failure that made the transaction roll back, or null.
		/// </summary>
		public Exception OriginalException { get; }
	}
}
