/*
 * Builds the metadata for one hierarchy level, either from plain values or from an XML Level
 * element, and registers it in a MetadataContainer. The XML path reads the level number, external
 * level number, data type and extended properties, and fills in LEVEL_TYPE from the LevelType
 * attribute when the properties lack it.
 */
#region Imports

using System;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Xml;

#endregion

namespace Elteno.Dxp.Data.Adapters.Mdolap {
	internal class MdolapLevelMetadata : HierarchyLevelDefinition {
		/// <summary>
		/// Uses uniqueName both as identification and as unique name, with the external level
		/// number equal to the level number.
		/// </summary>
		public MdolapLevelMetadata(string uniqueName, int levelNumber, string caption) : this(uniqueName, levelNumber, caption, uniqueName, levelNumber) {}

		public MdolapLevelMetadata(string uniqueName, int levelNumber, string caption, int externalLevelNumber)
			: this(uniqueName, levelNumber, caption, uniqueName, externalLevelNumber) {}

		public MdolapLevelMetadata(string uniqueIdentification, int levelNumber, string caption, string uniqueName,
		                           int externalLevelNumber) : base(uniqueIdentification, caption, DataValueType.String, levelNumber, uniqueName, externalLevelNumber) {
			ExtendedProperties = new PropertyContainer();
		}

		/// <summary>
		/// LevelNumber is required, because XmlConvert.ToInt32 throws on a missing or empty
		/// attribute.
		/// </summary>
		protected MdolapLevelMetadata(XmlElement element) : this(element.GetAttribute("UniqueIdentifier"),
		                                                         XmlConvert.ToInt32(element.GetAttribute("LevelNumber")),
		                                                         element.GetAttribute("Caption"),
		                                                         GetExternalLevelNumber(element)) {
			DataType = MetadataXml.GetDataType(element);
			AttributeHierarchyUniqueName = element.GetAttribute("AttributeHierarchyUniqueIdentifier");
			ExtendedProperties = new PropertyContainer(element);

			// An existing LEVEL_TYPE property takes precedence. Otherwise, a defined enum name is
			// stored as its integer text, and blank or undefined values are silently skipped.
			if (!ExtendedProperties.ContainsProperty("LEVEL_TYPE")) {
				string levelTypeName = element.GetAttribute("LevelType");
				MdolapLevelType levelType;
				if (!string.IsNullOrWhiteSpace(levelTypeName) && Enum.TryParse(levelTypeName, out levelType) && Enum.IsDefined(typeof (MdolapLevelType), levelType)) {
					ExtendedProperties.Add("LEVEL_TYPE", ((int) levelType).ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		public PropertyContainer ExtendedProperties { get; set; }

		/// <summary>
		/// Creates a level metadata object from xml and adds it into the metadat container.
		/// </summary>
		public static MdolapLevelMetadata Create(XmlElement element, MetadataContainer metadata) {
			MdolapLevelMetadata level = new MdolapLevelMetadata(element);
			metadata.AddLevel(level);
			return level;
		}

		/// <summary>
		/// For example, Caption "Year" with hierarchy name "Date.Calendar" gives "Year
		/// (Date.Calendar)".
		/// </summary>
		internal string ComposeUniqueDisplayName(string hierarchyUniqueDisplayName) {
			return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", Caption, hierarchyUniqueDisplayName);
		}

		/// <summary>
		/// A blank ExternalLevelNumber falls back to LevelNumber, so a level with only LevelNumber
		/// 2 gets 2 for both.
		/// </summary>
		protected static int GetExternalLevelNumber(XmlElement element) {
			string externalLevelNumberValue = element.GetAttribute("ExternalLevelNumber");
			if (!string.IsNullOrWhiteSpace(externalLevelNumberValue))
				return XmlConvert.ToInt32(externalLevelNumberValue);

			return XmlConvert.ToInt32(element.GetAttribute("LevelNumber"));
		}
	}
}
