/*
 * Collects, for each column of each stored-procedure schema, the table name, column name, ordinal
 * and a period-begin flag, and stores them in a read-only list. The list is filled either from
 * live schemas or from XML that WriteToXml produced, so the data can be written out and read back
 * in a "ColumNameMapping" element with one "Entry" child per column. The log message in the schema
 * constructor ties the "Ordinal" attribute to older connector versions being able to open the data
 * connection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
	[ImmutableObject(true)]
	internal sealed class Compatibility : IXmlSerializableObject
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Compatibility));

		/// <summary>
		/// Set once in a constructor and not changed afterwards; entries keep schema order, then
		/// column order within each schema.
		/// </summary>
		private readonly IReadOnlyList<StoredProcedureColumn> procedureColumns;

		/// <summary>
		/// One mapping entry, stored as attributes on an "Entry" element.
		/// </summary>
		[ImmutableObject(true)]
		private sealed class StoredProcedureColumn
		{
			private readonly string tableName;
			private readonly string columnName;
			private readonly int ordinal;
			private readonly bool isPeriodBegin;

			public StoredProcedureColumn(string tableName, string columnName, int ordinal, bool isPeriodBegin)
			{
				this.tableName = tableName;
				this.columnName = columnName;
				this.ordinal = ordinal;
				this.isPeriodBegin = isPeriodBegin;
			}

			/// <summary>
			/// Reads the attributes that WriteToXml writes; the flag is true only for exactly "Y",
			/// and the ordinal is parsed with the invariant culture so it matches the writer.
			/// </summary>
			public StoredProcedureColumn(XmlElement element)
			{
				this.tableName = element.GetAttribute("TableName");
				this.columnName = element.GetAttribute("ColumnName");
				this.ordinal = int.Parse(element.GetAttribute("Ordinal"), CultureInfo.InvariantCulture);
				this.isPeriodBegin = element.GetAttribute("IsPeriodBegin") == "Y";
			}

			/// <summary>
			/// Writes attributes only, so the caller must have opened the "Entry" element first.
			/// </summary>
			public void WriteToXml(XmlWriter writer)
			{
				writer.WriteAttributeString("TableName", this.tableName);
				writer.WriteAttributeString("ColumnName", this.columnName);
				writer.WriteAttributeString("Ordinal", this.ordinal.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("IsPeriodBegin", this.isPeriodBegin ? "Y" : "N");
			}
		}

		public Compatibility(IEnumerable<DataTableSchema> procedureSchemas)
		{
			var columns = new List<StoredProcedureColumn>();
			foreach (var schema in procedureSchemas)
			{
				foreach (var column in schema.Columns)
				{
					// -1 stands for a missing ordinal and is stored and written out as "-1".
					var columnOrdinal = -1;
					string ordinalValue;
					if (column.Attributes.TryGetValue("Ordinal", out ordinalValue))
					{
						columnOrdinal = int.Parse(column.Attributes["Ordinal"], CultureInfo.InvariantCulture);
					}
					else
					{
						Logger.InfoFormat("The column '{0}' does not contain an 'Ordinal' attribute. " +
										  "Older versions of the connector might not be able to open the data connection.", column.Name);
					}

					var isPeriodBegin = false;
					string periodFunctionValue;
					if (column.Attributes.TryGetValue("PeriodFunction", out periodFunctionValue))
					{
						// Case-sensitive match, so "begin" or "END" give false, as does a missing
						// attribute.
						isPeriodBegin = periodFunctionValue == "BEGIN";
					}

					// The schema name is recorded as the table name of every column in that
					// schema.
					columns.Add(new StoredProcedureColumn(schema.Name, column.Name, columnOrdinal, isPeriodBegin));
				}
			}
			this.procedureColumns = columns;
		}

		public Compatibility(XmlElement element)
		{
			this.procedureColumns = element
				.SelectElements("ColumNameMapping/Entry")
				.Select(xml => new StoredProcedureColumn(xml))
				.ToList();
		}

		/// <summary>
		/// Sets the "Ordinal" attribute that the schema constructor reads back, for example ordinal
		/// 3 becomes "3".
		/// </summary>
		public static void AddPre711CompatibilityAttributes(MutableDataColumnSchema column, int columnOrdinal)
		{
			column.Attributes["Ordinal"] = columnOrdinal.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The XmlElement constructor looks for "ColumNameMapping/Entry" under the element it is
		/// given, so this output must be nested under that element when read back.
		/// </summary>
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("ColumNameMapping");
			foreach (var column in this.procedureColumns)
			{
				writer.WriteStartElement("Entry");
				column.WriteToXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
