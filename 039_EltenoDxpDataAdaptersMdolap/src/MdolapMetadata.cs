/*
 * Abstract container for a cube's measures, hierarchies, dimensions, named sets and member
 * properties. Deserialize fills it from XML, and CreateSchema turns its contents into a
 * single-table MutableDataSchema. Visible measures become columns, and attribute hierarchies
 * become one column each. Other hierarchies become row hierarchies with one hidden column per
 * level, and named sets with a top level become columns. Hierarchy captions shared by several
 * hierarchies are prefixed with the dimension caption, and DEFAULTFORMATSTRING values are
 * rewritten from named formats to .NET format strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Xml;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Mdolap {
	internal abstract class MdolapMetadata : MetadataContainer {
		private const string CubeNameLocalName = "CubeName";
		private const string MeasuresLocalName = "Measures";
		private const string DimensionsLocalName = "Dimensions";
		private const string NamedSetsLocalName = "NamedSets";
		/// <summary>
		/// Stays null when the parameterless constructor is used. In that case no
		/// CurrencyCultureName attribute is written.
		/// </summary>
		private readonly CultureInfo culture;
		private readonly string defaultMeasureUniqueName;
		/// <summary>
		/// Sorted, so cube properties are copied to the table attributes in key order.
		/// </summary>
		private readonly SortedDictionary<string, string> properties = new SortedDictionary<string, string>();
		private static readonly ILog Logger = LogManager.GetLogger(typeof (MdolapMetadata));

		protected MdolapMetadata(string naturalCubeName, int localeIdentifier, string defaultMeasureUniqueName) {
			NaturalCubeName = naturalCubeName;
			// A locale identifier of 0 means the current culture. An unknown non-zero identifier
			// makes the CultureInfo constructor throw.
			culture = localeIdentifier == 0 ? CultureInfo.CurrentCulture : new CultureInfo(localeIdentifier);
			this.defaultMeasureUniqueName = defaultMeasureUniqueName;
		}

		protected MdolapMetadata() {}

		public string Description { get; set; }

		public IDictionary<string, string> CubeProperties {
			get { return properties; }
		}

		public string NaturalCubeName { get; set; }

		public virtual string SafeCubeName {
			get { return MdolapUtilityMethods.MakeMdxSafeName(NaturalCubeName); }
		}

		protected MutableDataSchema CreateSchema() {
			// The debug logger exists only when debug logging is on. It records success only if
			// the whole schema is built without throwing.
			MdolapDebugLogger logger = null;
			if (Logger.IsDebugEnabled)
				logger = new MdolapDebugLogger(Logger,
				                               string.Format(CultureInfo.InvariantCulture,
				                                             "Creating immutable data schema for cube \"{0}\"", NaturalCubeName));

			MutableDataSchema schema = new MutableDataSchema();
			// Description is used as the table caption when it is non-empty; otherwise the cube
			// name is used.
			string tableCaption = string.IsNullOrEmpty(Description) ? NaturalCubeName : Description;
			MutableDataTableSchema table = schema.AddTable(NaturalCubeName, tableCaption);
			table.Attributes.Add("IsExternal", bool.TrueString);
			foreach (var property in properties) {
				table.Attributes.Add(property.Key, property.Value);
			}

			// Each registered measure is cast to MdolapMeasureMetadata, and invisible measures get
			// no column.
			foreach (MdolapMeasureMetadata measure in Measures) {
				if (!measure.IsVisible)
					continue;

				var name = measure.UniqueIdentifier;
				// This local shadows the cube property field: it holds the measure's own extended
				// properties.
				var properties = measure.ExtendedProperties;

				MutableDataColumnSchema column = table.AddColumn(name, measure.DataType);
				IDictionary<string, string> columnAttributes = column.Attributes;
				column.UniqueDisplayName = measure.GetUserFriendlyName();
				column.Caption = column.DisplayName = measure.Caption;

				// Only the measure whose unique identifier matches the constructor argument is
				// flagged as default.
				if (name == defaultMeasureUniqueName) {
					columnAttributes.Add("IsDefault", "True");
				}

				if (culture != null) {
					columnAttributes.Add("CurrencyCultureName", culture.Name);
				}

				// Add all member properties as attributes of the column
				properties.CopyToAttributes(columnAttributes);

				// Runs after the copy, so a DEFAULTFORMATSTRING taken from the extended properties
				// is converted too.
				ConvertFormatStringAttribute(columnAttributes);
			}

			// Make sure duplicated hierarchy captions get unique display names and thus unique column names by prefixing the
			// parent dimension name to the caption of any hierarchy where the caption already exists in another hierarchy

			var uniqueHierarchyDisplayNames = ComposeUniqueHierarchyDisplayNames(Hierarchies);

			foreach (MdolapHierarchyMetadata hierarchy in Hierarchies) {
				if (!hierarchy.IsVisible)
					continue;

				var hierarchyUniqueDisplayName = GetHierarchyUniqueDisplayName(uniqueHierarchyDisplayNames, hierarchy);

				// An attribute hierarchy shall be represendted as a column
				if (hierarchy.HierarchyType == AdomdHierarchyOrigin.AttributeHierarchy) {
					// An attribute hierarchy with no levels produces no column.
					if (hierarchy.Levels.Count == 0)
						continue;

					// Only the level that the Levels collection reports as Min becomes the column.
					var level = (MdolapLevelMetadata) hierarchy.Levels.Min;
					var column = table.AddColumn(level.UniqueIdentifier, level.DataType);
					column.UniqueDisplayName = level.GetUserFriendlyName();
					// Caption keeps the raw hierarchy caption, while DisplayName gets the
					// de-duplicated one.
					column.Caption = hierarchy.Caption;
					column.DisplayName = hierarchyUniqueDisplayName;

					if (hierarchy.HideInUserInterface)
						column.Attributes.Add( "Elteno.HideInUI", bool.TrueString );

					level.ExtendedProperties.CopyToAttributes(column.Attributes);
					// The indexer overwrites any DEFAULTMEMBER or ALLMEMBER copied from the
					// level's extended properties.
					column.Attributes["DEFAULTMEMBER"] = hierarchy.DefaultMember;
					column.Attributes["ALLMEMBER"] = hierarchy.AllMember;

					ConvertFormatStringAttribute(column.Attributes);
				} else {
					// Any origin other than attribute hierarchy becomes a row hierarchy.
					var hierarchySchema = table.AddHierarchy(hierarchy.UniqueIdentifier, DataHierarchyType.RowHierarchy);
					hierarchySchema.UniqueDisplayName = hierarchy.GetUserFriendlyName();
					hierarchySchema.DisplayName = hierarchyUniqueDisplayName;

					if (hierarchy.HideInUserInterface)
						hierarchySchema.Attributes.Add("Elteno.HideInUI", bool.TrueString);

					string measureGroupName = null;
					foreach (var logicalLevel in from queryLevel in hierarchy.Levels
					                             let logicalLevel = (MdolapLevelMetadata) queryLevel
					                             select logicalLevel) {
						var column = table.AddColumn(logicalLevel.UniqueIdentifier, logicalLevel.DataType);
						column.UniqueDisplayName = logicalLevel.GetUserFriendlyName();
						column.DisplayName = logicalLevel.ComposeUniqueDisplayName(hierarchyUniqueDisplayName);
						column.Caption = logicalLevel.Caption;
						// Level columns are always hidden, because only the hierarchy itself
						// carries the HideInUI choice.
						column.Attributes.Add("Elteno.HideInUI", bool.TrueString);

						string originalMeasureGroupName = logicalLevel.ExtendedProperties.GetStringValue("MeasureGroupName", null);

						// The first level that defines MeasureGroupName wins, and later levels do
						// not replace it.
						if (originalMeasureGroupName != null && measureGroupName == null) {
							measureGroupName = originalMeasureGroupName;
						}

						logicalLevel.ExtendedProperties.CopyToAttributes(column.Attributes);
						ConvertFormatStringAttribute(column.Attributes);
						hierarchySchema.Columns.Add(column);
					}

					hierarchy.ExtendedProperties.CopyToAttributes(hierarchySchema.Attributes);
					// A MeasureGroupName defined on the hierarchy itself takes precedence over the
					// one found on its levels.
					if (!string.IsNullOrEmpty(measureGroupName) && !hierarchySchema.Attributes.ContainsKey( "MeasureGroupName" ))
						hierarchySchema.Attributes.Add("MeasureGroupName", measureGroupName);

					hierarchySchema.Attributes["DEFAULTMEMBER"] = hierarchy.DefaultMember;
					hierarchySchema.Attributes["ALLMEMBER"] = hierarchy.AllMember;
				}
			}

			// Add a column for each named set that has a top level.
			foreach (MdolapNamedSetMetadata namedSet in NamedSets.Where(ns => ns.TopLevel != null)) {
				MutableDataColumnSchema column = table.AddColumn(namedSet.UniqueIdentifier, namedSet.DataType);
				column.UniqueDisplayName = namedSet.GetUserFriendlyName();
				column.DisplayName = column.Caption = namedSet.Caption;
				namedSet.ExtendedProperties.CopyToAttributes(column.Attributes);
				ConvertFormatStringAttribute(column.Attributes);
			}

			if (logger != null)
				logger.LogSuccess(Logger);

			return schema;
		}

		/// <summary>
		/// Reads the cube name, description and properties, then measures, hierarchies, dimensions,
		/// named sets and member properties, in that order. Each Create call registers its item in
		/// this container. A duplicate cube property key makes SortedDictionary.Add throw.
		/// </summary>
		protected virtual void Deserialize(XmlElement metadataElement) {
			Logger.Info("Deserializing metadata");
			NaturalCubeName = metadataElement.GetAttribute(CubeNameLocalName);
			Description = metadataElement.GetAttribute("Description");

			foreach (var item in metadataElement.ReadStringDictionary("Properties/Prop"))
				CubeProperties.Add(item.Key, item.Value);

			foreach (XmlElement measureElement in metadataElement.SelectElements(MeasuresLocalName + "/Measure")) {
				MdolapMeasureMetadata.Create(measureElement, this);
			}

			foreach (XmlElement hierarchyElement in metadataElement.SelectElements("Hierarchies/Hierarchy")) {
				MdolapHierarchyMetadata.Create(hierarchyElement, this);
			}

			foreach (XmlElement dimensionElement in metadataElement.SelectElements(DimensionsLocalName + "/Dimension")) {
				MdolapDimensionMetadata.Create(dimensionElement, this);
			}

			foreach (XmlElement namedSetElement in metadataElement.SelectElements(NamedSetsLocalName + "/NamedSet")) {
				MdolapNamedSetMetadata.Create(namedSetElement, this);
			}

			foreach (XmlElement propertyElement in metadataElement.SelectElements("DimensionProperties/MemberProperty")) {
				MdolapMemberPropertyMetadata.Create(propertyElement, this);
			}
		}

		/// <summary>
		/// Groups all hierarchies by caption, ordinally, and maps each member of a group of two or
		/// more to "DimensionCaption.Caption". For example, two "Year" hierarchies in dimensions
		/// "Date" and "Ship Date" give "Date.Year" and "Ship Date.Year". Hierarchies with a unique
		/// caption get no entry, and every duplicated hierarchy must have a ParentDimension.
		/// </summary>
		private static Dictionary<MdolapHierarchyMetadata, string> ComposeUniqueHierarchyDisplayNames(
			IEnumerable<MdolapHierarchyMetadata> hierarchies) {
			var uniqueHierarchyDisplayNames = new Dictionary<MdolapHierarchyMetadata, string>();

			foreach (var hierarchy in from g in hierarchies.GroupBy(h => h.Caption) where g.Count() > 1 select g) {
				foreach (var h in hierarchy)
					uniqueHierarchyDisplayNames.Add(h,
					                                string.Format(CultureInfo.InvariantCulture, "{1}.{0}", hierarchy.Key,
					                                              h.ParentDimension.Caption));
			}

			return uniqueHierarchyDisplayNames;
		}

		/// <summary>
		/// Hierarchies without an entry keep their plain caption.
		/// </summary>
		private static string GetHierarchyUniqueDisplayName(Dictionary<MdolapHierarchyMetadata, string> hierarchyUniqueDisplayNames,
		                                                    MdolapHierarchyMetadata hierarchyMetadata) {
			string displayName;
			if (hierarchyUniqueDisplayNames.TryGetValue(hierarchyMetadata, out displayName))
				return displayName;

			return hierarchyMetadata.Caption;
		}

		/// <summary>
		/// Does nothing when the key is absent.
		/// </summary>
		private static void ConvertFormatStringAttribute(IDictionary<string, string> attributes) {
			if (attributes.ContainsKey("DEFAULTFORMATSTRING"))
				attributes["DEFAULTFORMATSTRING"] = ConvertFormatString(attributes["DEFAULTFORMATSTRING"]);
		}

		/// <summary>
		/// Null or empty input is returned unchanged. Otherwise each named format is replaced as a
		/// substring, in sequence, so text embedding such a word also changes. For example,
		/// "Currency" gives "C", "Percent" gives "0.00%" and "Yes/No" gives "'Yes';'Yes';'No'".
		/// Because "General Number" and "General Date" both map to "G", the two are replaced
		/// separately.
		/// </summary>
		private static string ConvertFormatString(string externalFormatString) {
			string convertedExternalFormatString2 = externalFormatString;
			if (string.IsNullOrEmpty(convertedExternalFormatString2)) {
				return convertedExternalFormatString2;
			}

			convertedExternalFormatString2 =
				Strings.ReplaceOrdinal(convertedExternalFormatString2, "General Number", "G");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Currency", "C");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Fixed", "F");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Standard", "N");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Percent", "0.00%");
			convertedExternalFormatString2 =
				Strings.ReplaceOrdinal(convertedExternalFormatString2, "Scientific", "0.00E+00");
			convertedExternalFormatString2 =
				Strings.ReplaceOrdinal(convertedExternalFormatString2, "Yes/No", "'Yes';'Yes';'No'");
			convertedExternalFormatString2 =
				Strings.ReplaceOrdinal(convertedExternalFormatString2, "True/False", "'True';'True';'False'");
			convertedExternalFormatString2 =
				Strings.ReplaceOrdinal(convertedExternalFormatString2, "On/Off", "'On';'On';'Off'");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "General Date", "G");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Long Date", "D");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Medium Date", "D");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Short Date", "d");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Long Time", "T");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Medium Time", "T");
			convertedExternalFormatString2 = Strings.ReplaceOrdinal(convertedExternalFormatString2, "Short Time", "t");
			return convertedExternalFormatString2;
		}
	}
}
