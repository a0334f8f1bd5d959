using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Helper base class for those classes that are used in the signing process (<see cref="UndoableDocumentNode"/>, <see cref="UndoableCrossReferenceProperty{T}"/>, and <see cref="UndoableCrossReferenceList{T}"/>).
    /// An object is signable if it has complete control over the referenced nodes making the state where a the referenced object can be changed after signing. These node
    /// classes have snapshot equivalents (<see cref="SignableNode"/>, <see cref="SignableCrossReferenceProperty"/>, <see cref="SignableCrossReferenceList"/>) that represent 
    /// their state in a persisted form. These snapshot objects are used when signing and verifying the document. 
    /// Since they are concrete classes they are well defined.
    /// <br />
    /// <br />
    /// NOTE: A well implementation of a sub class does not rely on GetHashCode or Equals since they depend on the version of the algorithm.
    /// <br />
    /// <br />
    /// NOTE: Only the generic fields of the class are considered. That is variables must be either primitive or a reference to another signable node.
    /// Part of this implementation relies on the fact the serialization mechanism is used to get the information about possible persisted/serialized state.
    ///  
    /// </summary>
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    internal abstract class SignableNode : ISerializable
    {
        /// <summary>
        /// Creates a new instance of <see cref="SignableNode"/>.
        /// </summary>
        protected SignableNode()
        {
            // Explicite empty constructor needed for subclasses which have a custom deserialization constructor - otherwise FxCop will complaint that the custom deserialization constructor is missing
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SignableNode"/> class.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The streaming context.</param>
        protected SignableNode(SerializationInfo info, StreamingContext context)
        {
            // Nothing to do here.
        }

        /// <summary>
        ///   Gets object data when serializing.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The explicit interface member forwards to the protected virtual method, so
            // subclasses can extend serialization and verification can reuse it.
            this.GetObjectData(info, context);
        }

        /// <summary>
        /// GetObjectData.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Verifies that another <see cref="SignableNode" /> contains an exact copy of the state of this instance.
        /// </summary>
        /// <param name="context">The context to record errors in.</param>
        /// <param name="signedSignable">The other <see cref="SignableNode" />.</param>
        /// <param name="persistedVersion">Persisted version.</param>
        public void VerifyConsistency(ConsistencyVerificationContext context, SignableNode signedSignable, string persistedVersion)
        {
            this.VerifyConsistencyCore(context, signedSignable, persistedVersion);
        }

        /// <summary>
        /// Verifies the consistency core.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="signedSignable">The signed signable.</param>
        /// <param name="fileFormatVersion">Persisted version.</param>
        protected virtual void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
        {
            //Basic validation of type information.
            if (signedSignable == null)
            {
                // A missing signed counterpart is reported as a type error against null, and
                // nothing more is compared.
                context.AddTypeError(this, null);
                return;
            }

            //Use serialization mechanism to get relevant information.
            Type type = this.GetType();
            Dictionary<string, object> GetEntries(SignableNode signable)
            {
                // The persisted fields are read through GetObjectData, so any field a subclass
                // serializes takes part in verification automatically.
                SerializationInfo serializationInfo = new SerializationInfo(type, new FormatterConverter());
                StreamingContext streamingContext = new StreamingContext(StreamingContextStates.Persistence);
                signable.GetObjectData(serializationInfo, streamingContext);
                var entries = new Dictionary<string, object>();
                foreach (SerializationEntry serializationEntry in serializationInfo)
                {
                    entries.Add(serializationEntry.Name, serializationEntry.Value);
                }
                return entries;
            }

            //Basic validation of type information.
            Type signedType = signedSignable.GetType();
            // The exact runtime types must match; a subclass does not match its base type.
            if (type != signedType)
            {
                context.AddError(InconsistentReason.TypeDiffer, string.Format("{0} != {1}", type, signedType));
                return;
            }

            //Dig deeper.
            Dictionary<string, object> entries = GetEntries(this);
            Dictionary<string, object> signedEntries = GetEntries(signedSignable);

            //Count entries.
            if (entries.Count != signedEntries.Count)
            {
                // A count mismatch is recorded, but the comparison still goes on, so missing
                // fields are also reported one by one.
                context.AddError(InconsistentReason.FieldCountDiffer, "");
            }

            //Compare entries.
            foreach (KeyValuePair<string, object> keyValuePair in entries)
            {
                string key = keyValuePair.Key;
                object value = keyValuePair.Value;
                using (context.NewFrame(key, value?.GetType()))
                {
                    // Only keys present in this instance are checked. Extra signed keys show up
                    // only through the count mismatch.
                    if (!signedEntries.TryGetValue(key, out object signedValue))
                    {
                        context.AddError(InconsistentReason.MissingField, "");
                        continue;
                    }

                    SignableNode signable = value as SignableNode;
                    SignableNode signedSignableValue = signedValue as SignableNode;
                    // Nested signable nodes are compared field by field through recursion, not
                    // with Equals.
                    if (signable != null && signedSignableValue != null)
                    {
                        //NB: recursion
                        signable.VerifyConsistencyCore(context, signedSignableValue, fileFormatVersion);
                    }
                    else if (!Equals(value, signedValue))
                    {
                        // Other values are compared with object.Equals, so two nulls are equal and
                        // boxed primitives compare by value.
                        context.AddError(InconsistentReason.EqualsDiffer, string.Format("{0} != {1}", value, signedValue));
                    }
                }
            }
        }

        /// <summary>
        /// Adds an error to the context, using the {0} = {1} format, if the two objects differs.
        /// </summary>
        /// <param name="context">The context to add errors to.</param>
        /// <param name="object1">The first object.</param>
        /// <param name="object2">The second object.</param>
        /// <param name="name">A descriptive name added to the context to give a more helpful error report.</param>
        protected static void AddErrorIfNotEqual(ConsistencyVerificationContext context, object object1, object object2, string name)
        {
            using (context.NewFrame(name, object1?.GetType()))
            {
                // object.Equals treats two nulls as equal and calls the first object's Equals
                // otherwise.
                if (!Equals(object1, object2))
                {
                    context.AddError(InconsistentReason.EqualsDiffer, string.Format("{0} != {1}", object1, object2));
                }
            }
        }
    }
}
