/*
 * Wraps a managed data property, held through an undoable cross reference, as a mapper reference.
 * It exposes and sets the property's value and gives its data type, a hash of the value and an
 * identifier built from the owning container. The reference is the only persisted state. The
 * validity flag and the Values and IsValid event relays are runtime nodes that each constructor
 * rebuilds through InitializeRuntimeProperties. Values and validity share one trigger: the
 * Reference property, then the Value of whatever property it points at.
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
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.NameMappers
{
    [PersistenceVersion(7, 0)]
    [Serializable]
    internal sealed class PropertyReference : MapperReference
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
        /// Its value may be null, and the members below check for that before using it.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<ManagedDataProperty> managedDataProperty;

        /// <summary>
        /// Not serialized, so both constructors create it again through
        /// InitializeRuntimeProperties.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isValid;

        internal PropertyReference(ManagedDataProperty managedDataProperty)
        {
            CreateProperty(PropertyNames.Reference, out this.managedDataProperty, managedDataProperty);
            InitializeRuntimeProperties(out isValid);
        }

        /// <summary>
        /// Deserialization implementation.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        private PropertyReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Reference, out managedDataProperty);
            InitializeRuntimeProperties(out isValid);
        }

        /// <summary>
        /// Reading with no referenced property returns null, but writing throws, since there is
        /// nowhere to store the value.
        /// </summary>
        public object Value
        {
            get
            {
                return ManagedDataProperty == null ? null : ManagedDataProperty.Value;
            }
            set
            {
                if (ManagedDataProperty == null)
                {
                    throw ExceptionHelper.InvalidOperation("The property this reference referred to has been removed; the reference is not valid");
                }
                ManagedDataProperty.Value = value;
            }
        }

        /// <summary>
        /// Unlike Value, this throws rather than returning a default when no property is
        /// referenced.
        /// </summary>
        public DataType DataType
        {
            get
            {
                if (ManagedDataProperty == null) 
                    throw ExceptionHelper.InvalidOperation("The property no longer exists, this reference is not valid");
                return ManagedDataProperty.Metadata.DataType;
            }
        }

        public override bool HasReference {
            get { return ManagedDataProperty != null; }
        }
        
        public bool IsValid
        {
            get { return isValid.Value; }
        }

        public ManagedDataProperty ManagedDataProperty
        {
            get { return managedDataProperty.Value; }
        }

        public override string Identifier
        {
            get
            {
                StringBuilder identifier = new StringBuilder();

                if (ManagedDataProperty != null)
                {
                    // Joins the OwnerIdentifier of the nearest DataPropertyContainer ancestor with
                    // the property name, with no separator. With no property the result is an
                    // empty string.
                    identifier.Append(ManagedDataProperty.Context.GetAncestor<DataPropertyContainer>().OwnerIdentifier);
                    identifier.Append(ManagedDataProperty.Metadata.Name);
                }

                return identifier.ToString();
            }
        }

        /// <summary>
        /// Hashes the property value with the same helper the implicit reference uses. With no
        /// property, nothing is added before Build.
        /// </summary>
        public override HashValue ComputeHashValue()
        {
            HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();

            if (ManagedDataProperty != null)
            {
                DataPropertyReference.AddDataPropertyValue(Value, hashValueBuilder);
            }

            return hashValueBuilder.Build();
        }

        /// <summary>
        /// Null when no property is referenced; otherwise the property supplies the reference.
        /// </summary>
        public string GetPreprocessorReference()
        {
            return ManagedDataProperty != null ? ManagedDataProperty.GetPreprocessorReference() : null;
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Must always call base.GetObjectData()
            base.GetObjectData(info, context);

            SerializeProperty(info, context, managedDataProperty);
        }

        static Trigger ValuesTrigger_(DocumentNode node)
        {
            // Fires when Reference switches to another property, or when the referenced property's
            // Value changes.
            return Trigger.CreateMutablePropertyTrigger<ManagedDataProperty>(node, PropertyNames.Reference, ManagedDataProperty.PropertyNames.Value);
        }

        static Trigger IsValidTrigger_(DocumentNode node)
        {
            // Same trigger as ValuesTrigger_, because validity depends on the referenced value.
            return Trigger.CreateMutablePropertyTrigger<ManagedDataProperty>(node, PropertyNames.Reference, ManagedDataProperty.PropertyNames.Value);
        }

        static bool IsValidCompute_(DocumentNode node)
        {
            PropertyReference reference = (PropertyReference) node;
            // Stricter than HasReference: a referenced property that holds null counts as present
            // but not valid.
            return reference.ManagedDataProperty != null && reference.ManagedDataProperty.Value != null;
        }

        void InitializeRuntimeProperties(out RuntimeProperty<bool> isValid)
        {
            // The relays forward notifications under the public names. The runtime property below
            // caches the flag that IsValid reads, computed by IsValidCompute_.
            CreateEventRelay(PropertyNames.Values, ValuesTrigger_);
            CreateEventRelay(PropertyNames.IsValid, IsValidTrigger_);

            CreateRuntimeProperty(PrivatePropertyNames.IsValidImpl, out isValid, IsValidTrigger_, IsValidCompute_);
        }
    }

}
