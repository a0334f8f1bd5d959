using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Builder for properties of the <see cref="ImmutableDataColumn"/>.
    /// </summary>
    internal sealed class ImmutableDataColumnPropertiesBuilder : IDataPropertyContainer, IDataPropertiesAccessor
    {
        /// <summary>
        /// The builder never holds values itself; every read and write goes through this container,
        /// which is either a fresh unbound container or a wrapper over an existing accessor.
        /// </summary>
        private readonly IDataPropertyContainer properties;

        /// <summary>
        /// Creates a new <see cref="ImmutableDataColumnPropertiesBuilder"/> instance.
        /// </summary>
        public ImmutableDataColumnPropertiesBuilder()
        {
            // An empty unbound container, so a column's metadata can be filled in before the
            // column exists.
            this.properties = new UnboundPropertyContainer();
        }

        /// <summary>
        /// Creates a new <see cref="ImmutableDataColumnPropertiesBuilder"/> instance that wraps another
        /// <see cref="IDataPropertiesAccessor"/>.
        /// </summary>
        /// <param name="propertiesAccessor">The <see cref="IDataPropertiesAccessor"/> to wrap.</param>
        public ImmutableDataColumnPropertiesBuilder(IDataPropertiesAccessor propertiesAccessor)
        {
            // Reads and writes pass through to the wrapped accessor, so a builder can start from
            // an existing column's properties.
            this.properties = new WrappedPropertyContainer(propertiesAccessor);
        }

        /// <summary>
        /// Builds the corresponding <see cref="ImmutableDataColumnProperties"/> instance.
        /// </summary>
        /// <returns>A new <see cref="ImmutableDataColumnProperties"/> instance.</returns>
        public ImmutableDataColumnProperties Build()
        {
            // The container is cast to IDataPropertiesAccessor, so both container types must
            // implement that interface or this cast throws. The built properties share this
            // container rather than taking a copy here, so setting values on the builder after
            // Build() also reaches the built instance.
            return new ImmutableDataColumnProperties((IDataPropertiesAccessor)this.properties);
        }

        #region IUnboundPropertyContainer Members

        /// <summary>
        /// The registry-taking overloads are explicit and only forward; the public overloads below
        /// leave the registry out.
        /// </summary>
        IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
        {
            return this.properties.GetPropertyNames(propertyRegistry);
        }

        object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)properties).GetProperty(propertyRegistry, name);
        }

        bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)properties).PropertyExists(propertyRegistry, name);
        }

        bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)properties).HasPropertyValue(propertyRegistry, name);
        }

        #endregion

        #region IDataPropertiesAccessor Members

        /// <summary>
        /// Gets the data type.
        /// </summary>
        public DataType DataType
        {
            get { return (DataType)((IDataPropertiesAccessor)this.properties).GetProperty(DataColumnProperties.DefaultProperties.DataType); }
            set { this.properties.SetProperty(DataColumnProperties.DefaultProperties.DataType, value); }
        }

        /// <summary>
        /// Gets the column name.
        /// </summary>
        public string Name
        {
            get { return (string)((IDataPropertiesAccessor)this.properties).GetProperty(DataColumnProperties.DefaultProperties.Name); }
            set { this.properties.SetProperty(DataColumnProperties.DefaultProperties.Name, value); }
        }

        /// <summary>
        /// Gets a comparer used to compare two cell values. The <see cref="IComparer"/>
        /// must be able to sort the values that the <see cref="IDataValueCursor"/>s associated
        /// with the column can return.
        /// </summary>
        public IComparer Comparer
        {
            get { return (IComparer)((IDataPropertiesAccessor)this.properties).GetProperty(DataColumnProperties.DefaultProperties.Comparer); }
            set { this.properties.SetProperty(DataColumnProperties.DefaultProperties.Comparer, value); }
        }

        /// <summary>
        /// Gets an optional display name of the column that was used in the external source (i.e. database, file) from
        /// which it was originally imported. <c>null</c> indicates that the column has no external name.
        /// </summary>
        public string ExternalName
        {
            get { return (string)((IDataPropertiesAccessor)this.properties).GetProperty(DataColumnProperties.DefaultProperties.ExternalName); }
            set { this.properties.SetProperty(DataColumnProperties.DefaultProperties.ExternalName, value); }
        }

        /// <summary>
        /// Gets an optional identifier of the column that was used in the external source (i.e. database, file) from
        /// which it was originally imported. <c>null</c> indicates that the column has no external id.
        /// </summary>
        public string ExternalId
        {
            get { return (string)((IDataPropertiesAccessor)this.properties).GetProperty(DataColumnProperties.DefaultProperties.ExternalId); }
            set { this.properties.SetProperty(DataColumnProperties.DefaultProperties.ExternalId, value); }
        }

        /// <summary>
        /// Gets the column type.
        /// </summary>
        public DataColumnType ColumnType
        {
            // This pair goes through the builder's own public GetProperty and SetProperty, which
            // forward to the same container as the other properties.
            get { return (DataColumnType)GetProperty(DataColumnProperties.DefaultProperties.ColumnType); }
            set { SetProperty(DataColumnProperties.DefaultProperties.ColumnType, value); }
        }

        /// <summary>
        /// Gets the formatter for formatting values in the column.
        /// </summary>
        public IDataFormatter Formatter
        {
            get { return (IDataFormatter)((IDataPropertiesAccessor)this.properties).GetProperty(DataColumnProperties.DefaultProperties.Formatter); }
            set { this.properties.SetProperty(DataColumnProperties.DefaultProperties.Formatter, value); }
        }

        #endregion

        #region IUnboundPropertyContainer Members

        /// <summary>
        /// Gets all the names of the properties currently present in the property container.
        /// </summary>
        public IEnumerable<string> PropertyNames
        {
            get { return this.properties.PropertyNames; }
        }

        /// <summary>
        /// Sets the property value for a given property. Throws exceptions if the property
        /// name is unknown.
        /// </summary>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">New property value.</param>
        public void SetProperty(string name, object value)
        {
            this.properties.SetProperty(name, value);
        }

        /// <summary>
        /// Gets the property value for a given property. Throws exceptions if the
        /// property name is unknown.
        /// </summary>
        /// <param name="name">Name of the property to get.</param>
        /// <returns>Property value.</returns>
        public object GetProperty(string name)
        {
            return ((IDataPropertiesAccessor)this.properties).GetProperty(name);
        }

        /// <summary>
        /// Gets a value indicating if a property exists or not in the property collection.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <returns><c>true</c> if the property exists; otherwise <c>false</c>.</returns>
        public bool PropertyExists(string name)
        {
            return ((IDataPropertiesAccessor)this.properties).PropertyExists(name);
        }

        /// <summary>
        /// Returns true if the property value has been set. During migration of documents to 6.0
        /// there are certain properties that needs to be reset to settings other then the property defaults
        /// and then return <see langword="true"/> if the properties have been set, compared to the default
        /// value defined by the <see cref="DataType"/>.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns><see langword="true"/> if the property value has been set; otherwise <see langword="false"/>.</returns>
        public bool HasPropertyValue(string name)
        {
            // This returns PropertyExists, not HasPropertyValue, so any property the container
            // knows counts as having a value, even one that was never set.
            return ((IDataPropertiesAccessor)this.properties).PropertyExists(name);
        }
        #endregion
    }
}
