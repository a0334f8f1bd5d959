/*
 * Describes a geocoding table by its library id, an autoload flag and the columns tagged with a
 * geocoding type and representation. A descriptor is built either from a loaded DataTable, using
 * the column properties that ColumnClassificationRule.ApplyTo writes, or from XML. It round-trips
 * through ISerializable under fixed keys. GetTableTypesAndColumns groups the columns by type,
 * TypeCount counts those groups, and GetMatchingColumns uses them to find, for each type, a column
 * matching one of the caller's descriptors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using DataTable = Elteno.Dxp.Data.DataTable;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	/// <summary>
	/// <para>Do not use.</para>
	/// </summary>
	[Serializable]
	[PersistenceVersion(13, 0)]
	[Immutable]
	internal class GeocodingTableDescriptor : ISerializable
	{
		private readonly List<GeocodingColumnDescriptor> columns;
		private readonly Guid id;
		private readonly bool autoload;

		internal GeocodingTableDescriptor(Guid id, bool autoload, IEnumerable<GeocodingColumnDescriptor> columns)
		{
			this.id = id;
			this.autoload = autoload;
			this.columns = new List<GeocodingColumnDescriptor>(columns);
		}

		private GeocodingTableDescriptor(SerializationInfo info, StreamingContext context)
		{
			// These keys must match the ones in GetObjectData; renaming a key in one place only
			// breaks reading serialized data.
			id = (Guid)info.GetValue(@"Id", typeof(Guid));
			autoload = (bool)info.GetValue(@"Autoload", typeof(bool));
			columns = (List<GeocodingColumnDescriptor>)info.GetValue(@"Columns", typeof(List<GeocodingColumnDescriptor>));
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public bool Autoload
		{
			get { return autoload; }
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public IEnumerable<GeocodingColumnDescriptor> Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public Guid Id
		{
			get { return id; }
		}

		internal int TypeCount
		{
			// Counts the distinct column Type values, rebuilding the grouping on every read.
			get { return GetTableTypesAndColumns().Count; }
		}

		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the target object.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue(@"Id", id);
			info.AddValue(@"Autoload", autoload);
			info.AddValue(@"Columns", columns);
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal static GeocodingTableDescriptor FromDataTable(Guid id, bool autoload, DataTable table)
		{
			Robustness.ValidateArgumentNotNull(@"table", table);

			var columnDescriptors = new List<GeocodingColumnDescriptor>();
			foreach (DataColumn column in table.Columns)
			{
				string tableType;
				string columnType;
				// Columns that lack either property, or whose value is blank, are skipped
				// entirely, so the descriptor lists only geocoding-tagged columns.
				if (!column.Properties.TryGetProperty<string>(@"GeocodingType", out tableType) || string.IsNullOrWhiteSpace(tableType) ||
					!column.Properties.TryGetProperty<string>(@"GeocodingRepresentation", out columnType) || string.IsNullOrWhiteSpace(columnType))
				{
					continue;
				}

				List<string> distinctStringValues = null;
				// Sample values are read only for tables that are not external. External tables,
				// and columns without an implementation column, get a null sample list rather than
				// an empty one.
				if (table.IsExternal == false)
				{
					var implementationColumn = DataColumn.GetImplementationColumn(column);
					if (implementationColumn != null)
					{
						// Non-string values are skipped, and sampling stops after three strings. A
						// column whose values are all non-string also keeps a null list.
						foreach (var value in implementationColumn.DistinctValues)
						{
							var s = value as string;
							if (s == null)
							{
								continue;
							}

							if (distinctStringValues == null)
							{
								distinctStringValues = new List<string>();
							}

							distinctStringValues.Add(s);
							if (distinctStringValues.Count >= 3)
							{
								break;
							}
						}
					}
				}

				columnDescriptors.Add(new GeocodingColumnDescriptor(column.Name, tableType, columnType, distinctStringValues));
			}
			return new GeocodingTableDescriptor(id, autoload, columnDescriptors);
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal static GeocodingTableDescriptor FromXml_UNITTEST(string hierarchyName, XmlNode tableNode)
		{
			Robustness.ValidateArgumentNotNull(@"tableNode", tableNode);

			// Guid.Empty is passed as the id fallback. Autoload falls back to true both as the
			// default text and when the attribute does not parse as a bool.
			var id = Geocoder.GetAttributeValueOrDefault(tableNode, @"id", Guid.Empty);

			bool autoload;
			if (!bool.TryParse(Geocoder.GetAttributeValueOrDefault(tableNode, @"autoload", @"True"), out autoload))
			{
				autoload = true;
			}

			// Reads only child elements named Column, parsing each one with the given
			// hierarchyName.
			var columnNodes = tableNode.SelectNodes(@"Column");
			var columnDescriptors = CreateGeocodingColumnsFromXml(hierarchyName, columnNodes);
			return new GeocodingTableDescriptor(id, autoload, columnDescriptors);
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal static GeocodingTableDescriptor FromXml(Guid id, bool autoload, string hierarchyName, XmlNode tableNode)
		{
			Robustness.ValidateArgumentNotNull(@"tableNode", tableNode);

			var columnNodes = tableNode.SelectNodes(@"Column");
			var columnDescriptors = CreateGeocodingColumnsFromXml(hierarchyName, columnNodes);

			var tableDescriptor = new GeocodingTableDescriptor(id, autoload, columnDescriptors);
			return tableDescriptor;
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal IEnumerable<GeocodingColumnDescriptor> GetMatchingColumns(List<GeocodingColumnDescriptor> columnsToBeMatched, bool allowPartialColumnSetMatch)
		{
			// For each table type, the first caller descriptor whose GetMatchingColumn returns a
			// column contributes that column, and the remaining descriptors are not tried for that
			// type. Results are yielded only after all types are checked. With
			// allowPartialColumnSetMatch false, one unmatched type therefore yields nothing at
			// all: types A and B with a match only for A give no columns, or one column when
			// partial matches are allowed. Because this is an iterator, none of it runs until the
			// result is enumerated.
			var ourTableTypesAndColumns = GetTableTypesAndColumns();

			var matchedColumns = new List<GeocodingColumnDescriptor>();

			foreach (var tableTypeAndColumns in ourTableTypesAndColumns)
			{
				var tableType = tableTypeAndColumns.Key;
				var tableGeocodingColumns = tableTypeAndColumns.Value;

				var typeMatched = false;
				foreach (var columnToBeMatched in columnsToBeMatched)
				{
					var matchingColumn = columnToBeMatched.GetMatchingColumn(tableType, tableGeocodingColumns);

					if (matchingColumn != null)
					{
						matchedColumns.Add(matchingColumn);
						typeMatched = true;
						break;
					}
				}

				if (allowPartialColumnSetMatch == false && typeMatched == false)
				{
					yield break;
				}
			}

			foreach (var matchedColumn in matchedColumns)
			{
				yield return matchedColumn;
			}
		}

		internal void WriteToXml(XmlTextWriter xmlWriter)
		{
			// Writes only the columns, inside a Table element. Id and autoload are not written, so
			// FromXml receives them from its caller.
			xmlWriter.WriteStartElement(@"Table");

			foreach (var column in columns)
			{
				column.WriteToXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}

		internal Dictionary<string, HashSet<GeocodingColumnDescriptor>> GetTableTypesAndColumns()
		{
			var result = new Dictionary<string, HashSet<GeocodingColumnDescriptor>>();

			foreach (var column in columns)
			{
				HashSet<GeocodingColumnDescriptor> geocodingGeocodingColumnDescriptors;
				// Groups columns by their Type string into one HashSet per type, so duplicates
				// collapse according to the descriptor's own equality.
				if (result.TryGetValue(column.Type, out geocodingGeocodingColumnDescriptors) == false)
				{
					geocodingGeocodingColumnDescriptors = new HashSet<GeocodingColumnDescriptor>();
					result.Add(column.Type, geocodingGeocodingColumnDescriptors);
				}
				geocodingGeocodingColumnDescriptors.Add(column);
			}
			return result;
		}

		private static IEnumerable<GeocodingColumnDescriptor> CreateGeocodingColumnsFromXml(string hierarchyName, XmlNodeList columnNodes)
		{
			foreach (XmlNode columnNode in columnNodes)
			{
				yield return GeocodingColumnDescriptor.FromXml(hierarchyName, columnNode);
			}
		}
	}
}
