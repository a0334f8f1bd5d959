/*
 * Holds a connector name plus a string-keyed bag of data source properties, filled from the first
 * row of a data source information table, from Entry elements in XML, or directly from a product
 * name and version. WriteToXml writes the connector name and one Entry per value with its key,
 * invariant-culture text and runtime type name. The XML constructor reads that same shape back,
 * parsing enum-typed values by type name and other values through Type.GetType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	using DataColumn = System.Data.DataColumn;
	/// <summary>
	/// Hold data source information that can be read from a database query.
	/// </summary>
	internal class DataSourceInformation {

		private readonly IDictionary<string, object> values = new Dictionary<string, object>();
		private const string SupportedJoinOperatorsName = "SupportedJoinOperators";
		private const string IdentifierCaseName = "IdentifierCase";
		private const string QuotedIdentifierCaseName = "QuotedIdentifierCase";
		private const string GroupByBehaviorName = "GroupByBehavior";
		private const string KeyAttributeName = "Key";
		private const string ValueAttributeName = "Value";
		private const string TypeAttributeName = "Type";
		private const string EntryAttributeName = "Entry";
		private const string DataSourceProductNameName = "DataSourceProductName";
		private const string DataSourceProductVersionName = "DataSourceProductVersion";
		private const string DataSourceProductVersionNormalizedName = "DataSourceProductVersionNormalized";

		/// <summary>
		/// Create an empty connector data.
		/// </summary>
		public DataSourceInformation() {
			this.ConnectorName = string.Empty;
		}

		public DataSourceInformation(string connectorName, string dataSourceProductName, string dataSourceProductVersion) {
			ConnectorName = connectorName;
			values[DataSourceProductNameName] = dataSourceProductName;
			values[DataSourceProductVersionName] = dataSourceProductVersion;
			// The same version string is stored under both the raw and normalized keys, so both
			// version properties return it.
			values[DataSourceProductVersionNormalizedName] = dataSourceProductVersion;
		}

		/// <summary>
		/// Create a connector data from a data table.
		/// </summary>
		/// <param name="connectorName">The name of the connector for the specified data table.</param>
		/// <param name="dataTable">The data table read from a connector.</param>
		public DataSourceInformation(string connectorName, DataTable dataTable) {
			this.ConnectorName = connectorName;

			// Only the first row is read. DataRowCollection's indexer throws when the table has no
			// rows.
			DataRow wrapper = dataTable.Rows[0];
			if (wrapper == null) {
				throw new ArgumentException("Not a valid data source information data table.");
			}

			foreach (DataColumn dc in dataTable.Columns) {
				string columnName = dc.ColumnName;
				object value = wrapper[columnName];
				if (value is DBNull) {
					value = null;
				}

				// Columns with an empty name or a DBNull value are skipped, so the matching
				// properties return null. The enum cases unbox with (int), so those cells must
				// hold a boxed Int32; any other numeric type throws InvalidCastException.
				if (!string.IsNullOrEmpty(columnName) && value != null) {
					switch (columnName) {
						case SupportedJoinOperatorsName:
							values.Add(columnName, (SupportedJoinOperators)((int)value));
							break;
						case IdentifierCaseName:
						case QuotedIdentifierCaseName:
							values.Add(columnName, (IdentifierCase)((int)value));
							break;
						case GroupByBehaviorName:
							values.Add(columnName, (GroupByBehavior)((int)value));
							break;
						default:
							values.Add(columnName, value);
							break;
					}
				}
			}
		}

		public DataSourceInformation(XmlElement dataSourceElement) {
			this.ConnectorName = dataSourceElement.ReadElementString("ConnectorName", string.Empty);

			// Matches Entry elements at any depth. The suffix checks run in order, so a type name
			// ending in IdentifierCase covers both the IdentifierCase and QuotedIdentifierCase
			// keys.
			foreach (XmlElement itrElement in dataSourceElement.GetElementsByTagName(EntryAttributeName)) {
				string key = itrElement.ReadElementString(KeyAttributeName, string.Empty);
				string value = itrElement.ReadElementString(ValueAttributeName, string.Empty);
				string typeString = itrElement.ReadElementString(TypeAttributeName, string.Empty);

				if (typeString.EndsWith(SupportedJoinOperatorsName, StringComparison.Ordinal)) {
					values.Add(key, Enum.Parse(typeof(SupportedJoinOperators), value));
				} else if (typeString.EndsWith(IdentifierCaseName, StringComparison.Ordinal)) {
					values.Add(key, Enum.Parse(typeof(IdentifierCase), value));
				} else if (typeString.EndsWith(GroupByBehaviorName, StringComparison.Ordinal)) {
					values.Add(key, Enum.Parse(typeof(GroupByBehavior), value));
				} else {
					// Other values use the type's full name as written by WriteToXml; if
					// Type.GetType cannot resolve it, the entry is dropped.
					Type type = Type.GetType(typeString);
					if (type != null) {
						values.Add(key, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
					}
				}
			}
		}

		public string ConnectorName { get; private set; }

		public string DataSourceProductName {
			get {
				if (!values.ContainsKey(DataSourceProductNameName)) {
					return null;
				}
				return (string)values[DataSourceProductNameName];
			}
		}

		public string DataSourceProductVersion {
			get {
				if (!values.ContainsKey(DataSourceProductVersionName)) {
					return null;
				}
				return (string)values[DataSourceProductVersionName];
			}
		}

		public string DataSourceProductVersionNormalized {
			get {
				if (!values.ContainsKey(DataSourceProductVersionNormalizedName)) {
					return null;
				}
				return (string)values[DataSourceProductVersionNormalizedName];
			}
		}

		public override string ToString() {
			// The separator is empty for the first pair and ": " after it, so two entries give "A
			// = 1: B = 2".
			string separator = string.Empty;

			StringBuilder stringBuilder = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in this.values) {
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, separator);
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1}", pair.Key, pair.Value);

				if (string.IsNullOrEmpty(separator)) {
					separator = ": ";
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Writes only child elements, so the caller owns the enclosing element that the XML
		/// constructor later receives.
		/// </summary>
		public void WriteToXml(XmlWriter writer) {
			writer.WriteElementString("ConnectorName", this.ConnectorName);

			foreach (KeyValuePair<string, object> itr in this.values) {
				writer.WriteStartElement(EntryAttributeName);
					writer.WriteElementString(KeyAttributeName, itr.Key);
					writer.WriteElementString(
						ValueAttributeName,
						Convert.ToString(itr.Value, CultureInfo.InvariantCulture));
					writer.WriteElementString(TypeAttributeName, itr.Value.GetType().FullName);
				writer.WriteEndElement();
			}
		}
	}
}
