using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents error conditions that occurs in Elteno DataAdapters, and when hiding the underlying adapter error is not
    /// acceptable.
    /// </summary>
    [Serializable]
    [DataAccessApi]
    public class DataAdapterException : Exception
    {
        /// <summary>
        /// Rebuilt from the exception message by the serialization constructor.
        /// </summary>
        private readonly DataAdapterError error;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class. 
        /// </summary>
        public DataAdapterException()
            : this(CreateUnknownExternalError(String.Empty, null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class. 
        /// </summary>
        public DataAdapterException(string message, Exception innerException)
            : this(CreateUnknownExternalError(message, innerException), innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="innerException">The inner exception.</param>
        public DataAdapterException(DataAdapterError error, Exception innerException)
            : base(error.GetDetailedError(), innerException)
        {
            this.error = error;
            // Short display message becomes the user-facing text, while the exception message
            // carries full details.
            ExceptionHelper.SetUserMessage(this, error.GetShortDisplayMessage(), true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class with a specified error message. 
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public DataAdapterException(string message)
            : this(CreateUnknownExternalError(message, null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class with a specified error.
        /// </summary>
        /// <param name="error">A <see cref="DataAdapterError"/> representing the underlying error object.</param>
        public DataAdapterException(DataAdapterError error) : base(error.GetDetailedError())
        {
            this.error = error;
            ExceptionHelper.SetUserMessage(this, error.GetShortDisplayMessage(), true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class with
        /// serialized data. 
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param> 
        protected DataAdapterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.error = CreateUnknownExternalError(this.Message, null);
        }

        /// <summary>
        /// Gets a <see cref="DataAdapterError"/> object that describes the underlying error.
        /// </summary>
        public DataAdapterError Error
        {
            get
            {
                return error;
            }
        }

        /// <summary>
        /// Converts the exception to a string.
        /// </summary>
        public override string ToString()
        {
            // Returns only the error details, without the stack trace or inner exception that
            // Exception.ToString would include.
            return this.error.GetDetailedError();
        }

        private static DataAdapterError CreateUnknownExternalError(string message, Exception innerException)
        {
            return innerException == null
                ? DataAdapterMethodError.CreateUnknownExternalError(message)
                : DataAdapterMethodError.CreateUnknownExternalError(message + Environment.NewLine + innerException);
        }
    }
}
