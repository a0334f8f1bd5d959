using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// The exception that is thrown when there is a failure reading from a file.
	/// </summary>
    [EltenoInternal]
    [Serializable]
	public sealed class FileReadException : Exception
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="FileReadException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public FileReadException(string message)
            : base(message)
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="FileReadException"/> class.
		/// </summary>
        public FileReadException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileReadException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public FileReadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Required by ISerializable so the exception can be rebuilt from serialized data. It is
		/// private because the class is sealed, and base restores the message and inner exception.
		/// </summary>
		private FileReadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
