namespace Elteno.Dxp.Framework.ApplicationModel
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Internal;

/// <summary>
/// Prompt was canceled by the user. The analysis process itself is still in a consistent state and is still runnable.
/// </summary>
/// <remarks>
/// Thrown by Step Interpreter if it gets canceled because of data value selection prompt request.
/// </remarks>
/// <since>2.0</since>
/// <version>2.0</version>
[Serializable]
[ApiVersion("2.0")]
public sealed class PromptCanceledException : CanceledException
    {
        /// <summary>
        /// Creates an instance of a <see cref="PromptCanceledException"/> exception.
        /// </summary>
        /// <since>2.0</since>
        /// <version>2.0</version>
        [ApiVersion("2.0")]
        public PromptCanceledException() : base()
        {
        }

        /// <summary>
        /// Creates an instance of a <see cref="PromptCanceledException"/> exception.
        /// </summary>
        /// <param name="message">The Error Message.</param>
        /// <since>2.0</since>
        /// <version>2.0</version>
        [ApiVersion("2.0")]
        public PromptCanceledException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates an instance of a <see cref="PromptCanceledException"/> exception.
        /// </summary>
        /// <param name="message">The Error Message.</param>
        /// <param name="innerException">The Inner Exception.</param>
        /// <since>2.0</since>
        /// <version>2.0</version>
        [ApiVersion("2.0")]
        public PromptCanceledException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates an instance of a <see cref="PromptCanceledException"/> exception.
        /// </summary>
        /// <param name="info">The serialization info object that holds the information.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        private PromptCanceledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
