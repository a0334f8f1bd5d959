using System;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.DB2
{
	/// <summary>
	/// Extends <see cref="TableIdentity"/>. Identifies a relational source table for 
	/// an IBM DB2 database. It is not supported or recommended to inherit this class.
	/// </summary>
	/// <see cref="TableIdentity"/>
	internal sealed class DB2TableIdentity : TableIdentity
	{
		public DB2TableIdentity(string schemaName, string tableName)
			: this(schemaName, tableName, false)
		{
		}

		public DB2TableIdentity(string schemaName, string tableName, bool showSchema)
			: base()
		{
			this.SchemaName = schemaName;
			this.TableName = tableName;
			// The unique name is "schema#table", with each '#' in either part doubled first; for
			// example schema "S#1" and table "T" give "S##1#T".
			this.InvariantUniqueName = Strings.FormatInvariant("{0}#{1}", Strings.ReplaceOrdinal(schemaName, "#", "##"), Strings.ReplaceOrdinal(tableName, "#", "##"));
			// The schema prefix is shown only when requested and non-empty; for example ("SALES",
			// "ORDERS", true) displays "SALES.ORDERS", while a null or empty schema displays just
			// "ORDERS".
			this.DisplayName = showSchema && !string.IsNullOrEmpty(schemaName) ? schemaName + "." + tableName : tableName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DB2TableIdentity"/> class from XML.
		/// </summary>
		/// <param name="tableElement">Deserialized XML.</param>
		public DB2TableIdentity(XmlElement tableElement)
		{
			// Each missing element falls back to an empty string.
			this.SchemaName = tableElement.ReadElementString("SchemaName", string.Empty);
			this.TableName = tableElement.ReadElementString("TableName", string.Empty);
			this.DisplayName = tableElement.ReadElementString("DisplayName", string.Empty);
			// The unique name is read back as stored rather than rebuilt from the schema and table
			// names, so it must match what WriteToXmlCore wrote.
			this.InvariantUniqueName = tableElement.ReadElementString("InvariantUniqueName", string.Empty);
		}
		/// <summary>
		/// Gets the actual name of the database schema that this table belongs to.
		/// </summary>
		public string SchemaName { get; private set; }

		/// <summary>
		/// Gets the actual name for the table in the database.
		/// </summary>
		public string TableName { get; private set; }

		/// <summary>
		/// Gets the name of the table as it should be rendered to the user.
		/// </summary>
		public string DisplayName { get; private set; }

		/// <summary>
		/// Gets a string that represents the source table as an invariant string.
		/// </summary>
		public string InvariantUniqueName { get; private set; }

		/// <summary>
		/// Gets the name of the table as it should be rendered to the user.
		/// </summary>
		/// <returns>The display name.</returns>
		public override string ToString()
		{
			return this.DisplayName;
		}

		/// <summary>
		/// Determines whether the specified System.Object is equal to the current System.Object.
		/// </summary>
		/// <param name="obj">The System.Object to compare with the current System.Object.</param>
		/// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			var tableIdentity = obj as DB2TableIdentity;
			// Identity depends only on the ordinal unique name, so two instances with different
			// display names are still equal.
			return tableIdentity != null && this.InvariantUniqueName.Equals(tableIdentity.InvariantUniqueName, StringComparison.Ordinal);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current System.Object.</returns>
		public override int GetHashCode()
		{
			// The hash uses the same ordinal unique name as Equals, so equal instances share a
			// hash code.
			return Strings.GetHashCodeOrdinal(this.InvariantUniqueName);
		}

		/// <summary>
		/// Writes the serialized XML for this instance to the provided output stream.
		/// </summary>
		/// <param name="writer">.NET output stream used to write the serialized XML data to.</param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// These element names must stay in step with the XML constructor, which reads them
			// back by the same names.
			writer.WriteElementString("SchemaName", this.SchemaName);
			writer.WriteElementString("TableName", this.TableName);
			writer.WriteElementString("DisplayName", this.DisplayName);
			writer.WriteElementString("InvariantUniqueName", this.InvariantUniqueName);
		}
	}
}
