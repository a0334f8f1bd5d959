/*
 * Exposes one imported column, identified by its position, as a searchable property container.
 * Lookups for "Name" and "DataType" are answered from the column's own fields, and every other
 * property name is passed to the column's property accessor.
 */
using System;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Import
{
	internal sealed class SearchableColumnProperties : INamable, ISearchablePropertyContainer
	{
		readonly string name;
		readonly DataType dataType;
		readonly IDataColumnPropertiesAccessor properties;
		readonly int index;

		public SearchableColumnProperties(int index, string name, DataType dataType, IDataColumnPropertiesAccessor properties)
		{
			this.index = index;
			this.name = name;
			this.dataType = dataType;
			// A null accessor is replaced by an empty DataColumnProperties, so later lookups need
			// no null check.
			if (properties == null)
			{
				properties = new DataColumnProperties();
			}
			this.properties = properties;
		}

		public int Index
		{
			get
			{
				return index;
			}
		}

		public object GetPropertyValue(string propertyName)
		{
			// The comparison ignores case, so "name" or "NAME" also returns the column name
			// instead of a stored property.
			if (propertyName.Equals("Name", StringComparison.OrdinalIgnoreCase))
			{
				return name;
			}
			if (propertyName.Equals("DataType", StringComparison.OrdinalIgnoreCase))
			{
				return dataType;
			}
			return properties.GetProperty(propertyName);
		}

		public bool HasPropertyValue(string propertyName)
		{
			if (propertyName.Equals("Name", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			if (propertyName.Equals("DataType", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return properties.HasPropertyValue(propertyName);
		}

		public string Name
		{
			get { return name; }
		}
	}
}
