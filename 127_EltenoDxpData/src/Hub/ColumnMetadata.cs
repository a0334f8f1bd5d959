using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Hub
{
    /// <summary>
    /// Contains all metadata relevant for a column during a query execution.
    /// </summary>
    internal sealed class ColumnMetadata : IDataPropertiesAccessor
    {
        private readonly IDataPropertiesAccessor propertyValues;
        private readonly IDataPropertyRegistry registry;
        private readonly CxxColumnId columnId;

        /// <summary>
        /// Creates an instance of <see cref="ColumnMetadata"/> class.
        /// </summary>
        /// <param name="properties">Property values.</param>
        /// <param name="dataPropertyRegistry">The <see cref="IDataPropertyRegistry"/> where the properties are defined.</param>
        /// <param name="columnId">The id of the column in a document.</param>
        public ColumnMetadata(IDataPropertiesAccessor properties, IDataPropertyRegistry dataPropertyRegistry, CxxColumnId columnId)
        {
            this.propertyValues = properties;
            this.registry = dataPropertyRegistry;
            this.columnId = columnId;
        }

        /// <summary>
        /// Gets the column id.
        /// </summary>
        public CxxColumnId ColumnId
        {
            get { return this.columnId; }
        }

        /// <summary>
        /// Gets the names of all properties.
        /// </summary>
        public IEnumerable<string> PropertyNames
        {
            get { return this.propertyValues.GetPropertyNames(this.registry); }
        }

        /// <summary>
        /// Gets the data type, as given by the property "DataType".
        /// </summary>
        public DataType DataType
        {
            // The cast throws when DataType has no value or is not a DataType.
            get { return (DataType) this.propertyValues.GetProperty("DataType"); }
        }



        #region IDataPropertiesAccessor Members

        IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
        {
            // The casts go to this class's own public members, which use the stored registry
            // instead of the given one.
            return ((IDataPropertiesAccessor)this).PropertyNames;
        }

        /// <summary>
        /// propertyRegistry is ignored here; the stored registry is used instead.
        /// </summary>
        object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)this).GetProperty(name);
        }

        bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)this).PropertyExists(name);
        }

        bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)this).HasPropertyValue(name);
        }

        #endregion

        #region Public methods for accessing properties

        /// <summary>
        /// Gets a property by its name. Check if the property exists first with the PropertyExists method.
        /// </summary>
        /// <param name="name">Name of the property to retrieve.</param>
        /// <returns>The value of the specified property.</returns>
        /// <exception cref="System.ArgumentException">The specified property does not exist.</exception>
        public object GetProperty(string name)
        {
            return this.propertyValues.GetProperty(this.registry, name);
        }

        /// <summary>
        /// Check if a specified property name is present in the class.
        /// </summary>
        /// <param name="name">Name of the property to check.</param>
        /// <returns>true if the property exists, otherwise false.</returns>
        public bool PropertyExists(string name)
        {
            return this.propertyValues.PropertyExists(this.registry, name);
        }

        /// <summary>
        /// Determines if the specified property has been set or if it will return the default value.
        /// <example>
        /// if(HasPropertyValue("Categorical")) {
        ///  cat = (bool)GetProperty("Categorical"); // we can safely get the property here since it has been set.
        /// } else { 
        ///  cat=false; // The property has not been set so return it's default value.
        /// }
        /// </example>
        /// </summary>
        /// <param name="name">Name of the property to check.</param>
        /// <returns>true if the property has been set, otherwise false.</returns>
        /// <exception cref="System.ArgumentException">The specified property does not exist.</exception>
        public bool HasPropertyValue(string name)
        {
            return this.propertyValues.HasPropertyValue(this.registry, name);
        }

        #endregion
    }
}
