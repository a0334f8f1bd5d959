using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Insights
{
    /// <summary>
    /// The exception that is thrown if the insight engine process terminates unexpectedly.
    /// </summary>
    [Serializable]
    [EltenoInternal]
    public class InsightEngineTerminatedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InsightEngineTerminatedException" /> class.
        /// </summary>
        public InsightEngineTerminatedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InsightEngineTerminatedException" /> class.
        /// with the specified message.
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        public InsightEngineTerminatedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps an underlying failure as the inner exception.
        /// </summary>
        internal InsightEngineTerminatedException(string message, Exception internalException)
            : base(message, internalException)
        {
        }
    }
}
