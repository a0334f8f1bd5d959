/*
 * A data property container that keeps each property's explicitly assigned value on a nested
 * managed property node of its own. Its overrides create, read and write those nested nodes, and
 * they treat a null assigned value as no assignment. Documents older than 6.0 are read by storing
 * their old assignment dictionary as a compatibility item. ResolveCompatibility later rebuilds
 * that dictionary into managed properties through the DataManager's registry. For column
 * containers, ResolveCompatibility also replaces an assigned formatter that does not validate
 * against the column's data type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Contains a collection related <see cref="DataProperty">data properties</see>, values of which can be retrieved (and configured)
    /// using its <see cref="DataPropertyContainer{TOwner}.Item">indexer property</see>. It can contain any number of instances of property
    /// containers, since it loads all <see cref="DocumentProperty">document</see> data properties into memory, assigning them to
    /// the parent document node (<typeparamref name="T"/>), regardless if they are specified (assigned a value) or not, although it only contains
    /// property instances.
    /// </summary>
    [Serializable]
    [PersistenceVersion(13, 0)]
    internal sealed class MultipleInstanceDataPropertyContainer<T> : DataPropertyContainer<T>
        where T : DocumentNode, IDataPropertyContainerOwner
    {
        /// <summary>
        /// AssignedProperties is a runtime property name. Its change events come from the relay
        /// registered in InitializeRuntimeProperties.
        /// </summary>
        public new abstract class PropertyNames : DataPropertyContainer<T>.PropertyNames
        {
            protected PropertyNames()
            {
            }

            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName AssignedProperties = CreatePropertyName("AssignedProperties");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// This name is the key under which documents older than 6.0 stored their assignment
            /// dictionary. It is read only in that case.
            /// </summary>
            public static readonly PropertyName Pre60AssignedPropertiesImpl = CreatePropertyName("AssignedPropertiesImpl");
        }

        /// <summary>
        /// A managed property that stores its own assigned value, with undo support.
        /// </summary>
        [Serializable]
        [PersistenceVersion(6, 0)]
        private sealed class MultipleInstanceManagedDataProperty : ManagedDataProperty
        {
            public new abstract class PropertyNames : ManagedDataProperty.PropertyNames
            {
                protected PropertyNames()
                {
                }
            }

            private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
            {
                protected PrivatePropertyNames()
                {
                }

                public static readonly PropertyName AssignedValue = CreatePropertyName("AssignedValue");
            }

            private readonly UndoableProperty<object> assignedValue;

            internal MultipleInstanceManagedDataProperty(DataProperty dataProperty, object assignedValue, IDependentComponent updater)
                : base(dataProperty, updater)
            {
                // The assigned value is created after the base constructor has set up the metadata
                // and dependency properties.
                CreateProperty(PrivatePropertyNames.AssignedValue, out this.assignedValue, assignedValue);
            }

            private MultipleInstanceManagedDataProperty(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // This restores the value that GetObjectData writes under the same AssignedValue
                // name.
                DeserializeProperty(info, context, PrivatePropertyNames.AssignedValue, out this.assignedValue);
            }

            public object AssignedValue
            {
                get { return this.assignedValue.Value; }
                set { this.assignedValue.Value = value; }
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);

                SerializeProperty(info, context, this.assignedValue);
            }

            /// <summary>
            /// Only changes to AssignedValue on this node fire this trigger. It feeds into the base
            /// class's Value trigger.
            /// </summary>
            protected override Trigger GetAssignedTrigger()
            {
                return Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.AssignedValue);
            }
        }

        /// <summary>
        /// This chains with no registry and an empty set of assignments, so the container starts
        /// with nothing assigned.
        /// </summary>
        internal MultipleInstanceDataPropertyContainer(T owner)
            : this(null, owner, new Dictionary<string, object>())
        {
        }

        internal MultipleInstanceDataPropertyContainer(DataPropertyRegistry propertyRegistry, T owner, IEnumerable<KeyValuePair<string, object>> assignedProperties)
            : base(owner)
        {
            // Managed properties are built from the registry and assignments before the runtime
            // relay is registered.
            this.CreateManagedProperties(propertyRegistry, assignedProperties);

            this.InitializeRuntimeProperties();
        }

        private MultipleInstanceDataPropertyContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Documents older than 6.0 kept their assignments in one dictionary. It is stored as
            // a compatibility item and rebuilt into managed properties in ResolveCompatibility,
            // once services such as DataManager can be reached.
            if (context.GetPersistedVersion(info, typeof(MultipleInstanceDataPropertyContainer<T>)).IsLessThan(6, 0))
            {
                // The old dictionary is only read and stored here. Turning it into managed
                // properties waits for ResolveCompatibility.
                UndoableDictionary<string, object> pre60AssignedProperties;
                DeserializeProperty(info, context, PrivatePropertyNames.Pre60AssignedPropertiesImpl, out pre60AssignedProperties);
                AddCompatibilityItem(context, "pre60AssignedProperties", pre60AssignedProperties);
            }

            // This runs on both the old and current load paths, so the AssignedProperties relay
            // always exists after loading.
            this.InitializeRuntimeProperties();
        }

        /// <summary>
        /// Gets a dictionary containing all data properties with an explicity assigned value.
        /// </summary>
        /// <remarks>
        /// This is a <see cref="PropertyNames.AssignedProperties"/> runtime property.
        /// </remarks>
        [DoNotUseOutsideAssembly]
        internal IDictionary<string, object> AssignedProperties
        {
            // The dictionary is built from the managed properties on each read; it is not a stored
            // field.
            get { return GetAssignedManagedProperties(); }
        }

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            // Only pre-6.0 loads added this item. The null check skips the rebuild for other
            // documents.
            var pre60AssignedProperties = (IDictionary<string, object>)compatibilityItems.Get(this, "pre60AssignedProperties");
            if (pre60AssignedProperties != null)
            {
                // The registry comes from the DataManager service, which is only reached at this
                // stage and not during deserialization.
                DataPropertyRegistry propertyRegistry = Context.GetService<DataManager>().Properties;
                Pre60CompatibilityCreateManagedProperties(propertyRegistry, pre60AssignedProperties);
            }

            // Only column containers carry a formatter whose validity depends on the column's data
            // type.
            if (this.DataPropertyClass == DataPropertyClass.Column)
            {
                var dt = (DataType)GetProperty(DataColumnProperties.DefaultProperties.DataType);

                ManagedDataProperty managedDataProperty;
                object formatter;
                // The formatter is rewritten only when its managed property exists and holds a
                // non-null assigned value. Defaults and unassigned formatters are left as they
                // are.
                if (TryGetExistingManagedDataProperty(DataColumnProperties.DefaultProperties.Formatter, out managedDataProperty)
                    && TryGetAssignedValue(managedDataProperty, out formatter))
                {
                    var validFormatter = GetValidFormatter((Formatters.IDataFormatter)formatter, dt);

                    // The result is written back even when it is the same formatter that came in.
                    SetAssignedValue(managedDataProperty, validFormatter);
                }
            }
        }

        protected override ManagedDataProperty CreateManagedDataProperty(DataPropertyRegistry propertyRegistry, string name, object assignedValue, IDependentComponent updater)
        {
            // The metadata is looked up by this container's own property class and the given name.
            return new MultipleInstanceManagedDataProperty(propertyRegistry.GetProperty(DataPropertyClass, name), assignedValue, updater);
        }

        protected override bool TryGetAssignedValue(ManagedDataProperty managedDataProperty, out object value)
        {
            value = ((MultipleInstanceManagedDataProperty)managedDataProperty).AssignedValue;
            // A null assigned value counts as not assigned, so assigning null acts the same as
            // clearing.
            return (value != null);
        }

        protected override void SetAssignedValue(ManagedDataProperty managedDataProperty, object value)
        {
            ((MultipleInstanceManagedDataProperty)managedDataProperty).AssignedValue = value;
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        private static Trigger AssignedPropertiesTrigger(DocumentNode node)
        {
            var self = (MultipleInstanceDataPropertyContainer<T>)node;
            return self.GetAssignedTrigger();
        }

        /// <summary>
        /// Returns the formatter unchanged when the data type accepts it. When the type's own
        /// formatter and the given one are both number formatters, it tries CastFormatter to that
        /// type. Every other case, including a failed cast, gets the type's localized default
        /// formatter.
        /// </summary>
        private static Formatters.IDataFormatter GetValidFormatter(Formatters.IDataFormatter formatter, DataType dt)
        {
            // Legacy to modern number formatter migration is adhoc but needed for documents in the wild
            if (dt.ValidateFormatter(formatter))
            {
                return formatter;
            }

            // The right way is to always use the ColumnType.Formatter for a column.ColumType.DataType
            if (dt.Formatter is Formatters.NumberFormatter && formatter is Formatters.NumberFormatter)
            {
                var modernNumberFormatter = ((Formatters.NumberFormatter) formatter).CastFormatter(dt);

                if (modernNumberFormatter != null)
                {
                    formatter = modernNumberFormatter;
                }
                else
                {
                    // CastFormatter gave no result, so a fresh localized formatter for the type is
                    // used.
                    formatter = dt.CreateLocalizedFormatter();
                }
            }
            else
            {
                // A formatter of a different kind is not converted; the type's localized default
                // replaces it.
                formatter = dt.CreateLocalizedFormatter();
            }

            return formatter;
        }

        private void InitializeRuntimeProperties()
        {
            this.CreateEventRelay(PropertyNames.AssignedProperties, AssignedPropertiesTrigger);
        }
    }
}
