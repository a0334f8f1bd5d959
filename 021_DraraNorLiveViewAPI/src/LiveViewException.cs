using DraraNor.SB;
using System;
using System.Runtime.Serialization;

namespace DraraNor.LiveView.API
{
	/// <summary>
	///	Exception condition thrown by various parts of the LiveView API.
	/// </summary>
	/// <remarks>
	/// Clients should always check the code of the exception to see what kind of error
	/// condition resulted in a problem.
	/// </remarks>
    [Serializable()]
    public partial class LiveViewException : DraraNorException
    {
        private readonly LiveViewExceptionCode code;

        /// <summary>
        /// A special code for this exception.
        /// </summary>
        public LiveViewExceptionCode Code
        {
            get { return code; }
        }

        /// <summary>
        ///	Exception constructor with exception code and message.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="msg">Textual message.</param>
        public LiveViewException(LiveViewExceptionCode excode, String msg)
            : base(msg)
        {
            code = excode;
            ExceptionCode = excode;
        }

        /// <summary>
        ///	Exception constructor with exception code, message, and cause.  Allows for exception chaining.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="msg">Textual message.</param>
        /// <param name="cause">An exception serving as the root cause of this exception.</param>
        public LiveViewException(LiveViewExceptionCode excode, String msg, Exception cause)
            : base(msg, cause)
        {
            code = excode;
            ExceptionCode = excode;
        }

        /// <summary>
        /// Exception constructor with exception code, format message, and format params.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="msg">Message.</param>
        /// <param name="parms">Params for message.</param>
        public LiveViewException(LiveViewExceptionCode excode, String msg, params object[] parms) :
            this(excode, String.Format(msg, parms))
        {
        }

        /// <summary>
        /// Exception constructor with exception code, cause, format message, and format params.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="cause">The causing exception.</param>
        /// <param name="msg">Message.</param>
        /// <param name="parms">Params for message.</param>
        public LiveViewException(LiveViewExceptionCode excode, Exception cause, String msg, params object[] parms) :
            this(excode, String.Format(msg, parms), cause)
        {
        }

        /// <summary>
        /// Constructor required for serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        protected LiveViewException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {

        }

        /// <summary>
        /// Converts a int exception code to a matching LiveViewException.
        /// </summary>
        /// <param name="exceptionCode"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        internal static LiveViewException MakeExceptionFromCode(int exceptionCode, string msg) {
            // Codes not defined in the enum fall back to UNEXPECTED rather than becoming an
            // undefined enum value.
            if (Enum.IsDefined(typeof(LiveViewExceptionCode), exceptionCode))
                return new LiveViewException((LiveViewExceptionCode) exceptionCode, msg);

            return new LiveViewException(LiveViewExceptionCode.UNEXPECTED, msg);
        }

        /// <summary>
        /// Get the complete message and code as a friendly string for this exception.
        /// </summary>
        public override string Message {
            get
            {
                // Prefixes every message with the code, so base.Message never appears without it.
                return string.Format("LiveView Exception Code: {0}, ", Code) + base.Message;
            }
        }
    }

    /// <summary>
    /// Exception type indicating a problem with a LiveView URI.
    /// </summary>
    [Serializable()]
    public class LiveViewURIException : LiveViewException
    {
        /// <summary>
        /// Exception constructor with exception code and message.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="msg">Textual message.</param>
        public LiveViewURIException(LiveViewExceptionCode excode, String msg)
            : base(excode, msg)
        {
        }

        /// <summary>
        ///	Exception constructor with exception code, message, and cause.  Allows for exception chaining.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="msg">Textual message.</param>
        /// <param name="cause">An exception serving as the root cause of this exception.</param>
        public LiveViewURIException(LiveViewExceptionCode excode, String msg, Exception cause)
            : base(excode, msg, cause)
        {
        }

        /// <summary>
        /// Exception constructor with exception code, format message, and format params.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="msg">Message.</param>
        /// <param name="parms">Params for message.</param>
        public LiveViewURIException(LiveViewExceptionCode excode, String msg, params object[] parms) :
            this(excode, String.Format(msg, parms))
        {
        }

        /// <summary>
        /// Exception constructor with exception code, cause, format message, and format params.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="cause">The causing exception.</param>
        /// <param name="msg">Message.</param>
        /// <param name="parms">Params for message.</param>
        public LiveViewURIException(LiveViewExceptionCode excode, Exception cause, String msg, params object[] parms) :
            this(excode, String.Format(msg, parms), cause)
        {
        }

        /// <summary>
        /// Constructor required for serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        protected LiveViewURIException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {

        }

    }


    ///  <summary>
    ///  LiveView HTTP problem encountered. All known HTTP error codes are covered, hopefully.
    ///  In addition, access to the underlying full HTTP response headers is available as well.
    ///  </summary>
    [Serializable]
    public class LiveViewHttpException : LiveViewException
    {
        /// <summary>
        /// Provide status code for the HTTP error encountered (e.g. opening an HTTP URI).
        /// </summary>
        public System.Net.HttpStatusCode HttpStatusCode { get; private set; }

        /// <summary>
        /// Provide status description for the HTTP error encountered.
        /// </summary>
        public string HttpStatusDescription { get; private set; }

        /// <summary>
        /// Exception constructor with exception code, message, status code, and status description.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="httpStatus">HTTP status code</param>
        /// <param name="httpDescription">HTTP status description text, if any</param>
        /// <param name="msg">Message</param>
        public LiveViewHttpException(LiveViewExceptionCode excode, System.Net.HttpStatusCode httpStatus, string httpDescription, String msg) : base(excode, msg)
        {
            // Keeps the raw status so callers can distinguish HTTP failures without parsing the
            // message.
            HttpStatusCode = httpStatus;
            HttpStatusDescription= httpDescription;
        }

        /// <summary>
        /// Exception constructor with exception code, HTTP status code, HTTP description, format message, and format params.
        /// </summary>
        /// <param name="excode">Exception code.</param>
        /// <param name="httpStatus">HTTP status code</param>
        /// <param name="httpDescription">HTTP status description text, if any</param>
        /// <param name="msg">Message.</param>
        /// <param name="parms">Params for message.</param>
        public LiveViewHttpException(LiveViewExceptionCode excode, System.Net.HttpStatusCode httpStatus, string httpDescription, String msg, params object[] parms) :
            this(excode, httpStatus, httpDescription, String.Format(msg, parms))
        {
        }

        /// <summary>
        /// Constructor required for serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        protected LiveViewHttpException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
        }

    }
}
