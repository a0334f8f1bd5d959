/*
 * Builds the metadata for one member property from plain values or an XML MemberProperty element,
 * and registers it in a MetadataContainer as a dimension property. The XML path passes the name,
 * caption, data type and owning dimension, hierarchy and level identifiers to the base type, then
 * loads extended properties from the element.
 */
#region Imports

using System.Xml;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Xml;

#endregion

namespace Elteno.Dxp.Data.Adapters.Mdolap {
	internal class MdolapMemberPropertyMetadata : DimensionPropertyDefinition {
		internal MdolapMemberPropertyMetadata(string uniqueName, string name, string caption, Access.DataValueType dataType,
		                                      string dimensionUniqueName, string hierarchyUniqueName, string levelUniqueName)
			: base(uniqueName, name, caption, dataType, dimensionUniqueName, hierarchyUniqueName, levelUniqueName) {
			// The plain constructor starts with an empty property container.
			ExtendedProperties = new PropertyContainer();
		}

		/// <summary>
		/// Any missing attribute arrives as an empty string, because XmlElement.GetAttribute
		/// returns an empty string rather than null.
		/// </summary>
		protected MdolapMemberPropertyMetadata(XmlElement element) : this(element.GetAttribute("UniqueIdentifier"),
		                                                                  element.GetAttribute("Name"),
		                                                                  element.GetAttribute("Caption"),
		                                                                  MetadataXml.GetDataType(element),
		                                                                  element.GetAttribute("DimensionUniqueIdentifier"),
		                                                                  element.GetAttribute("HierarchyUniqueIdentifier"),
		                                                                  element.GetAttribute("LevelUniqueIdentifier")) {
			// Replaces the empty container set by the chained constructor.
			ExtendedProperties = new PropertyContainer(element);
		}

		/// <summary>
		/// Get-only, so it can be assigned only in the constructors.
		/// </summary>
		public PropertyContainer ExtendedProperties { get; }

		public static MdolapMemberPropertyMetadata Create(XmlElement element, MetadataContainer metadata) {
			var property = new MdolapMemberPropertyMetadata(element);
			metadata.AddDimensionProperty(property);
			return property;
		}
	}
}
