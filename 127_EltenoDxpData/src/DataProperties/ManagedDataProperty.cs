/*
 * Base document node for one configured data property. It holds a cross reference to its
 * DataProperty metadata and a list of nodes that update it, and it reads and writes its value
 * through the nearest DataPropertyContainer ancestor, keyed by the metadata name. As an
 * IDependentComponent it reports its updater nodes as soft dependencies, reports no hard ones, and
 * builds a preprocessor reference that depends on its property class. Both constructors create the
 * persistent properties first and then register a Value event relay. That relay combines the
 * container's override trigger, the subclass's assigned trigger and the metadata's value trigger.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Base class for configured data properties. Contains code that are common between <see cref="DataColumnPropertyContainer">column</see>
    /// and <see cref="DataPropertyOwner">document</see> data properties.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal abstract class ManagedDataProperty : DocumentNode, IDependentComponent
    {
        /// <summary>
        /// Public document property names. Value is public, and DataProperty is kept to this
        /// assembly.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Identifies the <see cref="ManagedDataProperty.Value" /> property.
            /// </summary>
            public static readonly PropertyName Value = CreatePropertyName("Value");

            /// <summary>
            /// Identifies the <see cref="ManagedDataProperty.Metadata" /> document property.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName DataProperty = CreatePropertyName("DataProperty");
        }

        /// <summary>
        /// Dependencies is persisted under this name but is not exposed as a public property name.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName Dependencies = CreatePropertyName("Dependencies");
        }

        /// <summary>
        /// A single static delegate serves every instance; the node is passed in when the trigger
        /// is built.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ValueTrigger = ValueTrigger_;

        private readonly UndoableCrossReferenceProperty<DataProperty> dataProperty;
        private readonly UndoableCrossReferenceList<DocumentNode> dependencies;

        protected ManagedDataProperty(DataProperty dataProperty, IDependentComponent updater)
        {
            this.CreateProperty(PropertyNames.DataProperty, out this.dataProperty, dataProperty);
            this.CreateProperty(PrivatePropertyNames.Dependencies, out this.dependencies);

            // The updater is optional. When one is given, it is cast to DocumentNode, so it must
            // be a DocumentNode or the cast throws.
            if (updater != null)
            {
                this.dependencies.Add((DocumentNode)updater);
            }

            // This runs after both properties exist, because the Value trigger reads Metadata.
            this.InitializeRuntimeProperties();
        }

        protected ManagedDataProperty(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These names match those written in GetObjectData, so saved metadata and dependencies
            // are restored.
            this.DeserializeProperty(info, context, PropertyNames.DataProperty, out this.dataProperty);
            this.DeserializeProperty(info, context, PrivatePropertyNames.Dependencies, out this.dependencies);

            this.InitializeRuntimeProperties();
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <remarks>
        /// This is a <see cref="PropertyNames.Value">document property</see>.
        /// </remarks>
        public object Value
        {
            // The value is not stored on this node. This node must sit under a
            // DataPropertyContainer, whose indexer is used with the metadata name as key.
            get { return Context.GetAncestor<DataPropertyContainer>()[this.Metadata.Name]; }
            set { Context.GetAncestor<DataPropertyContainer>()[this.Metadata.Name] = value; }
        }

        /// <summary>
        /// Gets a <see cref="DataPropertyClass"/> representing the property class.
        /// </summary>
        public DataPropertyClass DataPropertyClass
        {
            get { return Context.GetAncestor<DataPropertyContainer>().DataPropertyClass; }
        }

        /// <summary>
        /// Gets the metadata for this data property.
        /// </summary>
        /// <remarks>
        /// This is a <see cref="PropertyNames.DataProperty">document property</see>.
        /// </remarks>
        public DataProperty Metadata
        {
            get { return this.dataProperty.Value; }
        }

        /// <summary>
        /// Subclasses return the trigger that fires when their own stored assignment changes; it
        /// becomes one part of the Value trigger.
        /// </summary>
        protected abstract Trigger GetAssignedTrigger();

        #region IDependentComponent Members

        bool IDependentComponent.ShouldBePresentInCycleDescriptions
        {
            get { return true; }
        }

        string IDependentComponent.DisplayName
        {
            get { return Localization.Format(Resources.DependentComponentDisplayNameProperty, GetPreprocessorReference()); }
        }

        /// <summary>
        /// Builds the preprocessor variable name for this property. The class decides which owners
        /// go into it: none for Analysis, table and column names for Column, and the table name for
        /// Table.
        /// </summary>
        public string GetPreprocessorReference()
        {
            switch (this.DataPropertyClass)
            {
                case DataPropertyClass.Analysis:
                    return Expressions.ExpressionUtilities.CreatePreprocessorVariableNameForDocumentProperty(this.Metadata.Name);
                case DataPropertyClass.Column:
                    // GetOwningDataColumn checks the class again and throws if it is not Column.
                    DataColumn column = this.GetOwningDataColumn();
                    return Expressions.ExpressionUtilities.CreatePreprocessorVariableForColumnProperty(column.Context.GetAncestor<DataTable>().Name,
                        column.Name,
                        this.Metadata.Name);
                case DataPropertyClass.Table:
                    return Expressions.ExpressionUtilities.CreatePreprocessorVariableNameForTableProperty(this.GetOwningDataTable().Name,
                        this.Metadata.Name);
                default:
                    // Any class outside the three handled cases throws instead of returning a
                    // name.
                    throw ExceptionHelper.InvalidOperation("Unknown DataPropertyClass for property '{0}'.", this.Metadata.Name);
            }
        }

        ICollection<IDependentComponent> IDependentComponent.GetHardDependencies()
        {
            // A new empty list on every call, so this property never reports hard dependencies.
            return new List<IDependentComponent>();
        }

        ICollection<IDependentComponent> IDependentComponent.GetSoftDependencies()
        {
            // A set is used so that an updater listed more than once is reported once.
            var output = new HashSet<IDependentComponent>();
            foreach (IDependentComponent load in this.dependencies)
            {
                output.Add(load);
            }
            return output;
        }

        #endregion

        /// <summary>
        /// Valid only for Column-class properties; any other class throws before the ancestor
        /// lookup.
        /// </summary>
        internal DataColumn GetOwningDataColumn()
        {
            if (this.DataPropertyClass != DataPropertyClass.Column)
            {
                throw ExceptionHelper.InvalidOperation("The {0} property is not a column property and thus does not have a data column owner.", this.Metadata.Name);
            }

            return Context.GetAncestor<DataColumn>();
        }

        [DoNotUseOutsideAssembly]
        internal void AddDependency<TUpdater>(TUpdater updater)
            where TUpdater : DocumentNode, IDependentComponent
        {
            // The check keeps the dependency list free of duplicates when the same updater is
            // added again.
            if (!this.dependencies.Contains(updater))
            {
                this.dependencies.Add(updater);
            }
        }

        /// <summary>
        /// For a table-level data property, retrieves the table that owns this property.
        /// For document-level data properties, an exception is thrown.
        /// </summary>
        /// <returns>The owning table.</returns>
        /// <exception cref="InvalidOperationException">Data properties that are not table-level data properties.</exception>
        internal DataTable GetOwningDataTable()
        {
            // Only Analysis is rejected. A Column-class property passes too and gets the table
            // that contains its column.
            if (DataPropertyClass == DataPropertyClass.Analysis)
            {
                throw ExceptionHelper.InvalidOperation("The {0} property is a document property and thus does not have a data table owner.", this.Metadata.Name);
            }

            return Context.GetAncestor<DataTable>();
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // The write order matches the reads in the serialization constructor, and both go
            // through the same property names.
            this.SerializeProperty(info, context, this.dataProperty);
            this.SerializeProperty(info, context, this.dependencies);
        }

        private static Trigger ValueTrigger_(DocumentNode node)
        {
            var self = (ManagedDataProperty)node;

            // Create the override trigger.
            Trigger overrideTrigger = self.Context.GetAncestor<DataPropertyContainer>().CreateOverrideTrigger(self.Metadata.Name);

            // Create the assigned trigger.
            Trigger assignedTrigger = self.GetAssignedTrigger();

            // Create the metadata trigger.
            Trigger metadataTrigger = Trigger.CreatePropertyTrigger(self.Metadata, DataProperty.PropertyNames.Value);

            // The composite fires when any of the three parts fires: a container override, a
            // change to the subclass's assignment, or a change to the metadata value.
            return Trigger.CreateCompositeTrigger(overrideTrigger, assignedTrigger, metadataTrigger);
        }

        private void InitializeRuntimeProperties()
        {
            // Value is a runtime event relay and is not persisted, so both constructors must call
            // this.
            this.CreateEventRelay(PropertyNames.Value, ValueTrigger);
        }
    }
}
