using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Portfolio
{
    /// <summary>
    /// Represents an exception that is designed to be catched when using the Lists Manager.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal abstract class ListsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the ListsException class.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ListsException()
        {
            /* nothing */
        }

        /// <summary>
        /// Initializes a new instance of the ListsException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        [DoNotUseOutsideAssembly]
        internal ListsException(string message)
            : base(message)
        {
            /* nothing */
        }

        /// <summary>
        /// Initializes a new instance of the ListsException class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference 
        /// if no inner exception is specified.</param>
        [DoNotUseOutsideAssembly]
        internal ListsException(string message, Exception innerException)
            : base(message, innerException)
        {
            /* nothing */
        }

        #region Serializable support

        /// <summary>
        /// Initializes a new instance of the ListsException class with serialized data.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        [DoNotUseOutsideAssembly]
        internal ListsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            /* nothing */
        }

        /// <summary>
        /// Sets the SerializationInfo with information about the exception.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Adds no fields of its own; only the state of the base Exception is serialized. A
            // subclass that adds fields needs to override this and the serialization constructor
            // to keep them across serialization.
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
