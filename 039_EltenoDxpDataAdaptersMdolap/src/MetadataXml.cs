/*
 * Names used in the metadata XML format, plus two helpers for reading it. One helper finds the
 * metadata root for a given format version under a node; the other turns a DataType attribute back
 * into a DataValueType.
 */
using System.Xml;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
    internal static class MetadataXml
    {
        /// <summary>
        /// Each constant is a local name used for an element or an attribute. The serializers write
        /// the same names as literal strings, not through these constants, so renaming a constant
        /// changes only code that reads through it.
        /// </summary>
        internal const string MeasuresLocalName = "Measures";
        internal const string DimensionsLocalName = "Dimensions";
        internal const string HierarchiesLocalName = "Hierarchies";
        internal const string LevelsLocalName = "Levels";
        internal const string NamedSetsLocalName = "NamedSets";
        internal const string DimensionPropertiesLocalName = "DimensionProperties";
        internal const string PropertyLocalName = "Prop";
        internal const string PropertiesLocalName = "Properties";
        internal const string CubeNameLocalName = "CubeName";
        internal const string MeasureLocalName = "Measure";
        internal const string DimensionLocalName = "Dimension";
        internal const string HierarchyLocalName = "Hierarchy";
        internal const string HierarchyLevelLocalName = "Level";
        internal const string NamedSetLocalName = "NamedSet";
        internal const string MemberPropertyLocalName = "MemberProperty";
        internal const string MeasureTypeLocalName = "MeasureType";
        internal const string ParentDimensionLocalName = "ParentDimension";
        internal const string DefaultMemberLocalName = "DefaultMember";
        internal const string AllMemberLocalName = "AllMember";
        internal const string HierarchyOriginLocalName = "HierarchyOrigin";
        internal const string ParentHierarchyLocalName = "ParentHierarchy";
        internal const string LevelNumberLocalName = "LevelNumber";
        internal const string ExternalLevelNumberLocalName = "ExternalLevelNumber";
        internal const string ResultLocalName = "Result";
        internal const string UniqueIdentifierLocalName = "UniqueIdentifier";
        internal const string DataTypeLocalName = "DataType";
        internal const string NameLocalName = "Name";
        internal const string CaptionLocalName = "Caption";
        internal const string DescriptionLocalName = "Description";
        internal const string AttributeHierarchyUniqueIdentifierLocalName = "AttributeHierarchyUniqueIdentifier";
        internal const string DimensionUniqueIdentifierLocalName = "DimensionUniqueIdentifier";
        internal const string HierarchyUniqueIdentifierLocalName = "HierarchyUniqueIdentifier";
        internal const string LevelUniqueIdentifierLocalName = "LevelUniqueIdentifier";
        internal const string ExpressionLocalName = "Expression";
        internal const string IsVisibleLocalName = "Visible";
        internal const string HideInUiLocalName = "HideInUI";

        public static XmlElement SelectMetadataRoot(XmlNode node, string metadataXmlElementName, string internalVersionNumber)
        {
            return (node.SelectSingleNode(metadataXmlElementName + "[@FormatVersion='" + internalVersionNumber + "']") // For new files...
                        ?? node.SelectSingleNode(metadataXmlElementName)                                               // For maintaining compatibility with old files when internal version "0" == "".
               ) as XmlElement;
        }

        /// <summary>
        /// A missing, empty or whitespace DataType attribute yields null, matching the serializers,
        /// which write an empty DataType when an entity has none. Any other text is passed to
        /// DataValueType.FromTypeName.
        /// </summary>
        internal static DataValueType GetDataType(XmlElement element)
        {
            string typeName = element.GetAttribute(DataTypeLocalName); // For old files this will be string.Empty.
            return string.IsNullOrWhiteSpace(typeName) ? null : DataValueType.FromTypeName(typeName);
        }
    }
}
