using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// This class maps elteno data types to database-specific types.
    /// </summary>
    [DataAccessApi]
    public sealed class DataTypeMapping
    {
        private readonly IReadOnlyDictionary<DataValueType, ExternalTypeInfoCollection> mapping;

        /// <summary>
        /// Creates a data type mapping with the given dictionary mapping
        /// </summary>
        public DataTypeMapping(IDictionary<DataValueType, ExternalTypeInfoCollection> typeMapping)
        {
            // The wrapper keeps a reference to the passed dictionary rather than a copy, so later
            // changes by the caller show through.
            mapping = new ReadOnlyDictionary<DataValueType, ExternalTypeInfoCollection>(typeMapping);
        }

        internal DataTypeMapping(JsonBundle bundle)
        {
            Dictionary<DataValueType, ExternalTypeInfoCollection> m = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            foreach (JsonBundle mapping in bundle.GetBundles("Mappings"))
            {
                // When two bundle entries name the same data type the later one replaces the
                // earlier one.
                DataValueType valueType = DataValueType.FromTypeName(mapping.GetString("DataType", null));
                ExternalTypeInfoCollection externalTypes = new ExternalTypeInfoCollection(mapping.GetBundle("ExternalTypes"));
                m[valueType] = externalTypes;
            }

            this.mapping = new ReadOnlyDictionary<DataValueType, ExternalTypeInfoCollection>(m);
        }

        /// <summary>
        /// Gets a collection of all available value types.
        /// </summary>
        public IEnumerable<DataValueType> DataValueTypes
        {
            get { return mapping.Keys; }
        }

        /// <summary>
        /// Gets a collection of all external types that map to the given elteno type.
        /// </summary>
        public ExternalTypeInfoCollection GetExternalTypes(DataValueType type)
        {
            // An unmapped type throws KeyNotFoundException instead of returning null.
            return mapping[type];
        }

        internal JsonBundle ToJsonBundle()
        {
            List<JsonBundle> mappingsList = new List<JsonBundle>();
            foreach(DataValueType type in DataValueTypes)
            {
                JsonBundle mapping = new JsonBundle();
                mapping["DataType"] = type.TypeName;
                mapping["ExternalTypes"] = GetExternalTypes(type).ToJsonBundle();
                mappingsList.Add(mapping);
            }
            // The output uses the same Mappings, DataType and ExternalTypes keys that the JSON
            // constructor reads, so the two must change together.
            return new JsonBundle { ["Mappings"] = mappingsList };
        }
    }
}
