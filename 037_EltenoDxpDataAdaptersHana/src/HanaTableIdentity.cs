/*
 * Immutable identity of a HANA table, built from a schema name and a table name. Equality and
 * hashing use only InvariantUniqueName, an ordinal key that joins both names with '#', so the
 * display text never affects comparisons. DisplayName is either the bare table name or
 * schema.table when showSchema is set. WriteToXmlCore stores all four strings as child elements,
 * and the XML constructor reads them back as stored instead of recomputing the key.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    [ImmutableObject(true)]
    internal sealed class HanaTableIdentity : TableIdentity
    {
        public HanaTableIdentity(string schemaName, string tableName) : this(schemaName, tableName, false)
        {
        }
        
        public HanaTableIdentity(string schemaName, string tableName, bool showSchema)
        {
            SchemaName = schemaName;
            TableName = tableName;
            // Each '#' inside a name is doubled before joining; for example, schema "S#1" and
            // table "T" give "S##1#T".
            InvariantUniqueName = Strings.FormatInvariant("{0}#{1}",
                                                          Strings.ReplaceOrdinal(schemaName, "#", "##"),
                                                          Strings.ReplaceOrdinal(tableName, "#", "##"));
            if (showSchema)
                DisplayName = Strings.FormatInvariant("{0}.{1}", SchemaName, TableName);
            else
                DisplayName = TableName;
        }

        public HanaTableIdentity(XmlElement tableElement)
        {
            SchemaName = tableElement.ReadElementString("SchemaName", String.Empty);
            TableName = tableElement.ReadElementString("TableName", String.Empty);
            DisplayName = tableElement.ReadElementString("DisplayName", String.Empty);
            // The key is taken as written, not rebuilt from the two names; each read passes
            // String.Empty as its fallback.
            InvariantUniqueName = tableElement.ReadElementString("InvariantUniqueName", String.Empty);
        }

        public string SchemaName { get; private set; }
        public string TableName { get; private set; }
        public string DisplayName { get; private set; }
        public string InvariantUniqueName { get; private set; }

        public override string ToString()
        {
            return DisplayName;
        }

        public override bool Equals(object obj)
        {
            var otherTable = obj as HanaTableIdentity;
            // Two identities with the same key are equal even if one was built with showSchema and
            // the other without.
            return otherTable != null && InvariantUniqueName.Equals(otherTable.InvariantUniqueName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return Strings.GetHashCodeOrdinal(InvariantUniqueName);
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteElementString("SchemaName", SchemaName);
            writer.WriteElementString("TableName", TableName);
            writer.WriteElementString("DisplayName", DisplayName);
            writer.WriteElementString("InvariantUniqueName", InvariantUniqueName);
        }
    }
}
