namespace Elteno.Dxp.Data.NameMappers
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using Framework.DocumentModel;
    using Framework.Persistence;

    /// <summary>
    /// An isolated snapshot of <see cref="IMapperReference"/> instance. The snapshot is
    /// independent of the states of the source instance and related objects. 
    /// Used internally.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "A public nested class is as designed")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Auto-generated constructor")]
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    abstract class SignableMapperReference : SignableNode
    {
        private readonly SignableCrossReferenceProperty crossReferenceProperty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignableMapperReference"/> class.
        /// </summary>
        /// <param name="crossReferenceProperty">The cross reference to the signed instance.</param>
        public SignableMapperReference(SignableCrossReferenceProperty crossReferenceProperty)
        {
            this.crossReferenceProperty = crossReferenceProperty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignableMapperReference"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public SignableMapperReference(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            crossReferenceProperty = info.GetValue<SignableCrossReferenceProperty>("Reference");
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
            info.AddValue("Reference", crossReferenceProperty);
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
            var otherMapperReference = signedSignable as SignableMapperReference;

            // A snapshot of a different type is a type error, and the cross reference is then not
            // compared.
            if (otherMapperReference == null)
            {
                context.AddTypeError(this, signedSignable);
                return;
            }

            using (context.NewFrame("crossReferenceProperty", crossReferenceProperty.GetType()))
            {
                // Only the cross reference is compared; any state held by derived types is
                // verified by those types.
                crossReferenceProperty.VerifyConsistency(context,
                    otherMapperReference.crossReferenceProperty, fileFormatVersion);
            }
        }

        /// <summary>
        /// Gets the cross reference to the signed instance.
        /// </summary>
        public SignableCrossReferenceProperty CrossReferenceProperty
        {
            get { return crossReferenceProperty; }
        }
    }
}
