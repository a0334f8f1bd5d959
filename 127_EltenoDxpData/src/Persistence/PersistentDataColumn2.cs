/*
 * Converts a table column to a serializable form and back. The public constructor captures the
 * column's name, data type, id and persistent property values. GetObjectData writes these under
 * four keys, and the private constructor reads them back. AsCxxDataColumn then drops reserved
 * properties, fills in the default Formatter and Comparer where they were left out, adds Name and
 * DataType back, and builds a new column. It does so only if the session already holds data for
 * the column id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Persistence
{
	/// <summary>
	/// Class that represents a column in persistent form.
	/// </summary>
    [DoNotUseOutsideAssembly]
    [Serializable]
    [PersistenceVersion(12, 0)]
	internal class PersistentDataColumn2 : ISerializable
	{
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="column">DataColumn to expose in a persistent form.</param>
        /// <param name="propertyRegistry">The property registry to look up properties.</param>
		public PersistentDataColumn2(CxxDataColumn column, IDataPropertyRegistry propertyRegistry)
		{
		    name = column.Properties.Name;
		    dataType = column.Properties.DataType;
            // Name and DataType are left out of this dictionary because they are stored in their
            // own fields. Formatter and Comparer values equal to the data type's defaults are left
            // out as well.
            properties = ExtractPropertyValues(column, propertyRegistry);
            this.columnId = column.Id;
		}

		/// <summary>
		/// Constructor used when deserializing.
		/// </summary>
		private PersistentDataColumn2(SerializationInfo info, StreamingContext context)
		{
		    name = info.GetString("Name");
            dataType = (DataType) info.GetValue("DataType", typeof (DataType));
		    properties = (Dictionary<string, object>)info.GetValue("Properties", typeof(Dictionary<string, object>));
            // The id was written as its LowLevelRepresentation string by GetObjectData, so it is
            // rebuilt from that string here.
            columnId = new CxxColumnId(info.GetString("ColumnId"));
		}

		#endregion
        
        public CxxColumnId ColumnId
        {
            get { return columnId; }
        }

        public DataType DataType
        {
            get { return dataType; }
        }

		#region ISerializable Members

		/// <summary>
		/// Serializes this column.
		/// </summary>
		/// <param name="info">Instance of SerializationInfo.</param>
		/// <param name="context">Instance of StreamingContext.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		    info.AddValue("Name", name);
            info.AddValue("DataType", dataType);
		    info.AddValue("Properties", properties);
            info.AddValue("ColumnId", columnId.LowLevelRepresentation);
        }

		#endregion

		#region Public methods

		/// <summary>
        /// Converts the persistent data column to a CxxDataColumn
		/// </summary>
        /// <returns>A CxxDataColumn</returns>
        public CxxDataColumn AsCxxDataColumn(CxxSession session, GlobalMethodRegistry globalMethodRegistry, CxxTableId tableId)
		{
            // Uses the column id captured at construction or deserialization.
            return AsCxxDataColumn(session, globalMethodRegistry, tableId, columnId);
		}

		/// <summary>
		/// This overload lets a caller bind the restored column to a different id than the stored
		/// one. It writes into the instance's own properties dictionary rather than into a copy.
		/// </summary>
		public CxxDataColumn AsCxxDataColumn(CxxSession session, GlobalMethodRegistry globalMethodRegistry, CxxTableId tableId, CxxColumnId columnId)
		{
            RemoveReservedProperties();

            // Only save formatter and comparer properties if they are changed from the default.
            // They will be lazily loaded from the regristry if not present.
            if (!properties.ContainsKey("Formatter"))
            {
                // Restores defaults skipped by ExtractPropertyValues. For example, a column whose
                // Formatter matched dataType.Formatter was saved without it and gets it back here.
                properties.Add("Formatter", dataType.Formatter);
            }

            if (!properties.ContainsKey("Comparer"))
            {
                properties.Add("Comparer", dataType.DefaultComparer);
            }

            // Name and DataType are re-added so that the property container sees them like any
            // other property.
            properties.Add("Name", name); 
            properties.Add("DataType", dataType);
					
			// A column without an ExternalId property gets an empty external id. A stored value
			// that is not a string makes the cast throw.
			string externalId = string.Empty;
			object o;
			if (properties.TryGetValue("ExternalId", out o))
			{
				externalId = (string)o;
			}
			
            // Transfer the properties to a property container.
			UnboundPropertyContainer container = new UnboundPropertyContainer();
			foreach (var kvp in properties)
			{
				container.SetProperty(kvp.Key, kvp.Value);
			}

            // The column's data must already be loaded into the session under this id. Otherwise
            // an InvalidOperation exception naming the column and its id is thrown before anything
            // is created.
            if(!session.ColumnManager.ColumnExists(columnId))
            {
                throw ExceptionHelper.InvalidOperation("No data loaded for \"column\" {0} ({1})", name, columnId.LowLevelRepresentation);
            }

            return CxxDataColumn.Create(session, globalMethodRegistry, container, columnId, tableId, name, ColumnOrigin.SourceColumn(name, externalId, DataOrigin.Persistence));
		}
		#endregion

		#region Private methods and fields

		private static Dictionary<string, object> ExtractPropertyValues(CxxDataColumn column, IDataPropertyRegistry propertyRegistry)
		{
		    // The column's own data type supplies the default Formatter and DefaultComparer that
		    // the checks below compare against.
		    DataType nullColumnDataType = column.Properties.DataType;

            Dictionary<string, object> properties = new Dictionary<string, object>();

            foreach (string propertyName in column.Properties.PropertyNames)
            {
                IDataProperty property;
                // Only names the registry knows as column properties are kept. Unregistered names
                // are dropped silently.
                if (propertyRegistry.TryGetProperty(DataPropertyClass.Column, propertyName, out property))
                {
                    if (property.IsPersistent && 
                        column.Properties.HasPropertyValue(propertyName) && 
                        !propertyName.Equals("Name", StringComparison.OrdinalIgnoreCase) && 
                        !propertyName.Equals("DataType", StringComparison.OrdinalIgnoreCase))
                    {
                        // The Formatter is skipped only when it equals the data type's default. A
                        // changed Formatter passes this check, and the Comparer is tested the same
                        // way on the next check.
                        if (!(propertyName.Equals("Formatter", StringComparison.OrdinalIgnoreCase) && nullColumnDataType.Formatter.Equals(column.Properties.Formatter)))
                        {
                            if (!(propertyName.Equals("Comparer", StringComparison.OrdinalIgnoreCase) && nullColumnDataType.DefaultComparer.Equals(column.Properties.Comparer)))
                            {
                                properties.Add(propertyName, column.Properties.GetProperty(propertyName));
                            }
                        }
                    }
                }
            }
            return properties;
		}

		/// <summary>
		/// Loops over a copied list, because removing entries from a Dictionary while enumerating
		/// that same Dictionary throws.
		/// </summary>
		private void RemoveReservedProperties()
		{
			// Some properties in the list may be reserved, because of an older version, we manually remove these properties.
			foreach (KeyValuePair<string, object> kvp in new List<KeyValuePair<string, object>>(properties))
			{
				if (DataPropertyRegistry.ReservedPropertyName(DataPropertyClass.Column, kvp.Key))
				{
					properties.Remove(kvp.Key);
				}
			}
		}

	    private readonly string name;
	    private readonly DataType dataType;
	    /// <summary>
	    /// The reference is readonly, but the dictionary's contents change during AsCxxDataColumn.
	    /// </summary>
	    private readonly Dictionary<string, object> properties;
        private readonly CxxColumnId columnId;

		#endregion
	}
}
