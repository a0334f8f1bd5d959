/*
 * Maps stored procedure names to their parameter lists and round-trips them through XML. The
 * XmlElement constructor reads StoredProcedures/StoredProcedure/Parameter elements, and
 * WriteToXmlCore writes the same shape. Parameter type and direction are stored as enum member
 * names, so values written by ToString parse back with Enum.Parse. GetParameters and SetParameters
 * read and replace entries by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Oracle.DataAccess.Client;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
    internal class OracleAdapterSchemaInfo : AdapterSchemaInfo
    {
        private readonly Dictionary<string, List<OracleParameter>> procedures;

        public OracleAdapterSchemaInfo()
        {
            this.procedures = new Dictionary<string, List<OracleParameter>>();
        }

        public OracleAdapterSchemaInfo(XmlElement element)
        {
            this.procedures = new Dictionary<string, List<OracleParameter>>();
            // If no matching elements exist, the map stays empty.
            foreach (XmlElement procedureElement in element.SelectElements("StoredProcedures/StoredProcedure"))
            {
                var name = procedureElement.GetAttribute("ProcedureName");

                var parameters = new List<OracleParameter>();

                foreach (XmlElement parameterElement in procedureElement.SelectElements("Parameter"))
                {
                    var pName = parameterElement.GetAttribute("Name");
                    // An unrecognised or missing Type or Direction makes Enum.Parse throw, which
                    // aborts the whole load.
                    var pType = (OracleDbType)Enum.Parse(typeof(OracleDbType), parameterElement.GetAttribute("Type"));
                    var pDirection = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), parameterElement.GetAttribute("Direction"));

                    parameters.Add(new OracleParameter(pName, pType) { Direction = pDirection });
                }

                // Indexer assignment means a later duplicate ProcedureName replaces the earlier
                // list instead of throwing.
                this.procedures[name] = parameters;
            }
        }

        public override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement("StoredProcedures");

            // Dictionary enumeration order is not guaranteed, so written procedures may not keep
            // the order in which they were read.
            foreach (KeyValuePair<string, List<OracleParameter>> pair in this.procedures)
            {
                writer.WriteStartElement("StoredProcedure");
                writer.WriteAttributeString("ProcedureName", pair.Key);

                foreach (var parameter in pair.Value)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("Name", parameter.ParameterName);
                    // Only name, type and direction are persisted; any other parameter settings
                    // are not written.
                    writer.WriteAttributeString("Type", parameter.OracleDbType.ToString());
                    writer.WriteAttributeString("Direction", parameter.Direction.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public List<OracleParameter> GetParameters(string uniqueProcedureName)
        {
            List<OracleParameter> parameters;

            if (this.procedures.TryGetValue(uniqueProcedureName, out parameters))
            {
                // Returns the stored list itself, so changes made by the caller alter this
                // object's state.
                return parameters;
            }

            // An unknown name yields null rather than an empty list, so callers must check for it.
            return null;
        }

        public void SetParameters(string uniqueProcedureName, List<OracleParameter> parameters)
        {
            // Adds or replaces the entry and keeps the caller's list reference.
            this.procedures[uniqueProcedureName] = parameters;
        }
    }
}
