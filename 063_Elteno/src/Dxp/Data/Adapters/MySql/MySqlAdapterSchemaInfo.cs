/*
 * Keeps, for each stored procedure, the list of its output parameters with their ODBC types, so
 * they survive a trip through the adapter's XML. The XmlElement constructor reads
 * StoredProcedures/StoredProcedure/OutParameter elements into a dictionary. WriteToXmlCore writes
 * that same shape back. SetOutputParameters and GetOutputParameters let callers replace or read
 * one procedure's list between those steps. Two lookup tables turn MySQL type names into OdbcType
 * values when reading, and OdbcType values back into names when writing.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.MySql;

internal class MySqlAdapterSchemaInfo : AdapterSchemaInfo
{
    /// <summary>
    /// Used only when writing, to turn each parameter's OdbcType into the name for the Type
    /// attribute; an OdbcType not listed here makes WriteToXmlCore throw KeyNotFoundException.
    /// </summary>
    private static readonly IDictionary<OdbcType, string> OdbcToMySqlMapping = new Dictionary<OdbcType, string>
    {
        { OdbcType.BigInt, "Int64" },
        { OdbcType.Binary, "Blob" },
        { OdbcType.Bit, "Bit" },
        { OdbcType.Char, "String" },
        { OdbcType.DateTime, "DateTime" },
        { OdbcType.Decimal, "Decimal" },
        { OdbcType.Numeric, "Decimal" },
        { OdbcType.Double, "Double" },
        { OdbcType.Image, "Blob" },
        { OdbcType.Int, "Int32" },
        { OdbcType.NChar, "String" },
        { OdbcType.NText, "VarString" },
        { OdbcType.NVarChar, "VarString" },
        { OdbcType.Real, "Float" },
        { OdbcType.UniqueIdentifier, "Guid" },
        { OdbcType.SmallDateTime, "DateTime" },
        { OdbcType.SmallInt, "Int16" },
        { OdbcType.Text, "VarString" },
        { OdbcType.Timestamp, "Timestamp" },
        { OdbcType.TinyInt, "Byte" },
        { OdbcType.VarBinary, "VarBinary" },
        { OdbcType.VarChar, "VarString" },
        { OdbcType.Date, "Date" },
        { OdbcType.Time, "Time" }
    };

    /// <summary>
    /// Used only when reading an OutParameter that has no OdbcType attribute. Several names share
    /// one OdbcType, so the trip is not exact: Type "Int24" reads as OdbcType.Int and is written
    /// back as "Int32".
    /// </summary>
    private static readonly IDictionary<string, OdbcType> MySqlToOdbcMapping = new Dictionary<string, OdbcType>
    {
        { "Decimal", OdbcType.Decimal },
        { "Byte", OdbcType.TinyInt },
        { "Int16", OdbcType.SmallInt },
        { "Int32", OdbcType.Int },
        { "Float", OdbcType.Real },
        { "Double", OdbcType.Double },
        { "Timestamp", OdbcType.Timestamp },
        { "Int64", OdbcType.BigInt },
        { "Int24", OdbcType.Int },
        { "Date", OdbcType.Date },
        { "Time", OdbcType.Time },
        { "DateTime", OdbcType.DateTime },
        { "Year", OdbcType.Int },
        { "Newdate", OdbcType.Date },
        { "VarString", OdbcType.NVarChar },
        { "Bit", OdbcType.Bit },
        { "NewDecimal", OdbcType.Decimal },
        { "Enum", OdbcType.VarChar },
        { "Set", OdbcType.VarChar },
        { "TinyBlob", OdbcType.Binary },
        { "MediumBlob", OdbcType.Binary },
        { "LongBlob", OdbcType.Binary },
        { "Blob", OdbcType.Binary },
        { "VarChar", OdbcType.NVarChar },
        { "String", OdbcType.NVarChar },
        { "Geometry", OdbcType.Binary },
        { "UByte", OdbcType.SmallInt },
        { "UInt16", OdbcType.Int },
        { "UInt32", OdbcType.Int },
        { "UInt64", OdbcType.BigInt },
        { "UInt24", OdbcType.Int },
        { "Binary", OdbcType.Binary },
        { "VarBinary", OdbcType.VarBinary },
        { "TinyText", OdbcType.NText },
        { "MediumText", OdbcType.NText },
        { "LongText", OdbcType.NText },
        { "Text", OdbcType.NText },
        { "Guid", OdbcType.UniqueIdentifier }
    };

    /// <summary>
    /// Keyed by the procedure's unique name; each list keeps the parameters in the order they were
    /// read or given.
    /// </summary>
    private readonly Dictionary<string, List<OutParameter>> outParameters;

    public MySqlAdapterSchemaInfo()
    {
        outParameters = [];
    }

    public MySqlAdapterSchemaInfo(XmlElement element)
    {
        outParameters = [];
        var storedProcedures = element.SelectElements("StoredProcedures/StoredProcedure");
        foreach (var storedProcedure in storedProcedures)
        {
            var uniqueProcedureName = storedProcedure.GetAttribute("Name");
            var parameters = new List<OutParameter>();
            var outputParameters = storedProcedure.SelectElements("OutParameter");
            foreach (var parameter in outputParameters)
            {
                var parameterName = parameter.GetAttribute("Name");
                OdbcType odbcType;
                // An explicit OdbcType attribute takes priority over Type; Enum.Parse here is
                // case-sensitive and throws on a name that OdbcType lacks.
                if (parameter.HasAttribute("OdbcType"))
                {
                    odbcType = (OdbcType)Enum.Parse(typeof(OdbcType),
                        parameter.GetAttribute("OdbcType"));
                }
                else
                {
                    var type = parameter.GetAttribute("Type");
                    // The indexer throws KeyNotFoundException for a type name that is not in the
                    // table.
                    odbcType = MySqlToOdbcMapping[type];
                }
                parameters.Add(new OutParameter(parameterName, odbcType));
            }
            // Assignment rather than Add, so a repeated procedure name keeps the parameters of the
            // last such element.
            outParameters[uniqueProcedureName] = parameters;
        }
    }

    public override void WriteToXmlCore(XmlWriter writer)
    {
        // schemaInformation/StoredProcedures/StoredProcedure/OutParameter
        writer.WriteStartElement("StoredProcedures");
        foreach (var procedure in outParameters)
        {
            writer.WriteStartElement("StoredProcedure");
            writer.WriteAttributeString("Name", procedure.Key);
            foreach (var parameter in procedure.Value)
            {
                writer.WriteStartElement("OutParameter");
                writer.WriteAttributeString("Name", parameter.Name);
                // Writing OdbcType lets the constructor restore the exact type, because it checks
                // that attribute before Type.
                writer.WriteAttributeString("OdbcType", parameter.Type.ToString());
                writer.WriteAttributeString("Type", OdbcToMySqlMapping[parameter.Type]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    #region Getters and setters

    public IReadOnlyList<OutParameter> GetOutputParameters(string uniqueProcedureName)
    {
        if (outParameters.TryGetValue(uniqueProcedureName, out var parameters))
        {
            return parameters;
        }

        // A procedure with no entry yields an empty list rather than null, so callers can
        // enumerate without checking.
        return Array.Empty<OutParameter>();
    }

    public void SetOutputParameters(string uniqueProcedureName, IEnumerable<OutParameter> parameters)
    {
        // ToList copies the sequence, so later changes to the caller's collection do not alter
        // what is stored; any earlier entry is replaced.
        outParameters[uniqueProcedureName] = parameters.ToList();
    }

    #endregion

    /// <summary>
    /// Immutable pair of a parameter name and its ODBC type, built by the XML constructor or passed
    /// in through SetOutputParameters.
    /// </summary>
    internal class OutParameter
    {
        private readonly string name;
        private readonly OdbcType type;

        public OutParameter(string name, OdbcType type)
        {
            this.name = name;
            this.type = type;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public OdbcType Type
        {
            get
            {
                return type;
            }
        }
    }
}
