/*
 * Holds an undoable cross-reference to a DataProperty and exposes it to expressions as a
 * MapperReference. The identifier is the property's name, and the hash is built from the
 * property's current value. Both constructors set up event relays only after the reference
 * property has been created or restored from serialized data. The relays re-raise IsValid, Name
 * and Values notifications from triggers on the reference and on the referenced property.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

using log4net;

namespace Elteno.Dxp.Data.Expressions
{
    /// <summary>
    /// Provides a reference to a <see cref="DataProperty"/>.
    /// </summary>
    [Serializable]
    [PersistenceVersion(3, 0)]
    internal sealed class DataPropertyReference : MapperReference
    {
        /// <summary>
        /// Used only to debug-log the GetHashCode fallback in AddDataPropertyValue.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(DataPropertyReference));

        #region *** Triggers ***

        /// <summary>
        /// Shared, stateless trigger factories, one for each relay that InitRuntimeNodes creates.
        /// </summary>
        private static readonly StatelessDependencyDeclarer IsValidTrigger = new StatelessDependencyDeclarer(IsValidTrigger_);

        private static readonly StatelessDependencyDeclarer ValuesTrigger = new StatelessDependencyDeclarer(ValuesTrigger_);

        private static readonly StatelessDependencyDeclarer NameTrigger = new StatelessDependencyDeclarer(NameTrigger_);

        #endregion

        /// <summary>
        /// Stored under PropertyNames.Reference, which the triggers and serialization also use by
        /// that name.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataProperty> propertyReference;

        [DoNotUseOutsideAssembly]
        internal DataPropertyReference(DataProperty dataProperty)
        {
            CreateProperty(PropertyNames.Reference, out propertyReference, dataProperty);
            InitRuntimeNodes();
        }

        private DataPropertyReference(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Reference, out propertyReference);
            InitRuntimeNodes();
        }

        public DataProperty Reference => propertyReference.Value;

        #region *** MapperReference ***

        /// <summary>
        /// Returns an empty string when no property is referenced, so callers never get null.
        /// </summary>
        public override string Identifier
        {
            get
            {
                if (Reference == null)
                {
                    return string.Empty;
                }
                return Reference.Name;
            }
        }

        public override bool HasReference => Reference != null;

        /// <summary>
        /// A missing property and a property whose value is null add different fixed marker
        /// strings, so the two cases hash differently.
        /// </summary>
        public override HashValue ComputeHashValue()
        {
            HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
            if (Reference == null)
            {
                // The data property is null.
                hashValueBuilder.Add("{1DF0FEA9-9AB7-4f1a-90E5-98AB27BE0003}");
            }
            else
            {
                AddDataPropertyValue(Reference.Value, hashValueBuilder);
            }
            return hashValueBuilder.Build();
        }

        #endregion

        /// <summary>
        /// Feeds a value into the builder, choosing the Add overload from the value's DataType.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static void AddDataPropertyValue(object propertyValue, HashValueBuilder hashValueBuilder)
        {
            if (propertyValue == null)
            {
                hashValueBuilder.Add("{F4312AB6-BB28-41bc-8B9D-D91A814ADB8D}");
                return;
            }
            // ToDataType maps the runtime type to a DataType, and Undefined means the type is not
            // mapped.
            DataType dataType = DataType.ToDataType(propertyValue.GetType());
            if (dataType == DataType.Undefined)
            {
                // An unmapped value that is not an IList is hashed by its type name plus its own
                // GetHashCode.
                if (!(propertyValue is IList values))
                {
                    string propertyValueType = propertyValue.GetType().ToString();
                    int propertyValueHashCode = propertyValue.GetHashCode();
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Found value of type {0}, using GetHashCode: {1}", propertyValueType, propertyValueHashCode);
                    }
                    hashValueBuilder.Add(propertyValueType);
                    hashValueBuilder.Add(propertyValueHashCode);
                    return;
                }
                // List items are added one by one, recursing into nested lists. For example, a
                // list holding 1 and "a" adds int 1, then string "a". An empty list adds nothing.
                foreach (object item in values)
                {
                    AddDataPropertyValue(item, hashValueBuilder);
                }
                return;
            }
            // Each branch casts to the CLR type that matches the detected DataType; every
            // time-like type goes through the DateTime overload.
            if (dataType == DataType.Currency)
            {
                hashValueBuilder.Add((decimal)propertyValue);
            }
            else if (dataType.IsTime)
            {
                hashValueBuilder.Add((DateTime)propertyValue);
            }
            else if (dataType == DataType.Integer)
            {
                hashValueBuilder.Add((int)propertyValue);
            }
            else if (dataType == DataType.Real)
            {
                hashValueBuilder.Add((double)propertyValue);
            }
            else if (dataType == DataType.String)
            {
                hashValueBuilder.Add((string)propertyValue);
            }
            else if (dataType == DataType.Binary)
            {
                hashValueBuilder.Add((BinaryLargeObject)propertyValue);
            }
            else if (dataType == DataType.LongInteger)
            {
                hashValueBuilder.Add((long)propertyValue);
            }
            else if (dataType == DataType.SingleReal)
            {
                hashValueBuilder.Add((float)propertyValue);
            }
            else if (dataType == DataType.Boolean)
            {
                hashValueBuilder.Add((bool)propertyValue);
            }
            else if (dataType == DataType.TimeSpan)
            {
                hashValueBuilder.Add((TimeSpan)propertyValue);
            }
            else
            {
                // Reached only for a mapped DataType with no branch above.
                throw new ArgumentException("Unknown property value.");
            }
        }

        #region *** Serialization ***

        /// <summary>
        /// Writes the base data first, then the reference under the same name that the
        /// deserialization constructor reads.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, propertyReference);
        }

        #endregion

        /// <summary>
        /// Fires when the Reference property itself changes.
        /// </summary>
        private static Trigger IsValidTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(node, PropertyNames.Reference);
        }

        /// <summary>
        /// Built from the Reference property and the referenced DataProperty's Value property.
        /// </summary>
        private static Trigger ValuesTrigger_(DocumentNode node)
        {
            return Trigger.CreateMutablePropertyTrigger<DataProperty>(node, PropertyNames.Reference, DataProperty.PropertyNames.Value);
        }

        /// <summary>
        /// Built from the Reference property and the referenced DataProperty's Name property.
        /// </summary>
        private static Trigger NameTrigger_(DocumentNode node)
        {
            return Trigger.CreateMutablePropertyTrigger<DataProperty>(node, PropertyNames.Reference, DataProperty.PropertyNames.Name);
        }

        /// <summary>
        /// Each relay pairs a public property name with its trigger and propagates events in
        /// affected views.
        /// </summary>
        private void InitRuntimeNodes()
        {
            CreateEventRelay(PropertyNames.IsValid, IsValidTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.Name, NameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.Values, ValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }

        /// <summary>
        /// Hides the base PropertyNames and adds no names of its own. It is abstract, so it only
        /// serves as a holder for inherited constants.
        /// </summary>
        public new abstract class PropertyNames : MapperReference.PropertyNames
        {
        }
    }
}
