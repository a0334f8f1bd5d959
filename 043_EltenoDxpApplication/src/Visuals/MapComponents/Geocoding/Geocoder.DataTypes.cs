/*
 * Holds the immutable descriptors geocoding works with: hierarchies, their tables' columns and a
 * sorted collection of hierarchies. A hierarchy is built from a library entry's or data table's
 * MapChart properties, or from XML in tests, and then holds one table descriptor; FromHierarchies
 * gathers them, merging those with identical name and version into one with the higher priority
 * and the tables of both. GetMatchingTables filters a hierarchy's tables against the columns a
 * visualization expects. Each type persists through ISerializable under fixed keys that must stay
 * in step between GetObjectData and the deserializing constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using log4net;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	/// <summary>
	/// Describes one geocoding column by hierarchy name, column name, type and representation, plus
	/// optional example values; Equals is not overridden, so sets of these compare by reference.
	/// </summary>
	[PersistenceVersion(13, 0)]
	[Immutable]
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal class GeocodingColumnDescriptor : ISerializable
	{
		private readonly string name;
		private readonly string representation;
		private readonly string type;
		private readonly string hierarchyName;
		/// <summary>
		/// Null when no example values were given, which differs from an empty list: WriteToXml
		/// then omits the ExampleValues element, and FromXml reads a missing element back as null
		/// but an empty one as an empty list.
		/// </summary>
		private readonly ImmutableList<string> exampleValues;

		/// <summary>
		/// Uses an empty hierarchy name; because matching compares hierarchy names, such a column
		/// only matches others whose hierarchy name is also empty, and null does not count.
		/// </summary>
		internal GeocodingColumnDescriptor(string name, string type, string representation,
			IEnumerable<string> exampleValues = null)
			: this(string.Empty, name, type, representation, exampleValues)
		{
		}

		internal GeocodingColumnDescriptor(string hierarchyName, string name, string type, string representation, IEnumerable<string> exampleValues = null)
		{
			this.hierarchyName = hierarchyName;
			this.name = name;
			this.type = type;
			this.representation = representation;

			if (exampleValues != null)
			{
				this.exampleValues = new ImmutableList<string>(exampleValues);
			}
		}

		/// <summary>
		/// Key names must match those written by GetObjectData; the example values may come back
		/// null.
		/// </summary>
		private GeocodingColumnDescriptor(SerializationInfo info, StreamingContext context)
		{
			hierarchyName = info.GetString("Hierarchy");
			name = info.GetString("Name");
			type = info.GetString("Type");
			representation = info.GetString("Representation");
			exampleValues = (ImmutableList<string>)info.GetValue("ExampleValues", typeof(ImmutableList<string>));
		}

		public string Name => name;

		public string NameEscapedForExpression => ExpressionUtilities.EscapeIdentifier(Name);

		public string Representation => representation;

		public string Type => type;

		public IList<string> ExampleValues => exampleValues;

		public string HierarchyName => hierarchyName;

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Hierarchy", hierarchyName);
			info.AddValue("Name", name);
			info.AddValue("Type", type);
			info.AddValue("Representation", representation);
			info.AddValue("ExampleValues", exampleValues, typeof(ImmutableList<string>));
		}

		/// <summary>
		/// Missing name, type or representation attributes become empty strings; the hierarchy name
		/// comes from the caller because WriteToXml never writes it.
		/// </summary>
		internal static GeocodingColumnDescriptor FromXml(string hierarchyName, XmlNode columnNode)
		{
			var columnName = Geocoder.GetAttributeValueOrDefault(columnNode, "name", string.Empty);
			var columnType = Geocoder.GetAttributeValueOrDefault(columnNode, "type", string.Empty);
			var columnRepresentation = Geocoder.GetAttributeValueOrDefault(columnNode, "representation", string.Empty);

			var exampleValuesNode = columnNode.SelectSingleNode("ExampleValues");
			List<string> exampleValues = null;
			if (exampleValuesNode != null)
			{
				exampleValues = new List<string>();
				foreach (XmlNode exampleValueNode in exampleValuesNode.SelectNodes("Value"))
				{
					exampleValues.Add(exampleValueNode.InnerText);
				}
			}

			return new GeocodingColumnDescriptor(hierarchyName, columnName, columnType, columnRepresentation, exampleValues);
		}

		/// <summary>
		/// A candidate matches when its hierarchy name and representation equal this descriptor's
		/// and this descriptor's own type equals matchingType; the candidate's type is not looked
		/// at. The first match in set enumeration order is returned, or null if none.
		/// </summary>
		internal GeocodingColumnDescriptor GetMatchingColumn(string matchingType, HashSet<GeocodingColumnDescriptor> columns)
		{
			foreach (var currentMatchingColumn in columns)
			{
				if (Matches(currentMatchingColumn.HierarchyName, matchingType, currentMatchingColumn.Representation))
				{
					return currentMatchingColumn;
				}
			}

			return null;
		}

		internal bool Matches(GeocodingColumnDescriptor other)
		{
			return Matches(other.HierarchyName, other.Type, other.Representation);
		}

		internal void WriteToXml(XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Column");
			xmlWriter.WriteAttributeString("name", name);
			xmlWriter.WriteAttributeString("type", type);
			xmlWriter.WriteAttributeString("representation", representation);
			if (exampleValues != null)
			{
				xmlWriter.WriteStartElement("ExampleValues");
				foreach (var exampleValue in exampleValues)
				{
					xmlWriter.WriteStartElement("Value");
					xmlWriter.WriteString(exampleValue);
					xmlWriter.WriteEndElement(); // Value
				}
				xmlWriter.WriteEndElement(); // ExampleValues
			}

			xmlWriter.WriteEndElement(); // Column
		}

		/// <summary>
		/// All three comparisons are ordinal and case-insensitive, so "country" matches "Country";
		/// two nulls are equal, while null and an empty string are not.
		/// </summary>
		private bool Matches(string otherHierarchyName, string otherType, string otherRepresentation)
		{
			return string.Equals(HierarchyName, otherHierarchyName, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(Type, otherType, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(Representation, otherRepresentation, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Immutable list of hierarchies kept in name order, which enumeration follows.
	/// </summary>
	[PersistenceVersion(13, 0)]
	[Immutable]
	[Serializable]
	internal class GeocodingHierarchiesCollection : IEnumerable<GeocodingHierarchy>, ISerializable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(GeocodingHierarchiesCollection));

		/// <summary>
		/// Shared empty instance returned for blank or unreadable XML.
		/// </summary>
		public static readonly GeocodingHierarchiesCollection Empty
			= new GeocodingHierarchiesCollection(Array.Empty<GeocodingHierarchy>());

		private readonly List<GeocodingHierarchy> hierarchies;

		/// <summary>
		/// OrderBy is stable, so hierarchies with the same name keep their arrival order, such as
		/// the newest-first version order FromHierarchies produces.
		/// </summary>
		private GeocodingHierarchiesCollection(IEnumerable<GeocodingHierarchy> hierarchies)
		{
			this.hierarchies = new List<GeocodingHierarchy>(hierarchies.OrderBy(h => h.Name));
		}

		private GeocodingHierarchiesCollection(SerializationInfo info, StreamingContext context)
		{
			hierarchies = (List<GeocodingHierarchy>)info.GetValue("Hierarchies", typeof(List<GeocodingHierarchy>));
		}

		/// <summary>
		/// Deduplicates hierarchies by name plus version and sorts them. Dictionary keys are
		/// ordinal and case-sensitive, matching the exact name check in Merge. Duplicates are
		/// merged with includeInvalid false whatever this method was given, so tables without
		/// columns drop out of merged hierarchies; for example two "World" hierarchies of one
		/// version with priorities 10 and 40 become one with priority 40 and both tables, provided
		/// each has columns.
		/// </summary>
		public static GeocodingHierarchiesCollection FromHierarchies(IEnumerable<GeocodingHierarchy> hierarchies, bool includeInvalid)
		{
			var uniqueHierarchies = new Dictionary<string, GeocodingHierarchy>();
			foreach (var hierarchy in hierarchies)
			{
				// If the hierarchy has an empty name it's the result of a corrupt table that is missing some geocoding metadata.
				// Unless invalid hierarchies are requested, skip this hierarchy as it cannot be geocoded against.
				if (!includeInvalid && string.IsNullOrWhiteSpace(hierarchy.Name))
				{
					continue;
				}

				// use a composite key of name and version because just using the name (case ignored) could erroneously lead to the same key for two different names
				// example one hierarchy is named "Norwegian" the version "20171222", and a second hierarchy is named "NorwegianAgencies" and has the version "20000101"
				// when removing the version "2000010" from "NorwegianAgencies" it will result in "Norwegian"
				var uniqueKey = hierarchy.Name + hierarchy.Version.ToString(CultureInfo.InvariantCulture);
				if (!uniqueHierarchies.TryGetValue(uniqueKey, out var existingHierarchy))
				{
					// If it's the first time we see this name+version combination, save it in our dictionary
					uniqueHierarchies.Add(uniqueKey, hierarchy);
				}
				else
				{
					// If it's a name+version combination that we've already seen before, merge it with the existing hierarchy
					uniqueHierarchies[uniqueKey] = hierarchy.Merge(existingHierarchy, false);
				}
			}

			// Sorted by name, then newest version first; the constructor's stable re-sort by name
			// keeps that tie order.
			return new GeocodingHierarchiesCollection(
				uniqueHierarchies.Values
					.OrderBy(h => h.Name)
					.ThenByDescending(h => h.Version));
		}

		/// <summary>
		/// Test entry point: null or empty text, text that fails to parse (logged), or XML without
		/// a top-level Hierarchies element all give Empty. Unlike FromHierarchies, nothing is
		/// deduplicated or filtered, and hierarchies sharing a name stay in document order.
		/// </summary>
		public static GeocodingHierarchiesCollection FromXml_UNITTEST(string xml)
		{
			if (string.IsNullOrEmpty(xml))
			{
				return Empty;
			}

			XmlDocument xmlDoc;
			try
			{
				xmlDoc = SafeXmlHelper.LoadXmlDocumentFromExplicitXml(xml);
			}
			catch (XmlException ex)
			{
				Log.Error("Failed to load collection from xml.", ex);
				return Empty;
			}

			XmlNode topNode = xmlDoc.SelectSingleNode("Hierarchies");

			if (topNode == null)
			{
				return Empty;
			}

			return new GeocodingHierarchiesCollection(CreateGeocodingHierarchiesFromXml_UNITTEST(topNode.SelectNodes("Hierarchy")));
		}

		public IEnumerator<GeocodingHierarchy> GetEnumerator()
		{
			return hierarchies.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Hierarchies", hierarchies);
		}

		private static IEnumerable<GeocodingHierarchy> CreateGeocodingHierarchiesFromXml_UNITTEST(XmlNodeList hierarchyNodes)
		{
			foreach (XmlNode hierarchyNode in hierarchyNodes)
			{
				yield return GeocodingHierarchy.FromXml_UNITTEST(hierarchyNode);
			}
		}
	}

	/// <summary>
	/// One geocoding hierarchy: a name, a version date, a priority and its table descriptors, which
	/// are read back in ascending TypeCount order.
	/// </summary>
	[PersistenceVersion(13, 0)]
	[Immutable]
	[Serializable]
	internal class GeocodingHierarchy : ISerializable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(GeocodingHierarchy));

		private readonly string name;
		private readonly int priority;
		private readonly DateTime version;
		private readonly List<GeocodingTableDescriptor> tables;

		/// <summary>
		/// Tables with equal TypeCount keep their input order because OrderBy is stable.
		/// </summary>
		internal GeocodingHierarchy(int priority, string name, DateTime version, IEnumerable<GeocodingTableDescriptor> tables)
		{
			this.priority = priority;
			this.name = name;
			this.version = version;

			// lets cache the tables getting the table with least number of column types first as a performance optimization
			this.tables = new List<GeocodingTableDescriptor>(tables.OrderBy(t => t.TypeCount));
		}

		private GeocodingHierarchy(SerializationInfo info, StreamingContext context)
		{
			priority = info.GetInt32("Priority");
			name = info.GetString("Name");
			version = info.GetDateTime("Version");
			tables = (List<GeocodingTableDescriptor>)info.GetValue("Tables", typeof(List<GeocodingTableDescriptor>));
		}

		public string Name => name;

		public DateTime Version => version;

		/// <summary>
		/// Formats as yyyyMMdd; an unparsed version, DateTime.MinValue, shows as 00010101.
		/// </summary>
		public string VersionAsText => FormatVersion(version);

		public int Priority => priority;

		public IEnumerable<GeocodingTableDescriptor> Tables => tables;

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Priority", priority);
			info.AddValue("Name", name);
			info.AddValue("Version", version);
			info.AddValue("Tables", tables);
		}

		/// <summary>
		/// Returns null unless the entry is flagged as a geocoding table (default false) and not
		/// disabled (default true), and also when the columns XML is blank, fails to parse (logged
		/// as an error) or yields no table. Unlike FromDataTable, the priority is used as stored
		/// with no range check.
		/// </summary>
		internal static GeocodingHierarchy FromLibraryEntry(LibraryEntry libraryItem)
		{
			Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);

			bool isGeocodingTable = libraryItem.GetPropertyScalarValueOrDefault("MapChart.IsGeocodingTable", false);
			bool isGeocodingEnabled = libraryItem.GetPropertyScalarValueOrDefault("MapChart.IsGeocodingEnabled", true);

			if (!isGeocodingTable || !isGeocodingEnabled)
			{
				return null;
			}

			var hierarchyPriority = libraryItem.GetPropertyScalarValueOrDefault("MapChart.GeocodingHierarchyPriority", 0);
			var hierarchyName = libraryItem.GetPropertyScalarValueOrDefault("MapChart.GeocodingHierarchyName", string.Empty);

			DateTime hierarchyVersion = ParseGeocodingHierarchyVersion(libraryItem.GetPropertyScalarValueOrDefault("MapChart.GeocodingHierarchyVersion", string.Empty));

			var autoload = libraryItem.GetPropertyScalarValueOrDefault("MapChart.GeocodingAutoload", true);
			var columnsXml = libraryItem.GetPropertyScalarValueOrDefault("MapChart.GeocodingColumns", string.Empty);
			if (string.IsNullOrWhiteSpace(columnsXml))
			{
				Log.InfoFormat(CultureInfo.InvariantCulture, "Failed to parse empty geocoding table information from library item [id={0}, name={1}]", libraryItem.Id, libraryItem.Title);
				return null;
			}

			try
			{
				var columnsXmlDocument = SafeXmlHelper.LoadXmlDocumentFromExplicitXml(columnsXml);
				// The parsed document must have exactly one child node, so a declaration or
				// comment beside the root element means no table.
				GeocodingTableDescriptor table = CreateGeocodingTableFromXml(libraryItem.Id, autoload, hierarchyName, columnsXmlDocument.ChildNodes);
				if (table != null)
				{
					return new GeocodingHierarchy(hierarchyPriority, hierarchyName, hierarchyVersion, new[] { table });
				}
			}
			catch (XmlException ex)
			{
				Log.Error(Localization.FormatInvariant("Failed to parse geocoding table information from library item [id={0}, name={1}] ", libraryItem.Id, libraryItem.Title), ex);
			}

			return null;
		}

		/// <summary>
		/// Same flags and defaults as FromLibraryEntry, read from the table's properties; the table
		/// descriptor is built from the table itself, and the result is null when that descriptor
		/// has no column types.
		/// </summary>
		internal static GeocodingHierarchy FromDataTable(DataTable table)
		{
			var isGeocodingTable = Geocoder.GetPropertyValueOrDefault(table.Properties, "MapChart.IsGeocodingTable", false);
			var isGeocodingEnabled = Geocoder.GetPropertyValueOrDefault(table.Properties, "MapChart.IsGeocodingEnabled", true);

			if (!isGeocodingTable || !isGeocodingEnabled)
			{
				return null;
			}

			var hierarchyPriority = Geocoder.GetPropertyValueOrDefault(table.Properties, "MapChart.GeocodingHierarchyPriority", 0);
			var hierarchyVersionString = Geocoder.GetPropertyValueOrDefault(table.Properties, "MapChart.GeocodingHierarchyVersion", string.Empty);
			var hierarchyName = Geocoder.GetPropertyValueOrDefault(table.Properties, "MapChart.GeocodingHierarchyName", string.Empty);
			var autoload = Geocoder.GetPropertyValueOrDefault(table.Properties, "MapChart.GeocodingAutoload", true);

			// Sanity check the priority, just in case the data table property has been set out of expected range
			if (hierarchyPriority < 0 || hierarchyPriority > 100)
			{
				hierarchyPriority = 0;
			}

			var geocodingTable = GeocodingTableDescriptor.FromDataTable(table.Id, autoload, table);

			if (geocodingTable.TypeCount == 0)
			{
				return null;
			}

			return new GeocodingHierarchy(hierarchyPriority, hierarchyName, ParseGeocodingHierarchyVersion(hierarchyVersionString), new[] { geocodingTable });
		}

		/// <summary>
		/// Accepts only the exact eight-digit form: "20171222" gives 22 December 2017, while
		/// "2017-12-22", empty or null gives DateTime.MinValue, so all unversioned hierarchies
		/// share one version.
		/// </summary>
		internal static DateTime ParseGeocodingHierarchyVersion(string versionString)
		{
			if (!DateTime.TryParseExact(versionString, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var hierarchyVersion))
			{
				hierarchyVersion = DateTime.MinValue;
			}

			return hierarchyVersion;
		}

		internal static string FormatVersion(DateTime version)
		{
			return version.ToString("yyyyMMdd", Localization.InvariantCulture);
		}

		/// <summary>
		/// Test entry point reading priority, name and version attributes (defaults 0, empty and
		/// MinValue) and one table per Table child; the priority is not range-checked.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static GeocodingHierarchy FromXml_UNITTEST(XmlNode hierarchyNode)
		{
			Robustness.ValidateArgumentNotNull("hierarchyNode", hierarchyNode);

			var hierarchyPriority = Geocoder.GetAttributeValueOrDefault<int>(hierarchyNode, "priority", 0);
			var hierarchyName = Geocoder.GetAttributeValueOrDefault<string>(hierarchyNode, "name", string.Empty);
			var hierarchyVersionString = Geocoder.GetAttributeValueOrDefault<string>(hierarchyNode, "version", string.Empty);
			DateTime hierarchyVersion = ParseGeocodingHierarchyVersion(hierarchyVersionString);

			var tableNodes = hierarchyNode.SelectNodes("Table");

			var tables = CreateGeocodingTablesFromXml_UNITTEST(hierarchyName, tableNodes);

			return new GeocodingHierarchy(hierarchyPriority, hierarchyName, hierarchyVersion, tables);
		}

		/// <summary>
		/// Lazily yields, in the hierarchy's TypeCount order, a new descriptor for each matching
		/// table that holds only the matched columns. With partial matching one matched column is
		/// enough; otherwise the matched count must equal the number of entries in
		/// GetTableTypesAndColumns, so a table with Country and Continent entries needs two
		/// matches.
		/// </summary>
		internal IEnumerable<GeocodingTableDescriptor> GetMatchingTables(List<GeocodingColumnDescriptor> expectedColumns, bool allowPartialColumnSetMatch)
		{
			foreach (var table in Tables)
			{
				// Add special case to allow Country => Continent hierarchy to be allowed as long as index is at Country level
				if ((expectedColumns.Count == 1) && expectedColumns[0].HierarchyName == "World" && expectedColumns[0].Type == "Country")
				{
					if (!table.GetTableTypesAndColumns().ContainsKey("Continent"))
					{
						continue;
					}
				}

				var matchedColumns = new List<GeocodingColumnDescriptor>(table.GetMatchingColumns(expectedColumns, allowPartialColumnSetMatch));
				var totalNumberOfTableColumnTypes = table.GetTableTypesAndColumns().Count;

				if ((allowPartialColumnSetMatch && matchedColumns.Count > 0) ||
						(!allowPartialColumnSetMatch && matchedColumns.Count == totalNumberOfTableColumnTypes))
				{
					yield return new GeocodingTableDescriptor(table.Id, table.Autoload, matchedColumns);
				}
			}
		}

		/// <summary>
		/// Names and versions must be equal, names compared case-sensitively, or argument
		/// validation fails. The result keeps the higher priority and the tables of both, this
		/// one's first, then re-sorted by TypeCount in the constructor; with includeInvalid false,
		/// tables whose Columns is empty are left out.
		/// </summary>
		internal GeocodingHierarchy Merge(GeocodingHierarchy other, bool includeInvalid)
		{
			Robustness.ValidateArgumentSatisfiesCondition(Version == other.Version, "other", "Version {0} is not the same as {1}", Version, other.Version);
			Robustness.ValidateArgumentSatisfiesCondition(Name == other.Name, "other", "Name {0} is not the same as {1}", Name, other.Name);

			// Do not include tables without columns in fields into the table descriptor
			IEnumerable<GeocodingTableDescriptor> thisValidTables;
			IEnumerable<GeocodingTableDescriptor> otherValidTables;
			if (!includeInvalid)
			{
				thisValidTables = Tables.Where(t => t.Columns.Any());
				otherValidTables = other.Tables.Where(t => t.Columns.Any());
			}
			else
			{
				thisValidTables = Tables;
				otherValidTables = other.Tables;
			}

			return new GeocodingHierarchy(
				Math.Max(Priority, other.Priority),
				Name,
				Version,
				thisValidTables.Concat(otherValidTables));
		}

		/// <summary>
		/// Anything other than exactly one node yields null, which FromLibraryEntry turns into no
		/// hierarchy.
		/// </summary>
		private static GeocodingTableDescriptor CreateGeocodingTableFromXml(Guid tableId, bool autoload, string hierarchyName, XmlNodeList tableNodes)
		{
			if (tableNodes.Count != 1)
			{
				return null;
			}

			return GeocodingTableDescriptor.FromXml(tableId, autoload, hierarchyName, tableNodes[0]);
		}

		/// <summary>
		/// Lazy; tables are read when the constructor sorts them.
		/// </summary>
		private static IEnumerable<GeocodingTableDescriptor> CreateGeocodingTablesFromXml_UNITTEST(string hierarchyName, XmlNodeList tableNodes)
		{
			foreach (XmlNode tableNode in tableNodes)
			{
				yield return GeocodingTableDescriptor.FromXml_UNITTEST(hierarchyName, tableNode);
			}
		}
	}

	/// <summary>
	/// Stores a hierarchy and its rank
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GeocodingHierarchyRank
	{
		public GeocodingHierarchyRank(int rank, GeocodingHierarchy hierarchy)
		{
			Rank = rank;
			Hierarchy = hierarchy;
		}

		public int Rank { get; private set; }
		public GeocodingHierarchy Hierarchy { get; private set; }
	}
}
