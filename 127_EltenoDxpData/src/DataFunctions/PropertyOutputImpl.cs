using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// An output that provides a dependency on a data property and sets its result to that property when the producer is updated
    /// </summary>
    [Serializable, PersistenceVersion(6, 0), DoNotUseOutsideAssembly]
    internal sealed class PropertyOutputImpl : DataFunctionOutputImpl, IDependentComponent
    {
        /// <summary>
        /// Debug messages are formatted only when debug logging is enabled, so creating and
        /// updating outputs costs nothing extra otherwise.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PropertyOutputImpl));

        /// <summary>Property names of data manager output.</summary>
        public new abstract class PropertyNames : DataFunctionOutputImpl.PropertyNames
        {
        }

        /// <summary>
        /// These names key the persisted fields. Renaming them would stop saved documents from
        /// loading these values.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName PropertyName = CreatePropertyName("PropertyName");
            public static readonly PropertyName PropertyClass = CreatePropertyName("PropertyClass");
            public static readonly PropertyName PropertyContainer = CreatePropertyName("PropertyContainer");
        }

        private readonly string propertyName;
        private readonly DataPropertyClass propertyClass;
        private readonly UndoableCrossReferenceProperty<DataPropertyContainer> propertyContainer;
        private readonly UndoableProperty<PropertyReference> propertyReference;

        /// <summary>
        /// Uses an empty transformation list and no input parameter to adapt selections from.
        /// </summary>
        internal PropertyOutputImpl(string propertyName, DataPropertyContainer propertyContainer) 
            :this(propertyName, propertyContainer, new List<DataTransformation>(), null)
        {
        }

        /// <summary>
        /// Name and class are read-only once set. The container and the reference are undoable, and
        /// the reference stays null until the first result arrives.
        /// </summary>
        internal PropertyOutputImpl(string propertyName, DataPropertyContainer propertyContainer, IEnumerable<DataTransformation> transformations, InputParameter inputParameterToAdaptSelectionsFrom) 
            : base(transformations, inputParameterToAdaptSelectionsFrom)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
            Robustness.ValidateArgumentNotNull("propertyContainer", propertyContainer);

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Creating property output for property '{0}' of class '{1}'.", propertyName, propertyContainer.DataPropertyClass);
            }

            CreateReadOnlyProperty(PrivatePropertyNames.PropertyName, propertyName, out this.propertyName);
            // The class is copied from the container now, so history can still report it after the
            // container is gone.
            CreateReadOnlyProperty(PrivatePropertyNames.PropertyClass, propertyContainer.DataPropertyClass, out this.propertyClass);
            CreateProperty(PrivatePropertyNames.PropertyContainer, out this.propertyContainer, propertyContainer);
            // The reference starts as null. UpdateResult uses that null to tell a first run, which
            // creates the property, from later runs that only set its value.
            CreateProperty(PropertyNames.Reference, out propertyReference, null);
        }

        private PropertyOutputImpl(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
            : base (info, context)
        {
            // Fields are read back under the same names GetObjectData wrote them with. Both sides
            // must change together.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PropertyName, out propertyName);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PropertyClass, out propertyClass);
            DeserializeProperty(info, context, PrivatePropertyNames.PropertyContainer, out propertyContainer);
            DeserializeProperty(info, context, PropertyNames.Reference, out propertyReference);
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <returns>The name of the property.</returns>
        public string PropertyName { get { return propertyName; } }

        /// <summary>
        /// Gets the data property class of the property.
        /// </summary>
        /// <returns>Data property class of the property.</returns>
        public DataPropertyClass PropertyClass { get { return propertyClass; } }

        /// <summary>
        /// Is null until the first successful update has set a reference.
        /// </summary>
        private ManagedDataProperty ResultingProperty
        {
            get
            {
                if (PropertyReference == null)
                {
                    return null;
                }

                return PropertyReference.ManagedDataProperty;
            }
        }

        /// <summary>
        /// These outputs are kept out of dependency cycle descriptions, and the empty display name
        /// is never shown.
        /// </summary>
        bool IDependentComponent.ShouldBePresentInCycleDescriptions
        {
            get { return false; }
        }

        string IDependentComponent.DisplayName
        {
            get { return string.Empty; }
        }

        internal override Elteno.Dxp.Data.Columns.MapperReference Reference
        {
            get { return PropertyReference; }
        }

        internal PropertyReference PropertyReference { get { return propertyReference.Value; } private set { propertyReference.Value = value; } }
        private DataPropertyContainer PropertyContainer { get { return propertyContainer.Value; } }


        /// <summary>
        /// Create a property output mapping with a column as target.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the mapped property. Note that the name ay change if the final property applied has a different
        /// name for clarity reasons. In this case the <see cref="PropertyOutputImpl.PropertyReference"/> can be used to
        /// resolve the actually set property.
        /// </param>
        /// <param name="column">The column to which the property is applied.</param>
        /// <returns>A new property output mapping.</returns>
        public static PropertyOutputImpl CreateColumnPropertyMapping(string propertyName, DataColumn column)
        {
            Robustness.ValidateArgumentNotNull("column", column);

            return new PropertyOutputImpl(propertyName, column.DataPropertyContainer);
        }

        /// <summary>
        /// Create a property output mapping with a datatable as target
        /// </summary>
        /// <param name="propertyName">
        /// The name of the mapped property. Note that the name ay change if the final property applied has a different
        /// name for clarity reasons. In this case the <see cref="PropertyOutputImpl.PropertyReference"/> can be used to
        /// resolve the actually set property.
        /// </param>
        /// <param name="dataTable">The dataTable to which the property is applied.</param>
        /// <returns>A new property output mapping</returns>
        public static PropertyOutputImpl CreateDataTablePropertyMapping(string propertyName, DataTable dataTable)
        {
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);

            return new PropertyOutputImpl(propertyName, dataTable.DataPropertyContainer);
        }

        /// <summary>
        /// Create a property output mapping with a document as target
        /// </summary>
        /// <param name="propertyName">
        /// The name of the mapped property. Note that the name ay change if the final property applied has a different
        /// name for clarity reasons. In this case the <see cref="PropertyOutputImpl.PropertyReference"/> can be used to
        /// resolve the actually set property.
        /// </param>
        /// <param name="documentPropertiesProvider">The document to which the property is applied.</param>
        /// <returns>A new property output mapping</returns>
        public static PropertyOutputImpl CreateDocumentPropertyMapping(string propertyName, IDocumentPropertiesProvider documentPropertiesProvider)
        {
            // There is no null check here, unlike the other factories. A null provider throws when
            // its container is read, before the constructor's own validation runs.
            return new PropertyOutputImpl(propertyName, documentPropertiesProvider.DataPropertyContainer);
        }

        /// <summary>
        /// The output has no hard dependencies. It depends softly only on the data function that
        /// contains it, so the function is evaluated first.
        /// </summary>
        ICollection<IDependentComponent> IDependentComponent.GetHardDependencies()
        {
            return new HashSet<IDependentComponent>();
        }

        ICollection<IDependentComponent> IDependentComponent.GetSoftDependencies()
        {
            return new HashSet<IDependentComponent> { Context.GetAncestor<DataFunctionImpl>() };
        }

        /// <summary>
        /// Adds details by container class. A table or column that is no longer found is recorded
        /// as the "None" resource text rather than left out.
        /// </summary>
        internal override void AddDataHistory(DataHistoryBuilder outputEntry)
        {
            var resultingProperty = ResultingProperty;
            switch (PropertyClass)
            {
                case DataPropertyClass.Analysis:
                    outputEntry.AddDetail(Properties.Resources.DataTableHistory_OutputType, Properties.Resources.DataTableHistory_DocumentPropertyHeader);
                    break;
                case DataPropertyClass.Table:
                    outputEntry.AddDetail(Properties.Resources.DataTableHistory_OutputType, Properties.Resources.DataTableHistory_DataTablePropertyHeader);
                    outputEntry.AddDetail(Properties.Resources.DataTableHistory_DataTable, resultingProperty?.GetOwningDataTable()?.Name ?? Properties.Resources.None);
                    break;
                case DataPropertyClass.Column:
                    outputEntry.AddDetail(Properties.Resources.DataTableHistory_OutputType, Properties.Resources.DataTableHistory_ColumnPropertyHeader);
                    outputEntry.AddDetail(Properties.Resources.DataTableHistory_DataTable, resultingProperty?.GetOwningDataTable()?.Name ?? Properties.Resources.None);
                    outputEntry.AddDetail(Properties.Resources.DataTableHistory_Column, resultingProperty?.GetOwningDataColumn()?.Name ?? Properties.Resources.None);
                    break;
            }

            // Records the requested name, which can differ from the name of the property actually
            // set.
            outputEntry.AddDetail(Properties.Resources.DataTableHistory_Property, PropertyName);

            AddDefaultDataHistoryInformation(outputEntry);
        }

        internal override DataFunctionOutput CreateOutputMapping()
        {
            return new PropertyOutput(this);
        }

        /// <summary>
        /// Once a property has been resolved, that property is the dependency. Before the first
        /// run, an existing property of the requested name is used. If none exists, nothing is
        /// declared, because the property is created only on update.
        /// </summary>
        internal override void ProvideDependencies(HashSet<IDependentComponent> producersToAddDependenciesTo, HashSet<IDependentComponent> producersToReplaceDependencies)
        {
            if (ResultingProperty != null)
            {
                producersToReplaceDependencies.Add(ResultingProperty);
            }
            else
            {
                if (PropertyContainer != null && PropertyContainer.PropertyExists(PropertyName))
                {
                    producersToReplaceDependencies.Add(PropertyContainer.GetManagedDataProperty(PropertyName, this));
                }
            }
        }

        /// <summary>
        /// The first run validates the result and creates the property if it is missing. Later runs
        /// only write the value, and a type change is refused.
        /// </summary>
        internal override void UpdateResult(CxxViewResult result, DataFunctionImpl function)
        {
            var notificationService = Context.GetService<NotificationService>();

            if (PropertyReference == null)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Creating initial output for property '{0}' of class '{1}'.", propertyName, propertyClass);
                }

                var properties = function.Context.GetService<DataManager>().Properties;
                DataType resultingDataType;
                var valueFromResult = GetScalarValue(result.Columns, out resultingDataType); 

                // Each failed check shows a warning and returns without setting the reference, so
                // the next update tries creation again.
                if (valueFromResult == null)
                {
                    notificationService.AddWarningNotification(Properties.Resources.DataFunctionMissingPropertyValue, Properties.Resources.DataFunctionNoPropertyReturnedFromTheServer, string.Empty);
                    return;
                }

                if (!valueFromResult.HasValidValue)
                {
                    notificationService.AddWarningNotification(Properties.Resources.DataFunctionInvalidPropertyValue, Properties.Resources.DataFunctionInvalidPropertyValueSummary, string.Empty);
                    return;
                }

                if (PropertyContainer == null)
                {
                    notificationService.AddWarningNotification(Properties.Resources.DataFunctionPropertyHasBeenRemoved, Properties.Resources.DataFunctionPropertyHasBeenRemovedSummary, string.Empty);
                    return;
                }

                var propertyContainerClass = PropertyContainer.DataPropertyClass;

                // Names reserved for the container class are rejected before any property is
                // looked up or created.
                if (DataPropertyRegistry.ReservedPropertyName(propertyContainerClass, propertyName))
                {
                    notificationService.AddWarningNotification(Properties.Resources.DataFunctionInvalidPropertyName, DataPropertyRegistry.GetReservedPropertyNameNotAllowedErrorMessage(propertyContainerClass, propertyName), string.Empty);
                    return;
                }

                DataProperty dataProperty;

                // The new property takes the result's data type. That type then becomes fixed,
                // because later updates refuse any type change.
                if (!properties.TryGetProperty(propertyContainerClass, propertyName, out dataProperty))
                {
                    // if not existing, create property of type coming back from result
                    dataProperty = DataProperty.CreateCustomPrototype(propertyName, resultingDataType, DataProperty.DefaultAttributes | DataPropertyAttributes.IsPropagated);
                    properties.AddProperty(propertyContainerClass, dataProperty);
                }

                // set the property
                PropertyContainer.SetProperty(dataProperty.Name, valueFromResult.ValidValue);

                // set the reference so that the mapping can be up to date and serialization later on works
                PropertyReference = new PropertyReference(PropertyContainer.GetManagedDataProperty(dataProperty.Name, this));
            }
            else
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Updating value for property '{0}' of class '{1}'.", propertyName, propertyClass);
                }

                // An empty result gives a null value and a null type here.
                DataType resultingDataType = null;
                var valueFromResult = GetScalarValue(result.Columns, out resultingDataType);

                // make sure that we are not attempting to change datatype of an existing property
                if (PropertyReference.HasReference)
                {
                    // An empty result reaches this check with a null type. That also counts as a
                    // mismatch and throws.
                    if (resultingDataType != PropertyReference.DataType)
                    {
                        throw ExceptionHelper.InvalidOperation(
                            "Changing datatype of an existing property is not allowed. Old datatype: {0}, new datatype: {1}",
                            PropertyReference.DataType, resultingDataType);
                    }

                    if (!valueFromResult.HasValidValue)
                    {
                        notificationService.AddWarningNotification(Properties.Resources.DataFunctionInvalidPropertyValue, Properties.Resources.DataFunctionInvalidPropertyValueSummary, string.Empty);
                        return;
                    }

                    PropertyReference.Value = valueFromResult.ValidValue;
                    return;
                }

                // the reference is no longer valid since the property has been removed
                notificationService.AddWarningNotification(Properties.Resources.DataFunctionPropertyHasBeenRemoved, Properties.Resources.DataFunctionPropertyHasBeenRemovedSummary, string.Empty);
            }
        }

        /// <summary>
        /// Nothing is marked as refreshing, so the returned restore action does nothing.
        /// </summary>
        internal override Action SetRefreshing()
        {
            // property output does not actually need to trigger any additional dependencies
            return () => { };
        }

        /// <summary>
        /// The field order does not matter to deserialization, but the names must match the
        /// deserializing constructor.
        /// </summary>
        protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PropertyName, propertyName);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PropertyClass, propertyClass);
            SerializeProperty(info, context, propertyContainer);
            SerializeProperty(info, context, propertyReference);
        }

        /// <summary>
        /// Only the first row of the first column is used, and any further rows or columns are
        /// ignored. Null or empty input gives null and sets the type to null.
        /// </summary>
        private static DataValue GetScalarValue(IList<CxxDataColumn> result, out DataType dataType)
        {
            if (result == null || result.Count < 1 || result[0].RowValues.Count == 0)
            {
                dataType = null;
                return null;
            }

            dataType = result[0].Properties.DataType;
            return result[0].RowValues.GetValue_POOR_PERFORMANCE(0);
        }
    }
}
