namespace Elteno.Dxp.Data.NameMappers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using Framework.DocumentModel;
    using Framework.ImmutableCollections;
    using Framework.Persistence;


    /// <summary>
    /// An isolated snapshot of <see cref="GenericNameMapper"/> instance. The snapshot is
    /// independent of the states of the source instance and related objects. 
    /// Used internally.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "A public nested class is as designed")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Auto-generated constructor")]
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    sealed class SignableGenericNameMapper : SignableNode
    {
        private readonly ImmutableDictionary<string, SignableMapperReference> mapperReferences;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignableGenericNameMapper"/> class.
        /// </summary>
        /// <param name="mapperReferences">An isolated copy of mapper references of the mapper being signed.</param>
        public SignableGenericNameMapper(ImmutableDictionary<string, SignableMapperReference> mapperReferences)
        {
            // The dictionary is immutable, so the snapshot cannot change after construction.
            this.mapperReferences = mapperReferences;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignableGenericNameMapper"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public SignableGenericNameMapper(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            mapperReferences = info.GetValue<ImmutableDictionary<string, SignableMapperReference>>("MapperReferences");
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed
        /// to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to
        /// populate with data.</param>
        /// <param name="context">The destination (see
        /// <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("MapperReferences", mapperReferences);
        }

        /// <summary>
        /// Verifies the consistency of this node, and its child nodes.
        /// </summary>
        /// <param name="context">The verification context that contains the non-generic verification data.</param>
        /// <param name="signedSignable">The node that the current node was signed by.</param>
        /// <param name="fileFormatVersion">The version of the file from which this object is read.</param>
        protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable,
            string fileFormatVersion)
        {
            var otherMapper = signedSignable as SignableGenericNameMapper;
            if (otherMapper == null)
            {
                context.AddTypeError(this, signedSignable);
                return;
            }

            // A count mismatch stops the comparison at once, so per-key errors are reported only
            // when both sides hold the same number of references.
            using (context.NewFrame("mapperReferences", mapperReferences.GetType()))
            {
                if (mapperReferences.Count != otherMapper.mapperReferences.Count)
                {
                    context.AddError(InconsistentReason.EqualsDiffer, string.Empty);
                    return;
                }

                foreach (KeyValuePair<string, SignableMapperReference> kvp in mapperReferences)
                {
                    string reference = kvp.Key;
                    SignableMapperReference signableMapperReference = kvp.Value;

                    SignableMapperReference otherSignableMapperReference;
                    // A missing key is recorded and the loop goes on, so every absent reference is
                    // reported, not just the first.
                    if (!otherMapper.mapperReferences.TryGetValue(reference, out otherSignableMapperReference))
                    {
                        context.AddError(InconsistentReason.MissingField,
                            "Could not find " + reference);
                        continue;
                    }

                    // Each reference is verified inside its own frame named by its key, so errors
                    // point to the mapping they came from.
                    using (context.NewFrame(reference, signableMapperReference.GetType()))
                    {
                        signableMapperReference.VerifyConsistency(context,
                            otherSignableMapperReference, fileFormatVersion);
                    }
                }
            }
        }
    }
}
