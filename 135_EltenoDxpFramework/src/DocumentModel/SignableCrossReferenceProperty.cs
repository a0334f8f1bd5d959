using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A signable snapshot of the state of a <see cref="UndoableCrossReferenceProperty{T}" />.
    /// </summary>
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    internal class SignableCrossReferenceProperty : SignableNode
    {
        /// <summary>
        /// DocumentNodeId of the referenced <see cref="DocumentNode" />.
        /// </summary>
        private readonly Guid? referencedDocumentNodeId;

        /// <summary>
        /// Creates a new signable snapshot of the state of a <see cref="UndoableCrossReferenceProperty{T}" />.
        /// </summary>
        /// <param name="referencedDocumentNodeId">DocumentNodeId of the referenced <see cref="DocumentNode" />.</param>
        public SignableCrossReferenceProperty(Guid? referencedDocumentNodeId)
        {
            this.referencedDocumentNodeId = referencedDocumentNodeId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignableCrossReferenceProperty"/> class.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The streaming context.</param>
        public SignableCrossReferenceProperty(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must match the one used in GetObjectData.
            this.referencedDocumentNodeId = info.GetValue<Guid?>("ReferencedDocumentNodeId");
        }

        /// <summary>
        /// GetObjectData.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ReferencedDocumentNodeId", this.referencedDocumentNodeId);
        }

        /// <summary>
        /// DocumentNodeId of the referenced <see cref="DocumentNode"/>, if any, null otherwise.
        /// </summary>
        public Guid? ReferencedDocumentNodeId
        {
            get
            {
                return this.referencedDocumentNodeId;
            }
        }

        protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
        {
			//Verify type equality.
			SignableCrossReferenceProperty signedConcrete = signedSignable as SignableCrossReferenceProperty;
            if (signedConcrete == null)
            {
                context.AddTypeError(this, signedSignable);
                return;
            }

            //Verify contained value
            using (context.NewFrame("referencedDocumentNodeId", typeof(Guid)))
            {
                // An unset current reference passes whatever was signed, so clearing a reference
                // is not reported.
                if (!this.referencedDocumentNodeId.HasValue)
                {
                    return;
                }

                // A reference set now that was empty at signing counts as a missing reference.
                if (!signedConcrete.referencedDocumentNodeId.HasValue)
                {
                    context.AddError(InconsistentReason.MissingReference, "");
                    return;
                }

                // Two set references that differ are reported as unequal values.
                if (this.referencedDocumentNodeId.Value != signedConcrete.referencedDocumentNodeId.Value)
                {
                    context.AddError(InconsistentReason.EqualsDiffer, "");
                }
            }
        }
    }
}
