namespace Elteno.Dxp.Framework.ApplicationModel
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Prompt was timed out. The analysis process itself is still in a consistent state and is still runnable.
    /// </summary>
    /// <remarks>
    /// Thrown by Step Interpreter if it gets canceled because of data value selection prompt request.
    /// </remarks>
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal sealed class PromptTimeoutException : CanceledException
    {
        /// <summary>
        /// Creates an instance of a <see cref="PromptTimeoutException"/> exception.
        /// </summary>
        public PromptTimeoutException() : base()
        {
        }

        /// <summary>
        /// Creates an instance of a <see cref="PromptTimeoutException"/> exception.
        /// </summary>
        /// <param name="message">The Error Message.</param>
        public PromptTimeoutException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates an instance of a <see cref="PromptTimeoutException"/> exception.
        /// </summary>
        /// <param name="message">The Error Message.</param>
        /// <param name="innerException">The Inner Exception.</param>
        public PromptTimeoutException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates an instance of a <see cref="PromptTimeoutException"/> exception.
        /// </summary>
        /// <param name="info">The serialization info object that holds the information.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        private PromptTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
