/*
 * Wraps a DataTableSchema so that it can go through .NET binary serialization. GetObjectData
 * writes the schema as an XML string under the key "Xml", and the private constructor reads that
 * string back and rebuilds the schema from its DataTableSchema element. The public constructor
 * rejects a null schema.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Producers
{
    [Serializable]
    [ImmutableObject(true)]
    [PersistenceVersion(11, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class ImmutableDataTableSchema : ISerializable
    {
        private readonly DataTableSchema dataTableSchema;

        public ImmutableDataTableSchema(DataTableSchema dataTableSchema)
        {
            Robustness.ValidateArgumentNotNull("dataTableSchema", dataTableSchema);
            this.dataTableSchema = dataTableSchema;
        }

        private ImmutableDataTableSchema(SerializationInfo info, StreamingContext context)
        {
            // Reads the same "Xml" entry that GetObjectData writes; SelectRequiredElement requires
            // a DataTableSchema element in that XML.
            var element = XmlSerializableObject.ReadXmlFromString(info.GetString("Xml")).SelectRequiredElement("DataTableSchema");
            dataTableSchema = new DataTableSchema(element);
        }

        public DataTableSchema DataTableSchema
        {
            get
            {
                return dataTableSchema;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            string xml = XmlSerializableObject.WriteToXmlString(DataTableSchema);
            info.AddValue("Xml", xml);
        }
    }
}
