using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A signable snapshot of the state of an <see cref="UndoableCrossReferenceList{T}" />.
    /// </summary>
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    internal class SignableCrossReferenceList : SignableNode
    {
        /// <summary>
        /// The ids of the referenced <see cref="DocumentNode">DocumentNodes</see>.
        /// </summary>
        private readonly ImmutableList<Guid> references;

        //ImmutableList is a good choice as it is serializable and cheap to copy.

        /// <summary>
        /// Creates a new list of <see cref="DocumentNode">DocumentNodes</see> .
        /// </summary>
        /// <param name="references">The document node ids to include in cross-reference list.</param>
        public SignableCrossReferenceList(ImmutableList<Guid> references)
        {
            // The list is stored as given and not copied.
            this.references = references;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SignableCrossReferenceList"/> class.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The streaming context.</param>
        public SignableCrossReferenceList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must stay equal to the one written in GetObjectData, or deserialization
            // fails.
            this.references = info.GetValue<ImmutableList<Guid>>("References");
        }

        /// <summary>
        /// GetObjectData.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("References", this.references);
        }

        protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
        {
			//Verify type equality.
			SignableCrossReferenceList signedConcrete = signedSignable as SignableCrossReferenceList;
            // A signed snapshot of any other type is recorded as a type error, and the entries are
            // not compared.
            if (signedConcrete == null)
            {
                context.AddTypeError(this, signedSignable);
                return;
            }

            //Verify list entries
            using (context.NewFrame("references", this.references.GetType()))
            {
                // j only moves forward through the signed list. Each current reference must
                // therefore appear in the signed list in the same relative order, and the signed
                // list may hold extra entries. For example, current [A,C] passes against signed
                // [A,B,C], while [C,A] fails.
                int j = 0;
                for (int i = 0; i < this.references.Count; i++)
                {
                    Guid reference = this.references[i];
                    while (j < signedConcrete.references.Count && reference != signedConcrete.references[j])
                    {
                        j++;
                    }
                    // Running past the end means the reference is missing or out of order. Only
                    // the first such failure is reported.
                    if (j == signedConcrete.references.Count)
                    {
                        context.AddError(InconsistentReason.MissingReference, "");
                        return;
                    }
                    // A matched signed entry is used once, so a duplicate reference needs its own
                    // duplicate in the signed list.
                    j++;
                }
            }
        }

        /// <summary>
        /// Creates a signable list from a UndoableCrossReferenceList
        /// </summary>
        /// <param name="list">The referenced nodes.</param>
        /// <returns>A signable list.</returns>
        public static SignableCrossReferenceList Create<T>(UndoableCrossReferenceList<T> list) where T : DocumentNode
        {
            // Only the node ids are captured, in list order, because the order check in
            // VerifyConsistencyCore depends on it.
            return new SignableCrossReferenceList(new ImmutableList<Guid>(list.Select(referencedNode => referencedNode.DocumentNodeId)));
        }
    }
}
