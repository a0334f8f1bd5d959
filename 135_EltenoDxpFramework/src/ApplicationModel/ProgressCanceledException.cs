/*
 * Represents cancellation of a progress operation as a sealed CanceledException; its constructors
 * are internal, so code outside this assembly can catch it but not create it directly.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// Thrown to indicate that a progress operation was canceled.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    public sealed class ProgressCanceledException : CanceledException
    {
        internal ProgressCanceledException() : base()
        {
        }

        internal ProgressCanceledException(string message)
            : base(message)
        {
        }

        internal ProgressCanceledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization runs this constructor, which hands the stored state to the base
        /// constructor.
        /// </summary>
        private ProgressCanceledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
