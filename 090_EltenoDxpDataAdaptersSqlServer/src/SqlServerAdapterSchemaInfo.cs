/*
 * Keeps, for each stored procedure name, a list of its output parameters and their SqlDbType
 * values. The list is saved to XML as StoredProcedures/StoredProcedure elements with OutParameter
 * children, and the XML constructor reads that same layout back. GetOutputParameters and
 * SetOutputParameters let callers look up or replace one procedure's list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SqlServer
{
    internal class SqlServerAdapterSchemaInfo : AdapterSchemaInfo
    {
	    /// <summary>
	    /// Keys use the default case-sensitive string comparison, so a later procedure with the
	    /// same name replaces an earlier one, both here and when reading XML.
	    /// </summary>
	    private readonly Dictionary<string, List<OutParameter>> outParameters;

        public SqlServerAdapterSchemaInfo()
        {
	        this.outParameters = new Dictionary<string, List<OutParameter>>();
        }

	    public SqlServerAdapterSchemaInfo(System.Xml.XmlElement element)
        {
		    this.outParameters = new Dictionary<string, List<OutParameter>>();
		    foreach(var spNode in element.SelectElements("StoredProcedures/StoredProcedure"))
		    {
			    var spName = spNode.GetAttribute("Name");
			    var outParametersList = new List<OutParameter>();
			    foreach(var paramNode in spNode.SelectElements("OutParameter"))
			    {
				    var name = paramNode.GetAttribute("Name");
				    // Enum.Parse is case-sensitive here and throws for a name that is not a
				    // SqlDbType member. For example, "Int", as written by WriteToXmlCore's
				    // ToString, parses, but "int" does not.
				    var type = (SqlDbType) Enum.Parse(typeof(SqlDbType), paramNode.GetAttribute("Type"));
				    outParametersList.Add(new OutParameter(name, type));
			    }
			    this.outParameters[spName] = outParametersList;
		    }
        }

        public override void WriteToXmlCore(System.Xml.XmlWriter writer)
        {
	        writer.WriteStartElement("StoredProcedures");
		    foreach(var sp in this.outParameters)
		    {
			    writer.WriteStartElement("StoredProcedure");
			    writer.WriteAttributeString("Name", sp.Key);
			    foreach(var param in sp.Value)
			    {
				    writer.WriteStartElement("OutParameter");
				    writer.WriteAttributeString("Name", param.Name);
				    writer.WriteAttributeString("Type", param.Type.ToString());
				    writer.WriteEndElement();
			    }
			    writer.WriteEndElement();
		    }
		    writer.WriteEndElement();
        }

	    /// <summary>
	    /// An unknown name returns the shared empty array, never null. A known name returns the
	    /// stored list itself, not a copy.
	    /// </summary>
	    public IReadOnlyList<OutParameter> GetOutputParameters(string uniqueProcedureName)
	    {
		    if(this.outParameters.TryGetValue(uniqueProcedureName, out var s))
		    {
			    return s;
		    }
		    return Array.Empty<OutParameter>();
	    }

	    public void SetOutputParameters(string uniqueProcedureName, IEnumerable<OutParameter> parameters)
	    {
		    // ToList takes a snapshot of the sequence, so later changes to the caller's collection
		    // do not change the stored parameters.
		    this.outParameters[uniqueProcedureName] = parameters.ToList();
	    }

	    internal class OutParameter
	    {
		    private readonly string name;
		    private readonly SqlDbType type;

		    public OutParameter(string name, SqlDbType type)
		    {
			    this.name = name;
			    this.type = type;
		    }

		    public string Name => this.name;
		    public SqlDbType Type => this.type;
	    }
	}
}
