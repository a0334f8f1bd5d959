using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Services
{
    /// <summary>
    /// An exception class that can be thrown when OCSP validation fails.
    /// </summary>
    [Serializable]
    [EltenoInternal]
    public class OcspValidationException : Exception, ISerializable
    {
        /// <summary>
        /// Being private, this cannot be called from outside, so callers must always pass a
        /// message.
        /// </summary>
        private OcspValidationException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="OcspValidationException"/>
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        public OcspValidationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="OcspValidationException"/>
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public OcspValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="OcspValidationException"/>
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="chainStatusFlags">The chain status flags</param>
        public OcspValidationException(string message, X509ChainStatusFlags chainStatusFlags)
            : base(message)
        {
            // RevocationTime stays null here, and ChainStatusFlags is null only when a constructor
            // without flags was used.
            ChainStatusFlags = chainStatusFlags;
        }

        /// <summary>
        /// Creates a new instance of <see cref="OcspValidationException"/>
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="chainStatusFlags">The chain status flags</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public OcspValidationException(string message, X509ChainStatusFlags chainStatusFlags, Exception innerException)
            : base(message, innerException)
        {
            ChainStatusFlags = chainStatusFlags;
        }

        /// <summary>
        /// Creates a new instance of <see cref="OcspValidationException"/>
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="chainStatusFlags">The chain status flags.</param>
        /// <param name="revocationTime">The revocation time</param>
        public OcspValidationException(string message, X509ChainStatusFlags chainStatusFlags, DateTime revocationTime)
            : base(message)
        {
            ChainStatusFlags = chainStatusFlags;
            // This is the only constructor that sets RevocationTime; every other one leaves it
            // null.
            RevocationTime = revocationTime;
        }

        /// <summary>
        /// Gets the chain status flags from the OCSP validation result.
        /// </summary>
        public X509ChainStatusFlags? ChainStatusFlags { get; }
        
        /// <summary>
        /// Gets the revocation time from the OCSP validation result.
        /// </summary>
        public DateTime? RevocationTime { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="OcspValidationException"/> class.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        protected OcspValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // GetValue throws SerializationException when a key is absent, so data saved without
            // these two entries cannot be restored.
            ChainStatusFlags = (X509ChainStatusFlags?)info.GetValue(nameof(ChainStatusFlags), typeof(X509ChainStatusFlags?));
            RevocationTime = (DateTime?)info.GetValue(nameof(RevocationTime), typeof(DateTime?));
        }

        /// <summary>
        /// Initializes the parameter info based on the context.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The unqualified call binds to the inherited public Exception.GetObjectData, not to
            // this explicit interface method, so it does not recurse. It stores the message, inner
            // exception and other base state, which the base serialization constructor reads back.
            GetObjectData(info, context);
            
            // These keys must match the ones read in the serialization constructor. Both values
            // are written as nullable, so a property that no constructor set is stored as null and
            // restored as null.
            info.AddValue(nameof(ChainStatusFlags), ChainStatusFlags);
            info.AddValue(nameof(RevocationTime), RevocationTime);
        }
    }
}
