using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data
{
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal abstract class DataColumnImpl : DocumentNode, IDataColumn, IDataPropertyContainer, IDataPropertyContainerOwner
    {
        #region property names
        /// <summary>
        /// This class holds external names and Ids that are used when persisting references to document properties.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() { }

            /// <summary>
            /// Column that shares rows and hierarchy with th column.
            /// </summary>
            public static readonly PropertyName BaseColumn = CreatePropertyName("BaseColumn");

            /// <summary>
            /// Core column, source column or backup column.
            /// </summary>
            public static readonly PropertyName CoreColumn = CreatePropertyName("CoreColumn");
        }
        #endregion
        #region Accessors
        private DataColumn DataColumn
        {
            get
            {
                // Name, Id and the value overrides all go through this lookup, so they are usable
                // only after the impl sits under a DataColumn in the document tree.
                DataColumn column = Context.GetAncestor<DataColumn>();
                if (column == null)
                {
                    throw new InvalidOperationException("This property is not valid until the DataColumnImpl is attached inside a DataColumn.");
                }
                return column;
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Returns the name of the <see cref="DataColumn"/> that holds this column.
        /// </summary>
        public string Name
        {
            get { return DataColumn.Name; }
        }

        /// <summary>
        /// Returns true if the column is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // This is a cached runtime value recomputed through IsValidTrigger. Unlike
                // InternalIsValid, it never throws on a validation error.
                return isValid.Value;
            }
        }

        /// <summary>
        /// Gets data formatter that this column uses to format its values. Null if no formatter is assigned.
        /// </summary>
        public IDataFormatter AssignedFormatter
        {
            get
            {
                object value;
                if (DataPropertyContainer.TryGetAssignedPropertyValue("Formatter", out value))
                {
                    return value as IDataFormatter;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets data comparer that this column uses to sort its values. Null if no comparer is assigned.
        /// </summary>
        public IComparer AssignedComparer
        {
            get
            {
                object value;
                if (DataPropertyContainer.TryGetAssignedPropertyValue("Comparer", out value))
                {
                    return value as IComparer;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets <see cref="DataColumnProperties"/> where properties for this column can be accessed.
        /// </summary>
        public DataColumnProperties Properties { get { return columnProperties; } }

        /// <summary>
        /// Gets the <see cref="DataValueCollection"/> representing the rows of this column.
        /// </summary>
        public DataValueCollection RowValues { get { return RowValuesCompute(); } }

        /// <summary>
        /// Gets <see cref="DataHierarchy"/> for this column.
        /// </summary>
        public DataHierarchy Hierarchy { get { return HierarchyCompute(); } }

        /// <summary>
        /// Returns the list of <see cref="ConversionExpression"/>s that has gone into making the current column.
        /// </summary>
        public virtual IList<ConversionExpression> ConversionExpressions
        {
            get { return Array.Empty<ConversionExpression>(); }
        }

        /// <summary>
        /// Validates the column, throwing if the validation result carries an error.
        /// </summary>
        internal bool InternalIsValid
        {
            get
            {
                // This calls the validation directly and bypasses the cached isValid value, so
                // every read re-validates.
                ValidationResult result = IsValidCompute();
                // Throws when the result carries an error, so a false return is reached only for a
                // result that is invalid without one.
                result.Throw();
                return result.IsValid;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Starts with no registry and an empty set of assigned properties.
        /// </summary>
        protected DataColumnImpl() : this(null, new Dictionary<string, object>()) { }

        /// <summary>
        /// Used by clone
        /// </summary>
        protected DataColumnImpl(DataPropertyRegistry propertyRegistry, IEnumerable<KeyValuePair<string, object>> assignedProperties)
        {
            // Column properties are rebuilt rather than serialized, so both constructors must
            // create them.
            columnProperties = new DataColumnProperties(this);
            // The property container is the only state persisted for this class, as a read-only
            // property. See GetObjectData.
            CreateReadOnlyProperty(PrivatePropertyNames.DataPropertyContainer, new MultipleInstanceDataPropertyContainer<DataColumnImpl>(propertyRegistry, this, assignedProperties), out dataPropertyContainer);
            // Runtime properties are not persisted. Both constructors call this so that
            // deserialized columns regain the same triggers and computers.
            InitRuntimeProperties(out isValid, out baseColumn);
        }

        private void InitRuntimeProperties(out RuntimeProperty<bool> isValid, out RuntimeProperty<IDataColumn> baseColumn)
        {
            // Relays change events of the core column under the CoreColumn property name, using
            // the trigger supplied by the subclass.
            CreateEventRelay(PropertyNames.CoreColumn, CoreColumnTrigger);
            CreateRuntimeProperty(PrivatePropertyNames.IsValid, out isValid, IsValidStatelessTrigger, IsValidStatelessCompute);
            CreateRuntimeProperty(PropertyNames.BaseColumn, out baseColumn, BaseColumnTrigger, BaseColumnCompute);
        }

        /// <summary>
        /// Used by serialization
        /// </summary>
        protected DataColumnImpl(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            columnProperties = new DataColumnProperties(this);
            // This must mirror SerializeReadOnlyProperty in GetObjectData, using the same property
            // name.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataPropertyContainer, out dataPropertyContainer);
            InitRuntimeProperties(out isValid, out baseColumn);
        }

        /// <summary>
        /// Resolves migrators.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            // The base compatibility pass runs first, so the assigned properties read below are
            // already in their migrated form.
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            IDictionary<string, object> assignedProperties = DataPropertyContainer.AssignedProperties;
            object comparer;
            // Saved keys are looked up in lower case, so the assigned-properties dictionary is
            // keyed by lower-cased property names; looking up "Comparer" as written would never
            // match.
            if (assignedProperties.TryGetValue("Comparer".ToLowerInvariant(), out comparer))
            {
                var unknownObject = comparer as UnknownObject;
                // A comparer whose type could not be resolved on load comes back as an
                // UnknownObject. Import stops here with a user-facing message, because the column
                // would otherwise sort with a comparer that cannot run.
                if (unknownObject != null) // If comparer is an unknown object, Elteno does not have the necessary comparer compatibility
                {
                    var messageForLog = Localization.FormatInvariant("Unknown comparer of type '{0}'", unknownObject.TypeInfo.FullName);
                    var messageToUser = Localization.Format(Elteno.Dxp.Data.Properties.Resources.UnknownCustomComparer, unknownObject.TypeInfo.FullName);
                    throw new ImportException(messageForLog).SetUserMessage(messageToUser, true);
                }
            }
            object formatter;
            // This is the same lower-case lookup as for the comparer, and it is checked after it,
            // so a document with both unknown reports the comparer first.
            if (assignedProperties.TryGetValue("Formatter".ToLowerInvariant(), out formatter))
            {
                var unknownObject = formatter as UnknownObject;
                // An unresolved formatter type stops the import in the same way as an unresolved
                // comparer.
                if (unknownObject != null) // If formatter is an unknown object, Elteno does not have the necessary formatter compatibility
                {
                    var messageForLog = Localization.FormatInvariant("Unknown formatter of type '{0}'", unknownObject.TypeInfo.FullName);
                    var messageToUser = Localization.Format(Elteno.Dxp.Data.Properties.Resources.UnknownCustomFormatter, unknownObject.TypeInfo.FullName);
                    throw new ImportException(messageForLog).SetUserMessage(messageToUser, true);
                }
            }
        }

        /// <summary>
        /// Points out to serialization which properties need to be serialized.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The runtime properties and column properties are not written here. They are rebuilt
            // on load by the serialization constructor.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataPropertyContainer, dataPropertyContainer);
        }
        
        #endregion

        #region visitor pattern
        /// <summary>
        /// Accepts a visitor that has the ability to eg. create a external table representing this column.
        /// </summary>
        public abstract TOutput Accept<TOutput>(IDataColumnImplVisitor<TOutput> visitor);
        #endregion

        #region abstract members
        /// <summary>
        /// Generates the data history of this column.
        /// </summary>
        public abstract DataHistoryBuilder GenerateDataHistory(bool includeChildProducers);

        /// <summary>
        /// Gets the producer of this column.
        /// </summary>
        internal abstract DataColumnProducer Producer { get; }

        [DoNotUseOutsideAssembly]
        internal abstract bool IsDerivedColumn { get; }

        internal abstract string ColumnProducerColumnName { get; }

        /// <summary>
        /// Gets the property overrides of this column.
        /// </summary>
        protected abstract DataPropertyContainerOverrides GetOverrides();
        #endregion

        #region DataPropertiesAccessor Implementation
        #region IDataPropertyContainer Members

        IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
        {
            return ((IDataPropertiesAccessor)DataPropertyContainer).GetPropertyNames(propertyRegistry);
        }

        object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
        {
            return DataPropertyContainer.GetProperty(propertyRegistry, name);
        }

        bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
        {
            return DataPropertyContainer.PropertyExists(propertyRegistry, name);
        }

        bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
        {
            return DataPropertyContainer.HasPropertyValue(propertyRegistry, name);
        }

        /// <summary>
        /// "KeepIndexed" is ignored in any letter case and is never stored in the container.
        /// </summary>
        void IDataPropertyContainer.SetProperty(string name, object value)
        {
            // exception for keepindexed
            if (name.Equals("KeepIndexed", StringComparison.InvariantCultureIgnoreCase))
                return;

            DataPropertyContainer.SetProperty(name, value);
        }

        object IDataPropertiesAccessor.GetProperty(string name)
        {
            return DataPropertyContainer.GetProperty(name);
        }

        bool IDataPropertiesAccessor.PropertyExists(string name)
        {
            return DataPropertyContainer.PropertyExists(name);
        }

        bool IDataPropertiesAccessor.HasPropertyValue(string name)
        {
            return DataPropertyContainer.HasPropertyValue(name);
        }

        IEnumerable<string> IDataPropertiesAccessor.PropertyNames
        {
            get { return ((IDataPropertiesAccessor)DataPropertyContainer).PropertyNames; }
        }
        #endregion
        #endregion

        #region IDataPropertyContainerOwner Members

        DataPropertyClass IDataPropertyContainerOwner.DataPropertyClass
        {
            // Marks this container's owner as a column, so the registry resolves column-level
            // property definitions for it.
            get { return DataPropertyClass.Column; }
        }

        Guid IDataPropertyContainerOwner.OwnerIdentifier
        {
            // Property ownership is keyed by the id of the owning DataColumn, so this throws until
            // the impl is attached.
            get { return DataColumn.Id; }
        }

        DataPropertyContainerOverrides IDataPropertyContainerOwner.Overrides
        {
            get { return GetOverrides(); }
        }

        #endregion
        #region computers

        #region core compute

        /// <summary>
        /// Shared by all column impls. When a property is not set on this column, its value is read
        /// from the implementation column's properties through BackupContainer_.
        /// </summary>
        protected static readonly List<ImmutableBackupContainerOverride> containerOverrides = GetDefaultContainerOverride();

        /// <summary>
        /// These delegates are cached as static fields so that each instance registers the same
        /// delegate objects rather than allocating new ones.
        /// </summary>
        private static readonly StatelessDependencyDeclarer IsValidStatelessTrigger = IsValidStatelessTrigger_;

        private static readonly StatelessPropertyComputer<bool> IsValidStatelessCompute = IsValidStatelessCompute_;

        private static readonly StatelessDependencyDeclarer BaseColumnTrigger = BaseColumnTrigger_;

        private static readonly StatelessPropertyComputer<IDataColumn> BaseColumnCompute = BaseColumnCompute_;

        private static readonly StatelessDependencyDeclarer CoreColumnTrigger = CoreColumnTriggerImplementation;


        private static Trigger CoreColumnTriggerImplementation(DocumentNode node)
        {
            return ((DataColumnImpl)node).GetCoreColumnTrigger();
        }

        /// <summary>
        /// Declares what the base column depends on. Hierarchy columns depend only on the core
        /// column. All other columns are also recomputed when an assigned property, the document
        /// default properties, a property definition's value or name, or the owning column's name
        /// changes, since each of these feeds into the clone made in BaseColumnCompute_.
        /// </summary>
        private static Trigger BaseColumnTrigger_(DocumentNode node)
        {
            DataColumnImpl column = (DataColumnImpl)node;

            var coreColumnTrigger = column.GetCoreColumnTrigger();

            // CloneAndUpdateProperties is used for hierarchy columns and does not read these
            // property triggers. Adding a dependency to the hierarchy path therefore needs a
            // matching trigger here.
            if (column is IHierarchyColumnImpl)
            {
                return coreColumnTrigger; // does not get affected by properties. just return trigger
            }

            var localPropertiesTrigger = Trigger.CreatePropertyTrigger(column.DataPropertyContainer, MultipleInstanceDataPropertyContainer<DataColumnImpl>.PropertyNames.AssignedProperties);

            var defaultPropertiesTrigger = Trigger.CreatePropertyTrigger(column.DefaultProperties, DataPropertyRegistry.PropertyNames.ColumnProperties);
            var propertyDefinitionTrigger = Trigger.CreateSubTreeTrigger(column.DefaultProperties.ColumnProperties, typeof(DataProperty), DataProperty.PropertyNames.Value, DataProperty.PropertyNames.Name);
            // The name is part of the derived clone, so renaming the owning DataColumn has to
            // invalidate the base column.
            var nameChangeTrigger = Trigger.CreatePropertyTrigger(column.Context.GetAncestor<DataColumn>(), DataColumn.PropertyNames.Name);

            return Trigger.CreateCompositeTrigger(localPropertiesTrigger, defaultPropertiesTrigger, coreColumnTrigger, propertyDefinitionTrigger, nameChangeTrigger);
        }

        /// <summary>
        /// Derives the working column from the core column. A cached data column is cloned with
        /// this column's assigned and default properties, name and optional type change. A cached
        /// hierarchy column is handed to the subclass to clone. Any other core column type throws.
        /// </summary>
        private static IDataColumn BaseColumnCompute_(DocumentNode node)
        {
            DataColumnImpl column = (DataColumnImpl)node;

            IDataColumn sourceColumn = column.GetCoreColumn();

            CachedDataColumn cachedColumn = sourceColumn as CachedDataColumn;
            if (cachedColumn != null)
            {
                // unwrap source column.
                return cachedColumn.DerivedClone(column.DataPropertyContainer.AssignedProperties, column.DefaultProperties, column.Name, column.GetColumnType());
            }

            CachedHierarchyColumn hierarchyColumn = sourceColumn as CachedHierarchyColumn;
            if (hierarchyColumn != null)
            {
                // hierarchy
                return column.CloneAndUpdateProperties(hierarchyColumn);
            }

            throw new InvalidOperationException("Unknown column type.");
        }

        protected abstract CachedHierarchyColumn CloneAndUpdateProperties(CachedHierarchyColumn coreColumn);

        /// <summary>
        /// Gets a colomn type if you want to change column type of base column.
        /// </summary>
        protected abstract DataColumnType? GetColumnType();

        /// <summary>
        /// Gets core (source or backup) column of this column.
        /// Core column is used to generate base column.
        /// </summary>
        protected abstract IDataColumn GetCoreColumn();

        /// <summary>
        /// Gets a trigger for core column.
        /// </summary>
        protected abstract Trigger GetCoreColumnTrigger();

        #endregion

        #region internal validation

        [DoNotUseOutsideAssembly]
        internal abstract Trigger IsValidTrigger();

        [DoNotUseOutsideAssembly]
        internal abstract ValidationResult IsValidCompute();

        private static Trigger IsValidStatelessTrigger_(DocumentNode node)
        {
            return ((DataColumnImpl)node).IsValidTrigger();
        }

        private static bool IsValidStatelessCompute_(DocumentNode node)
        {
            return ((DataColumnImpl)node).IsValidCompute().IsValid;
        }

        #endregion

        #region computers for properties and values

        #region value comparer and formatter

        private static Trigger RowValuesTrigger_(DocumentNode node)
        {
            return ((DataColumnImpl)node).RowValuesTrigger();
        }

        private static IComparer RowValuesComparer_(DocumentNode node)
        {
            // Reading RowValues computes the base column, so a comparer lookup can trigger a clone
            // of the core column.
            return ((DataColumnImpl)node).RowValues.Comparer;
        }

        private static IDataFormatter RowValuesFormatter_(DocumentNode node)
        {
            return ((DataColumnImpl)node).RowValues.Formatter;
        }

        private static IDataPropertiesAccessor BackupContainer_(DocumentNode node)
        {
            return ((DataColumnImpl)node).GetBackupDataPropertyContainer();
        }

        /// <summary>
        /// Subclasses can supply a different fallback. The default reads through
        /// ImplementationColumn, which is null for hierarchy columns.
        /// </summary>
        protected virtual IDataPropertiesAccessor GetBackupDataPropertyContainer()
        {
            return ImplementationColumn.Properties;
        }

        private static Trigger ComparerTrigger_(DocumentNode node)
        {
            return ((DataColumnImpl)node).ComparerTrigger();
        }

        private static Trigger FormatterTrigger_(DocumentNode node)
        {
            return ((DataColumnImpl)node).FormatterTrigger();
        }
        #endregion

        private static List<ImmutableBackupContainerOverride> GetDefaultContainerOverride()
        {
            return new List<ImmutableBackupContainerOverride> { new ImmutableBackupContainerOverride(BackupContainer_) };
        }

        /// <summary>
        /// Gets dictionary of propery override that all column impl share
        /// </summary>
        protected static Dictionary<string, DataPropertyOverride> GetDefaultPropertyOverridesStatic()
        {
            // Comparer and Formatter are read from the row values of the base column. They are
            // invalidated through ComparerTrigger and FormatterTrigger, which by default fire when
            // BaseColumn changes.
            return new Dictionary<string, DataPropertyOverride>
            {
                { "Comparer", new DataPropertyOverride<IComparer>(RowValuesComparer_, ComparerTrigger_) },
                { "Formatter", new DataPropertyOverride<IDataFormatter>(RowValuesFormatter_, FormatterTrigger_) },
            };
        }

        #region value property overrides

        private static Trigger NameTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((DataColumnImpl)node).DataColumn, DataColumn.PropertyNames.Name);
        }

        private static void NameSetter_(string value, DocumentNode node)
        {
            ((DataColumnImpl)node).DataColumn.Name = value;
        }

        private static string NameGetter_(DocumentNode node)
        {
            return ((DataColumnImpl)node).Name;
        }

        private static Trigger IsValidTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((DataColumnImpl)node).DataColumn, DataColumn.PropertyNames.IsValid);
        }

        private static string ExternalId_(DocumentNode node)
        {
            return ((DataColumnImpl)node).DataColumn.ExternalId;
        }

        private static string ExternalName_(DocumentNode node)
        {
            return ((DataColumnImpl)node).DataColumn.ExternalName;
        }

        private static Trigger DataTypeTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((DataColumnImpl)node).DataColumn, DataColumn.PropertyNames.DataType);
        }

        private static DataType DataType_(DocumentNode node)
        {
            return ((DataColumnImpl)node).DataColumn.DataType;
        }

        private static bool IsValid_(DocumentNode node)
        {
            return ((DataColumnImpl)node).DataColumn.IsValid;
        }

        /// <summary>
        /// Gets dictionary of propery override that all column impl share
        /// </summary>
        protected static Dictionary<string, DataPropertyOverride> GetValuePropertyOverridesStatic()
        {
            // These value properties are forwarded to the owning DataColumn. Only Name can be set.
            // ExternalName and ExternalId use a trigger that never fires, so they are treated as
            // fixed for the column's lifetime.
            return new Dictionary<string, DataPropertyOverride>
            {
                { "Name", new DataPropertyOverride<string>(NameGetter_, NameSetter_, NameTrigger_) },
                { "ExternalName", new DataPropertyOverride<string>(ExternalName_, Trigger.StatelessNeverTrigger) },
                { "ExternalId", new DataPropertyOverride<string>(ExternalId_, Trigger.StatelessNeverTrigger) },
                { "DataType", new DataPropertyOverride<DataType>(DataType_, DataTypeTrigger_) },
                { "IsValid", new DataPropertyOverride<bool>(IsValid_, IsValidTrigger_) },
            };
        }

        #endregion

        #endregion

        #endregion

        #region fields
        /// <summary>
        /// The base column is recomputed after load, so it is not serialized.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<IDataColumn> baseColumn;
        /// <summary>
        /// This field is not marked NonSerialized. Its value is recreated by InitRuntimeProperties
        /// in the serialization constructor.
        /// </summary>
        private readonly RuntimeProperty<bool> isValid;
        private readonly DataPropertyContainer dataPropertyContainer;

        [NonSerialized]
        private readonly DataColumnProperties columnProperties;
        #endregion
        #region private properties
        /// <summary>
        /// This class holds external names and Ids that are used when persisting references to document properties.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }
            public static readonly PropertyName DataPropertyContainer = CreatePropertyName("DataPropertyContainer");
            public static readonly PropertyName IsValid = CreatePropertyName("IsValid");
        }
        #endregion
        #region private methods

        /// <summary>
        /// This columns data type.
        /// </summary>
        internal virtual DataType DataType
        {
            // Falls back to String when there is no implementation column, for example for
            // hierarchy columns.
            get { return ImplementationColumn != null ? ImplementationColumn.DataType : DataType.String; }
        }

        /// <summary>
        /// Trigger for data type
        /// </summary>
        internal virtual Trigger DataTypeTrigger
        {
            // Data type follows the base column, so it uses the same dependency set as BaseColumn.
            get { return BaseColumnTrigger(this); }
        }


        /// <summary>
        /// Original data type, before any data type changing has occured locally.
        /// </summary>
        internal virtual DataType OriginalDataType
        {
            get { return ImplementationColumn != null ? ImplementationColumn.DataType : DataType.String; }
        }

        /// <summary>
        /// Original formatter, before any local formatter changing has occured.
        /// </summary>
        internal virtual IDataFormatter OriginalFormatter
        {
            // Without an implementation column, the String type's formatter is used, so that this
            // never returns null for lack of a column.
            get { return ImplementationColumn != null ? ImplementationColumn.Properties.Formatter : DataType.String.Formatter; }
        }

        [DoNotUseOutsideAssembly]
        internal virtual CxxDataColumn ImplementationColumn
        {
            // Null when the base column is a hierarchy column rather than a cached data column.
            // The DataType and formatter members below fall back to String for that case.
            get { return (baseColumn.Value as CachedDataColumn)?.ImplementationColumn; }
        }

        /// <summary>
        /// Obtains the hierarchy of the corresponding CxxDataHierarchy.
        /// Is used when calling ExecutionPlanner to save the CxxDataHierarchy as a intermediate result.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal CxxDataHierarchyImpl ImplementationHierarchy
        {
            // Null unless the base column is a cached hierarchy column whose hierarchy is a
            // CxxDataHierarchyImpl.
            get { return (baseColumn.Value as CachedHierarchyColumn)?.ImplementationHierarchy as CxxDataHierarchyImpl; }
        }

        [DoNotUseOutsideAssembly]
        internal Trigger RowValuesTrigger()
        {
            // Row values, the comparer and the formatter are all derived from the base column, so
            // a change to BaseColumn is what invalidates them.
            return Trigger.CreatePropertyTrigger(this, PropertyNames.BaseColumn);
        }

        internal virtual Trigger ComparerTrigger()
        {
            return RowValuesTrigger();
        }

        internal virtual Trigger FormatterTrigger()
        {
            return RowValuesTrigger();
        }

        [DoNotUseOutsideAssembly]
        internal DataValueCollection RowValuesCompute()
        {
            // Throws through the base column computation when the core column is of neither cached
            // type.
            return baseColumn.Value.RowValues;
        }

        [DoNotUseOutsideAssembly]
        internal virtual DataHierarchy HierarchyCompute()
        {
            return baseColumn.Value.Hierarchy;
        }

        /// <summary>
        /// Method used by legacy to migrate virtual columns.
        /// </summary>
        internal virtual void AddHistoryForColumnsThatAreReallyInTheTree(DataHistoryBuilder builder)
        {
        }

        internal virtual bool IsSourceColumn
        {
            get { return false; }
        }

        /// <summary>
        /// Returns whether the data adapter can access the column or should be kept when the data table is 
        /// changed to and external data table (and dependant replaced by other columns e.g. current column becomes an empty column).
        /// </summary>
        /// <param name="capabilities">A set of capabilities representing what the data adapter can do.</param>
        /// <returns>Returns true if the data adapter can access the column.</returns>
        [DoNotUseOutsideAssembly]
        internal virtual bool KeepWhenReplacingWithExternalTable(DataAdapterCapabilities capabilities)
        {
            // By default, a column is replaced when the data table is switched to an external
            // table.
            return false;
        }

        [DoNotUseOutsideAssembly]
        internal virtual DataRowReader GetPreviewReader(int maxRows)
        {
            // Subclasses that support previews override this. The base returns null to mean no
            // preview reader.
            return null;
        }

        /// <summary>
        /// Gets the default data property registry of the document.
        /// </summary>
        protected DataPropertyRegistry DefaultProperties
        {
            get
            {
                // Throws when the node has no DataManager service, which happens when it is not
                // attached to a document. The BaseColumn trigger and compute both reach this.
                DataManager dataManager = Context.GetService<DataManager>();
                if (dataManager == null)
                {
                    throw new InvalidOperationException("Could not find the DataManager. This DataColumnImpl is not properly attached to the document");
                }

                return dataManager.Properties;
            }
        }

        internal MultipleInstanceDataPropertyContainer<DataColumnImpl> DataPropertyContainer
        {
            // Returns null when the container was not created as a
            // MultipleInstanceDataPropertyContainer. The constructors here always create or
            // restore that type.
            get { return dataPropertyContainer as MultipleInstanceDataPropertyContainer<DataColumnImpl>; }
        }
        #endregion
    }
}
