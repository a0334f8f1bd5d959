/*
 * Keeps a persisted cross reference to a document node, plus the name of a data property that node
 * defines implicitly, and exposes the pair as a mapper reference. The node is held in an undoable
 * cross reference property and the name in a read-only property. GetObjectData writes both, and
 * the deserialization constructor reads them back. Every constructor ends with
 * InitializeRuntimeProperties, which hooks the Values and IsValid relays and a computed validity
 * flag to a trigger. That trigger follows the reference and then the named property on whichever
 * node it points at. Lookups cast the referenced node to IDefinesImplicitDataProperties and ask it
 * for the property by name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.NameMappers
{
    /// <summary>
    /// This class implements a name mapper that uses the name of an implicitly defined data property to match
    /// columns based on the implicit property.
    /// </summary>
    [PersistenceVersion(12, 0)]
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal sealed class ImplicitDocumentPropertyReference : MapperReference
    {
        /// <summary>
        /// This defines the names of the properties associated with a ColumnMapper as strings.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        public new abstract class PropertyNames : MapperReference.PropertyNames
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Holds the key for the runtime property behind IsValid, kept apart from the public
        /// PropertyNames.IsValid that the event relay uses.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }
            public static readonly PropertyName IsValidImpl = CreatePropertyName("IsValidImpl");
        }

        /// <summary>
        /// The property name looked up on the referenced node. It is fixed at construction, so a
        /// copy or a deserialized instance keeps the name it was created with.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Its value may be null, which the members below check before casting it to
        /// IDefinesImplicitDataProperties.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DocumentNode> reference;

        /// <summary>
        /// Cached validity, recomputed by IsValidCompute_ when IsValidTrigger_ fires. It is not
        /// serialized, so every constructor must create it again.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isValid;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImplicitDocumentPropertyReference"/> class.
        /// </summary>
        /// <param name="implicitDataProperty">The base data property this reference represents.</param>
        internal ImplicitDocumentPropertyReference(ImplicitlyDefinedDataProperty implicitDataProperty)
        {
            // The defining node is stored, not the property itself, so the property is found again
            // by name each time it is needed.
            CreateProperty(PropertyNames.Reference, out reference, implicitDataProperty.DefiningNode);
            CreateReadOnlyProperty(PropertyNames.Name, implicitDataProperty.Name, out name);
            InitializeRuntimeProperties(out isValid);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImplicitDocumentPropertyReference"/> class.
        /// </summary>
        /// <param name="other">Another instance of this class that's used to initialize this instance.</param>
        internal ImplicitDocumentPropertyReference(ImplicitDocumentPropertyReference other)
        {
            // Takes the other instance's current reference and name; the runtime properties are
            // created fresh for this instance.
            CreateProperty(PropertyNames.Reference, out reference, other.Reference);
            CreateReadOnlyProperty(PropertyNames.Name, other.name, out name);
            InitializeRuntimeProperties(out isValid);
        }

        /// <summary>
        /// Deserialization implementation.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        private ImplicitDocumentPropertyReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the two values under the same property names that GetObjectData writes, then
            // rebuilds the non-serialized runtime property.
            DeserializeProperty(info, context, PropertyNames.Reference, out reference);
            DeserializeReadOnlyProperty(info, context, PropertyNames.Name, out name);
            InitializeRuntimeProperties(out isValid);
        }

        public override bool HasReference
        {
            get { return Reference != null; }
        }

        public bool IsValid
        {
            get { return isValid.Value; }
        }

        public DocumentNode Reference
        {
            get { return reference.Value; }
        }

        public override string Identifier
        {
            get
            {
                // Joins the node id and the property name with no separator, so node id N1 and
                // name Rate give "N1Rate". With no referenced node the result is an empty string.
                StringBuilder identifier = new StringBuilder();

                if (Reference != null)
                {
                    identifier.Append(Reference.DocumentNodeId);
                    identifier.Append(name);
                }

                return identifier.ToString();
            }
        }
        /// <summary>
        /// Hashes the current value of the named property, so the hash follows that value. With no
        /// reference, or no property of that name, nothing is added before Build.
        /// </summary>
        public override HashValue ComputeHashValue()
        {
            HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();

            if (HasReference)
            {
                // The cast assumes the referenced node implements IDefinesImplicitDataProperties.
                ImplicitlyDefinedDataProperty implicitDataProperty = ((IDefinesImplicitDataProperties)Reference).GetProperty(name);
                if (implicitDataProperty != null)
                {
                    DataPropertyReference.AddDataPropertyValue(implicitDataProperty.Value, hashValueBuilder);
                }
            }

            return hashValueBuilder.Build();
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Must always call base.GetObjectData()
            base.GetObjectData(info, context);

            SerializeProperty(info, context, reference);
            SerializeReadOnlyProperty(info, context, PropertyNames.Name, name);
        }

        #region Trigger declaration

        /// <summary>
        /// Builds a trigger that fires when Reference switches to another node, or when the node
        /// currently referenced reports a change for this name.
        /// </summary>
        private static Trigger ValuesTrigger_(DocumentNode node)
        {
            ImplicitDocumentPropertyReference propRef = ((ImplicitDocumentPropertyReference)node);

            // The name is captured once, so the delegate can ask each new target for the same
            // property.
            string propertyName = propRef.name;

            return Trigger.CreateMutablePropertyTrigger(propRef, PropertyNames.Reference, delegate(DocumentNode target)
            {
                return ((IDefinesImplicitDataProperties)target).GetTrigger(propertyName);
            });
        }

        /// <summary>
        /// Validity hinges on the same reference and named property as the values, so it reuses
        /// their trigger.
        /// </summary>
        private static Trigger IsValidTrigger_(DocumentNode node)
        {
            return ValuesTrigger_(node);
        }

        #endregion

        #region Compute declaration

        /// <summary>
        /// Valid only when a node is referenced and that node still returns a property for the
        /// stored name. The property's value is not examined.
        /// </summary>
        private static bool IsValidCompute_(DocumentNode node)
        {
            ImplicitDocumentPropertyReference propRef = ((ImplicitDocumentPropertyReference)node);
            if (propRef.Reference == null)
            {
                return false;
            }

            return ((IDefinesImplicitDataProperties)propRef.Reference).GetProperty(propRef.name) != null;
        }

        #endregion

        private void InitializeRuntimeProperties(
            out RuntimeProperty<bool> isValid)
        {
            // The relays forward change notifications under the public Values and IsValid names.
            // The runtime property below holds the computed flag that IsValid reads.
            CreateEventRelay(PropertyNames.Values,
                ValuesTrigger_);
            CreateEventRelay(PropertyNames.IsValid,
                IsValidTrigger_);

            CreateRuntimeProperty(PrivatePropertyNames.IsValidImpl, out isValid,
                IsValidTrigger_,
                IsValidCompute_);
        }
    }
}
