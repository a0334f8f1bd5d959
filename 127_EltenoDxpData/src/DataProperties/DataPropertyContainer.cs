using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// 
    /// 
    /// Represents an abstract data property container.
    /// 
    /// 
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal abstract class DataPropertyContainer : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IEnumerable<DataProperty>
    {
        /// <summary>
        /// Holds the registry captured by the invariant keeper. It stays null until that keeper
        /// runs.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataPropertyRegistry> propertyRegistry;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPropertyContainer"/> class.
        /// </summary>
        protected DataPropertyContainer()
        {
            CreateProperty(PrivatePropertyNames.PropertyRegistry, out propertyRegistry, null);

            InitializeRuntimeProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPropertyContainer"/> class.
        /// </summary>
        /// <param name="info">
        /// The <see cref="SerializationInfo" /> that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The <see cref="StreamingContext" /> that contains contextual information about the source or destination.
        /// </param>
        protected DataPropertyContainer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // In persistence contexts the registry reference is not read from the stream. A new
            // empty property is created instead, and the registry is obtained again later. This
            // matches GetObjectData, which writes it only outside persistence.
            if (context.State != StreamingContextStates.Persistence)
            {
                DeserializeProperty(info, context, PrivatePropertyNames.PropertyRegistry, out propertyRegistry);
            }
            else
            {
                CreateProperty(PrivatePropertyNames.PropertyRegistry, out propertyRegistry, null);
            }

            // Event relays are not serialized, so both constructors must set them up again.
            InitializeRuntimeProperties();
        }

        /// <summary>
        /// The class name (constant) of this class.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal abstract DataPropertyClass DataPropertyClass { get; }

        /// <summary>
        /// The identifier (constant) of the owner of this data property container.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal abstract Guid OwnerIdentifier { get; }

        /// <summary>
        /// Gets the data property container owner context. Only accessible from the on-demand
        /// created data property collection created by the acquiring owner node.
        /// </summary>
        protected abstract IDataPropertyContainerOwner OwnerContext { get; }

        /// <summary>
        /// Gets the data property container owner node. Only accessible from the on-demand
        /// created data property collection created by the acquiring owner node.
        /// </summary>
        protected abstract DocumentNode OwnerNode { get; }

        /// <summary>
        ///   Sets the value of a given custom property.
        /// </summary>
        /// <param name = "propertyRegistry">
        ///   The property registry from which to get the property.
        /// </param>
        /// <param name = "name">The name of the property</param>
        /// <param name = "value">Boolean, Integer, Double, String or an List containing one of these.</param>
        public abstract void SetProperty(DataPropertyRegistry propertyRegistry, string name, object value);

        /// <summary>
        ///   Gets the value of a given custom property.
        /// </summary>
        /// <param name = "propertyRegistry">
        ///   The property registry from which to get the property.
        /// </param>
        /// <param name = "name">The name of the property</param>
        /// <returns>
        ///   The value: Boolean, Integer, Double, String or a List containing one of these.
        /// </returns>
        public abstract object GetProperty(IDataPropertyRegistry propertyRegistry, string name);

        /// <summary>
        ///   Checks if there is a property with the given name.
        /// </summary>
        /// <param name = "propertyRegistry">
        ///   The property registry from which to get the property.
        /// </param>
        /// <param name = "name">The name of the property.</param>
        /// <returns>
        ///   <c>true</c> if property with the given name exists; otherwise, <c>false</c>.
        /// </returns>
        public abstract bool PropertyExists(IDataPropertyRegistry propertyRegistry, string name);

        public abstract bool TryGetManagedDataProperty(string name, out ManagedDataProperty managedDataProperty);

        public abstract bool TryGetAssignedPropertyValue(string name, out object value);

        public abstract ManagedDataProperty GetManagedDataProperty<TUpdater>(string name, TUpdater updater)
            where TUpdater : DocumentNode, IDependentComponent;

        protected abstract Trigger GetAssignedTrigger();

        IEnumerable<string> IDataPropertiesAccessor.PropertyNames
        {
            get
            {
                // Enumeration is lazy, so the registry is resolved only when iteration starts, not
                // when the property is read.
                using (IEnumerator<DataProperty> enumerator = GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        yield return enumerator.Current.Name;
                    }
                }
            }
        }

        protected DataPropertyRegistry DataPropertyRegistry
        {
            get
            {
                // Running the keeper first stores the current registry, so the fallback below is
                // used only if the stored value is still null.
                EnsureInvariantHolds(PrivatePropertyNames.PropertyRegistryInvariantKeeper);

                return propertyRegistry.Value ?? Context.GetService<DataManager>().Properties;
            }
        }

        /// <summary>
        /// Gets or sets a value of a custom property. Note that all bool, string and numerical
        /// values must be entered in Invariant format even in localized clients.
        /// </summary>
        /// <param name="name">The name of the property</param>
        /// <returns>
        ///   The value: Boolean, Integer, Double, String or a List containing one of these.
        /// </returns>
        /// <param name = "value">Boolean, Integer, Double, String or an List containing one of these.</param>
        public object this[string name]
        {
            get { return GetProperty(name); }
            set { SetProperty(name, value); }
        }

        /// <summary>
        ///   Sets the value of a given custom property.
        /// </summary>
        /// <param name = "name">The name of the property</param>
        /// <param name = "value">Boolean, Integer, Double, String or an List containing one of these.</param>
        public void SetProperty(string name, object value)
        {
            SetProperty(DataPropertyRegistry, name, value);
        }

        /// <summary>
        ///   Gets the value of a given custom property.
        /// </summary>
        /// <param name = "name">The name of the property</param>
        /// <returns>
        ///   The value: Boolean, Integer, Double, String or a List containing one of these.
        /// </returns>
        public object GetProperty(string name)
        {
            return GetProperty(DataPropertyRegistry, name);
        }

        /// <summary>
        ///   Checks if there is a property with the given name.
        /// </summary>
        /// <param name = "name">The name of the property.</param>
        /// <returns>
        ///   <c>true</c> if property with the given name exists; otherwise, <c>false</c>.
        /// </returns>
        public bool PropertyExists(string name)
        {
            return PropertyExists(DataPropertyRegistry, name);
        }

        /// <summary>
        /// 
        /// 
        /// Returns the property names in the container.
        /// 
        /// 
        /// </summary>
        /// <param name="propertyRegistry">
        /// The property registry from which to get the property.
        /// </param>
        /// <returns>
        /// 
        /// 
        /// The property names in the container.
        /// 
        /// 
        /// </returns>
        IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
        {
            foreach (IDataProperty next in propertyRegistry.GetProperties(DataPropertyClass))
            {
                yield return next.Name;
            }
        }

        /// <summary>
        /// 
        /// 
        /// Returns true if the container property has a value.
        /// 
        /// 
        /// </summary>
        /// <param name="propertyRegistry">
        /// The property registry from which to get the property.
        /// </param>
        /// <param name="name">
        /// 
        /// 
        /// The name of the property.
        /// 
        /// 
        /// </param>
        /// <returns>
        /// 
        /// 
        /// <c>true</c> if the container property has a value.
        /// 
        /// 
        /// </returns>
        public bool HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
        {
            // Checking existence first keeps GetProperty from being called for an unknown name. A
            // property that exists with a null value counts as having no value.
            return PropertyExists(propertyRegistry, name) && GetProperty(propertyRegistry, name) != null;
        }

        /// <summary>
        /// 
        /// 
        /// Returns true if the container property has a value.
        /// 
        /// 
        /// </summary>
        /// <param name="name">
        /// 
        /// 
        /// The name of the property.
        /// 
        /// 
        /// </param>
        /// <returns>
        /// 
        /// 
        /// <c>true</c> if the container property has a value.
        /// 
        /// 
        /// </returns>
        public bool HasPropertyValue(string name)
        {
            return HasPropertyValue(DataPropertyRegistry, name);
        }

        /// <summary>
        /// 
        /// 
        /// Gets enumerable collection of all properties in this container.
        /// If present, this collection contains both the public and private
        /// properties of this container that have been set by the user or by
        /// an application.
        /// 
        /// 
        /// </summary>
        public IEnumerator<DataProperty> GetEnumerator()
        {
            return GetEnumerator(DataPropertyRegistry);
        }

        /// <summary>
        /// 
        /// 
        /// Gets enumerable collection of all properties in this container.
        /// If present, this collection contains both the public and private
        /// properties of this container that have been set by the user or by
        /// an application.
        /// 
        /// 
        /// </summary>
        /// <param name="propertyRegistry">
        /// The property registry from which to get the property.
        /// </param>
        public IEnumerator<DataProperty> GetEnumerator(DataPropertyRegistry propertyRegistry)
        {
            foreach (DataProperty next in propertyRegistry.GetProperties(DataPropertyClass))
            {
                yield return next;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// 
        /// 
        /// Returns a data property in this container.
        /// If present, this collection contains both the public and private
        /// properties of this container that have been set by the user or by
        /// an application.
        /// 
        /// 
        /// </summary>
        /// <param name="name">
        /// The name of the property.
        /// 
        /// 
        /// </param>
        /// <param name="dataProperty">
        /// The data property.
        /// 
        /// 
        /// </param>
        /// <returns>
        /// 
        /// 
        /// Returns true if successful.
        /// 
        /// 
        /// </returns>
        public bool TryGetDataProperty(string name, out DataProperty dataProperty)
        {
            return TryGetDataProperty(DataPropertyRegistry, name, out dataProperty);
        }

        /// <summary>
        /// 
        /// 
        /// Returns a data property in this container.
        /// If present, this collection contains both the public and private
        /// properties of this container that have been set by the user or by
        /// an application.
        /// 
        /// 
        /// </summary>
        /// <param name="propertyRegistry">
        /// The property registry from which to get the property.
        /// </param>
        /// <param name="name">
        /// The name of the property.
        /// 
        /// 
        /// </param>
        /// <param name="dataProperty">
        /// The data property.
        /// 
        /// 
        /// </param>
        /// <returns>
        /// 
        /// 
        /// Returns true if successful.
        /// 
        /// 
        /// </returns>
        public bool TryGetDataProperty(DataPropertyRegistry propertyRegistry, string name, out DataProperty dataProperty)
        {
            return propertyRegistry.TryGetProperty(DataPropertyClass, name, out dataProperty);
        }

        public ManagedDataProperty GetManagedDataProperty(string name)
        {
            return GetManagedDataProperty<PropertyOutputImpl>(name, null);
        }

        internal string CreatePropertyExpressionWithoutPreProcessor(string name)
        {
            switch (DataPropertyClass)
            {
                case DataPropertyClass.Analysis:
                    return ExpressionUtilities.CreateQualifiedDocumentPropertyExpressionWithoutPreprocessor(name);
                case DataPropertyClass.Column:
                    // Column expressions need the enclosing DataColumn, found through the context
                    // ancestors.
                    return ExpressionUtilities.CreateColumnPropertyExpressionWithoutPreprocessor(Context.GetAncestor<DataColumn>(), name);
                case DataPropertyClass.Table:
                    return ExpressionUtilities.CreateTablePropertyExpressionWithoutPreprocessor(name);
                default:
                    throw ExceptionHelper.Argument("{0} is an unknown data property class.", DataPropertyClass);
            }
        }

        [DoNotUseOutsideAssembly]
        internal Trigger CreateOverrideTrigger(string propertyName)
        {
            Trigger valueTrigger = Trigger.NeverTrigger;
            Trigger defaultTrigger = Trigger.NeverTrigger;

            // Override dictionaries store lower-case invariant keys, so the lookup name must be
            // lowered the same way.
            propertyName = propertyName.ToLowerInvariant();

            DataPropertyOverride overrideValue;
            if (OwnerContext.Overrides.ValueOverrides.TryGetValue(propertyName, out overrideValue))
            {
                // If neither override exists, both triggers stay NeverTrigger, and the composite
                // trigger never fires.
                valueTrigger = overrideValue.DependencyDeclarer(OwnerNode);
            }
            if (OwnerContext.Overrides.DefaultOverrides.TryGetValue(propertyName, out overrideValue))
            {
                defaultTrigger = overrideValue.DependencyDeclarer(OwnerNode);
            }

            return Trigger.CreateCompositeTrigger(new Trigger[] {valueTrigger, defaultTrigger});
        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Registered with NeverTrigger, so the keeper runs when EnsureInvariantHolds asks for
            // it, not in response to changes.
            eventManager.AddInvariantKeeper(StorePropertyRegistry, PrivatePropertyNames.PropertyRegistryInvariantKeeper, Trigger.NeverTrigger);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Must mirror the deserialization constructor: the registry reference is written only
            // outside persistence.
            if (context.State != StreamingContextStates.Persistence)
            {
                SerializeProperty(info, context, propertyRegistry);
            }
        }

        private static Trigger PropertiesTrigger_(DocumentNode node)
        {
            DataPropertyContainer container = (DataPropertyContainer) node;
            List<Trigger> triggers = new List<Trigger>();

            // The relay fires when any override changes, when assignments change, when registry
            // metadata for this class changes, or when any property value in this class's
            // sub-registry changes.
            foreach (DataPropertyOverride overrideValue in container.OwnerContext.Overrides.ValueOverrides.Values)
            {
                triggers.Add(overrideValue.DependencyDeclarer(container.OwnerNode));
            }

            foreach (DataPropertyOverride overrideValue in container.OwnerContext.Overrides.DefaultOverrides.Values)
            {
                triggers.Add(overrideValue.DependencyDeclarer(container.OwnerNode));
            }

            Trigger assignedTrigger = container.GetAssignedTrigger();
            // This uses the DataManager registry directly, not the stored one, so the triggers
            // watch the current registry.
            DataPropertyRegistry registry = container.Context.GetService<DataManager>().Properties;
            Trigger registryAssignMetadataTrigger = Trigger.CreatePropertyTrigger(registry, DataPropertyRegistry.GetSubCategoryPropertyName(container.OwnerContext.DataPropertyClass));
            Trigger registrySetPropertyTrigger = Trigger.CreateSubTreeTrigger(registry.GetSubRegistry(container.OwnerContext.DataPropertyClass), typeof (DataProperty), DataProperty.PropertyNames.Value);

            triggers.Add(assignedTrigger);
            triggers.Add(registryAssignMetadataTrigger);
            triggers.Add(registrySetPropertyTrigger);

            return Trigger.CreateCompositeTrigger(triggers.ToArray());
        }

        private void StorePropertyRegistry()
        {
            propertyRegistry.Value = Context.GetService<DataManager>().Properties;
        }

        /// <summary>
        /// Stateless and static. It gets the container by casting the node, so only
        /// DataPropertyContainer instances may use it.
        /// </summary>
        private static readonly StatelessDependencyDeclarer PropertiesTrigger = PropertiesTrigger_;

        private void InitializeRuntimeProperties()
        {
            CreateEventRelay(PropertyNames.Properties, PropertiesTrigger);
        }

        /// <summary>
        /// 
        /// 
        /// Contains the public instance properties of the
        /// <see cref="DataPropertyContainer"/> class.
        /// 
        /// 
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>The name of the Properties property.</summary>
            public static readonly PropertyName Properties = CreatePropertyName("Properties");
        }

        #pragma warning disable 1591 // Missing XML comment for public visible type or member
        abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName PropertyRegistry = CreatePropertyName("PropertyRegistry");
            public static readonly PropertyName PropertyRegistryInvariantKeeper = CreatePropertyName("PropertyRegistryInvariantKeeper");
        }
        #pragma warning restore 1591 // Missing XML comment for public visible type or member
    }
}
