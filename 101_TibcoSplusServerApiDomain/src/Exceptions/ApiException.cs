/*
 * Base for API exceptions that each name an ExceptionType, which is used to render the exception
 * as a small XML element. Subclasses supply GetExceptionType and pass their constructors through.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
    [Serializable]
    public abstract class ApiException : Exception
    {
        protected ApiException()
        {
        }

        protected ApiException(string message, Exception cause) : base(message, cause)
        {
        }

        protected ApiException(string message) : base(message)
        {
        }

        /// <summary>
        /// Takes the cause's message as its own.
        /// </summary>
        protected ApiException(Exception cause) : base(cause.Message, cause)
        {
        }

        /// <summary>
        /// Needed so the [Serializable] exception can be rebuilt from serialized data.
        /// </summary>
        protected ApiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private int GetOrdinal()
        {
            return (int) GetExceptionType();
        }

        /// <summary>
        /// Produces &lt;exception id="N"&gt;message&lt;/exception&gt;, where N is the numeric value
        /// of GetExceptionType().
        /// </summary>
        public string GetXml()
        {
            var sb = new System.Text.StringBuilder("<exception id=\"");
            sb.Append(GetOrdinal());
            sb.Append("\">");
            // The message is XML-escaped before it is appended.
            sb.Append(System.Security.SecurityElement.Escape(Message));
            sb.Append("</exception>");
            return sb.ToString();
        }

        public abstract ExceptionType GetExceptionType();
    }
}
