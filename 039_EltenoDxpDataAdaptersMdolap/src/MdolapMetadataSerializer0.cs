/*
 * Writes a cube's metadata as XML in the version-0 layout: cube attributes on an element the
 * caller has already opened, then Measures, Hierarchies, Dimensions and NamedSets sections, then
 * the cube's Properties dictionary. SerializeMetadataContents drives the walk and calls one
 * protected virtual Serialize overload per entity kind. The hierarchy overload in turn calls the
 * level overload for each of its levels. Every method writes through the shared Writer, so each
 * must close exactly the elements it opens for the next one to nest correctly. A subclass can
 * override one overload to change one element's layout and keep the rest.
 */
using System;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Xml;
using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
    internal class MdolapMetadataSerializer0 : MdolapMetadataSerializer
    {
        public MdolapMetadataSerializer0(XmlWriter writer, log4net.ILog logger) : base(writer, logger) { }

        /// <summary>
        /// Version 0 is identified by an empty string rather than "0"; the version-1 subclass
        /// returns "1".
        /// </summary>
        protected override string InternalVersionNumber { get { return string.Empty; } }

        /// <summary>
        /// The attributes come first because XmlWriter accepts attributes only while the caller's
        /// start tag is still open, and no more can be added once the first child element is
        /// written. Measures, hierarchies and dimensions are sorted by UniqueIdentifier with the
        /// default string comparer, so the output does not depend on dictionary order. Named sets
        /// keep their enumeration order.
        /// </summary>
        public override void SerializeMetadataContents(MdolapMetadata metadata)
        {
            Logger.Info("Serializing metadata in version 0 format");
            Writer.WriteAttributeString("CubeName", metadata.NaturalCubeName);
            Writer.WriteAttributeString("Description", metadata.Description);

            Writer.WriteStartElement("Measures");
            foreach (var measure in metadata.Measures.OrderBy(m => m.UniqueIdentifier))
            {
                Serialize(measure);
            }
            Writer.WriteEndElement();

            Writer.WriteStartElement("Hierarchies");
            foreach (var hierarchy in metadata.Hierarchies.OrderBy(h => h.UniqueIdentifier))
            {
                Serialize(hierarchy);
            }
            Writer.WriteEndElement();

            Writer.WriteStartElement("Dimensions");
            foreach (var dimension in metadata.Dimensions.OrderBy(d => d.UniqueIdentifier))
            {
                Serialize(dimension);
            }
            Writer.WriteEndElement();

            Writer.WriteStartElement("NamedSets");
            foreach (var namedSet in metadata.NamedSets)
            {
                Serialize(namedSet);
            }
            Writer.WriteEndElement();

            // The cube properties go last in this format; version 1 writes them ahead of Measures.
            Writer.WriteStringDictionary("Properties", "Prop", metadata.CubeProperties);
        }

        /// <summary>
        /// A null DataType, Caption or Description is written as an empty attribute, so a reader
        /// sees an empty string rather than a missing attribute. The extended properties follow the
        /// attributes inside the Measure element.
        /// </summary>
        protected virtual void Serialize(MdolapMeasureMetadata measure)
        {
            Writer.WriteStartElement("Measure");
            Writer.WriteAttributeString("UniqueIdentifier", measure.UniqueIdentifier);
            Writer.WriteAttributeString("DataType", measure.DataType != null ? measure.DataType.TypeName : string.Empty);
            Writer.WriteAttributeString("Caption", measure.Caption ?? string.Empty);
            Writer.WriteAttributeString("Description", measure.Description ?? string.Empty);
            measure.ExtendedProperties.WriteToXml(Writer);
            Writer.WriteEndElement();
        }

        protected virtual void Serialize(MdolapDimensionMetadata dimension)
        {
            // Dimension types: from MSDN,
            // http://msdn.microsoft.com/en-us/library/ms126094(SQL.90).aspx
            // 0=MD_DIMTYPE_UNKNOWN; 1=MD_DIMTYPE_TIME; 2=MD_DIMTYPE_MEASURE; 3=MD_DIMTPYE_OTHER; 
            // 5=MD_DIMTYPE_QUANTITATIVE; 6=MD_DIMTYPE_ACCOUNTS; 7=MD_DIMTYPE_CUSTOMERS; 8=MD_DIMTYPE_PRODUCTS; 
            // 9=MD_DIMTYPE_SCENARIO; 10=MD_DIMTYPE_UTLIITY; 11=MD_DIMTYPE_CURRENCY; 12=MD_DIMTYPE_RATES;
            // 13=MD_DIMTYPE_CHANNEL; 14=MD_DIMTYPE_PROMOTION; 15=MD_DIMTYPE_ORGANIZATION; 
            // 16=MD_DIMTYPE_BILL_OF_MATERIALS; 17=MD_DIMTYPE_GEOGRAPHY;

            Writer.WriteStartElement("Dimension");
            Writer.WriteAttributeString("UniqueIdentifier", dimension.UniqueIdentifier);

            string dimensionTypeAsString;
            // A missing DIMENSION_TYPE property yields an empty string, and surrounding spaces are
            // trimmed, so " 1 " maps to Time just as "1" does.
            string dimensionType = dimension.ExtendedProperties.GetStringValue("DIMENSION_TYPE", string.Empty).Trim();

            switch (dimensionType)
            {
                case "0":
                    dimensionTypeAsString = "Unknown";
                    break;
                case "1":
                    dimensionTypeAsString = "Time";
                    break;
                case "2":
                    dimensionTypeAsString = "Measure";
                    break;
                case "3":
                    dimensionTypeAsString = "Other";
                    break;
                case "5":
                    dimensionTypeAsString = "Quantitative";
                    break;
                case "6":
                    dimensionTypeAsString = "Accounts";
                    break;
                case "7":
                    dimensionTypeAsString = "Customers";
                    break;
                case "8":
                    dimensionTypeAsString = "Products";
                    break;
                case "9":
                    dimensionTypeAsString = "Scenario";
                    break;
                case "10":
                    dimensionTypeAsString = "Utility";
                    break;
                case "11":
                    dimensionTypeAsString = "Currency";
                    break;
                case "12":
                    dimensionTypeAsString = "Rates";
                    break;
                case "13":
                    dimensionTypeAsString = "Channel";
                    break;
                case "14":
                    dimensionTypeAsString = "Promotion";
                    break;
                case "15":
                    dimensionTypeAsString = "Organization";
                    break;
                case "16":
                    dimensionTypeAsString = "BillOfMaterials";
                    break;
                case "17":
                    dimensionTypeAsString = "Geography";
                    break;
                // Any code with no case here, such as "42" or the empty string from a missing
                // property, is written unchanged as the attribute value.
                default:
                    dimensionTypeAsString = dimensionType;
                    break;
            }
            Writer.WriteAttributeString("DimensionType", dimensionTypeAsString);
            Writer.WriteAttributeString("Caption", dimension.Caption);
            Writer.WriteAttributeString("Description", dimension.Description);

            // The dimension lists its hierarchies by identifier only, in the dimension's own
            // unsorted order. Their full definitions are written once in the cube-level
            // Hierarchies section.
            Writer.WriteStartElement("Hierarchies");
            foreach (var hierarchyName in dimension.Hierarchies)
            {
                Writer.WriteStartElement("Hierarchy");
                Writer.WriteAttributeString("UniqueIdentifier", hierarchyName.UniqueIdentifier);
                Writer.WriteEndElement();
            }
            Writer.WriteEndElement();

            
            dimension.ExtendedProperties.WriteToXml(Writer);
            
            Writer.WriteEndElement();
        }

        /// <summary>
        /// HideInUI is written only when true, so a reader sees no attribute for a visible
        /// hierarchy. DisplayFolder is read from the extended property of that name and is empty
        /// when that property is absent. The extended properties are written after every attribute
        /// and before the Levels child.
        /// </summary>
        protected virtual void Serialize(MdolapHierarchyMetadata hierarchy)
        {
            Writer.WriteStartElement("Hierarchy");
            Writer.WriteAttributeString("UniqueIdentifier", hierarchy.UniqueIdentifier);
            Writer.WriteAttributeString("ParentDimension", hierarchy.ParentDimension.UniqueIdentifier);
            Writer.WriteAttributeString("Caption", hierarchy.Caption);
            Writer.WriteAttributeString("Description", hierarchy.Description);
            Writer.WriteAttributeString("DefaultMember", hierarchy.DefaultMember);
            Writer.WriteAttributeString("AllMember", hierarchy.AllMember);
            Writer.WriteAttributeString("DisplayFolder", hierarchy.ExtendedProperties.GetStringValue("DisplayFolder", string.Empty));
            Writer.WriteAttributeString("HierarchyOrigin", hierarchy.HierarchyType.ToString());
            if (hierarchy.HideInUserInterface)
            {
                Writer.WriteAttributeString("HideInUI", bool.TrueString);
            }
            hierarchy.ExtendedProperties.WriteToXml(Writer);

            Writer.WriteStartElement("Levels");
            // Cast throws InvalidCastException if any level is not an MdolapLevelMetadata. Levels
            // are written in the hierarchy's own order, not sorted.
            foreach (var level in hierarchy.Levels.Cast<MdolapLevelMetadata>())
            {
                Serialize(level);
            }
            Writer.WriteEndElement();

            Writer.WriteEndElement();
        }

        protected virtual void Serialize(MdolapLevelMetadata level)
        {
            Writer.WriteStartElement("Level");
            Writer.WriteAttributeString("UniqueIdentifier", level.UniqueIdentifier);
            Writer.WriteAttributeString("DataType", level.DataType != null ? level.DataType.TypeName : string.Empty);
            Writer.WriteAttributeString("AttributeHierarchyUniqueIdentifier", level.AttributeHierarchyUniqueName);
            // XmlConvert gives culture-invariant digits, so a level number reads back the same on
            // any locale.
            Writer.WriteAttributeString("LevelNumber", XmlConvert.ToString(level.LevelNumber));
            Writer.WriteAttributeString("ParentHierarchy", level.ParentHierarchy.UniqueIdentifier);
            Writer.WriteAttributeString("ExternalLevelNumber", XmlConvert.ToString(level.ExternalLevelNumber));
            // LEVEL_TYPE falls back to Regular when it is absent, and the enum name, not its
            // number, is written.
            Writer.WriteAttributeString(
                "LevelType",
                level.ExtendedProperties.GetEnumValue("LEVEL_TYPE", MdolapLevelType.Regular).ToString()
            );
            // The cardinality is copied as text without parsing; a level without it gets "0".
            Writer.WriteAttributeString("MemberCount", level.ExtendedProperties.GetStringValue("LEVEL_CARDINALITY", "0"));
            Writer.WriteAttributeString("Caption", level.Caption);

            // Since we are going to be writing out extended properties at level scope, allow the creation of the new data property
            // schema with all property source scopes accepted. 
            var theseProperties = new PropertyContainer(level.ExtendedProperties);
            // Both casts throw InvalidCastException when the parent hierarchy or its dimension is
            // of another type.
            var hierarchy = (MdolapHierarchyMetadata)level.ParentHierarchy;
            var dimension = (MdolapDimensionMetadata)hierarchy.ParentDimension;

            // Each of the four hierarchy and dimension captions and descriptions is added only
            // when the level does not already carry that property, so an existing value wins. For
            // example, a level whose properties hold HierarchyCaption "Fiscal" keeps "Fiscal"
            // instead of the hierarchy's Caption.
            if (!theseProperties.ContainsProperty("HierarchyCaption"))
            {
                theseProperties.Add("HierarchyCaption", hierarchy.Caption);
            }
            if (!theseProperties.ContainsProperty("HierarchyDescription"))
            {
                theseProperties.Add("HierarchyDescription", hierarchy.Description);
            }
            if (!theseProperties.ContainsProperty("DimensionCaption"))
            {
                theseProperties.Add("DimensionCaption", dimension.Caption);
            }
            if (!theseProperties.ContainsProperty("DimensionDescription"))
            {
                theseProperties.Add("DimensionDescription", dimension.Description);
            }
            theseProperties.WriteToXml(Writer);

            Writer.WriteEndElement();
        }

        /// <summary>
        /// Version 0 writes no Caption for a named set, so a reader falls back to the SET_CAPTION
        /// extended property and then to the identifier. Result holds the top level's identifier,
        /// or an empty string when there is none. MdolapNamedSetMetadata resolves that identifier
        /// back to a level through LookUpLevel and skips the lookup when the value is empty.
        /// </summary>
        protected virtual void Serialize(MdolapNamedSetMetadata namedSet)
        {
            Writer.WriteStartElement("NamedSet");
            Writer.WriteAttributeString("UniqueIdentifier", namedSet.UniqueIdentifier);
            Writer.WriteAttributeString("DataType", namedSet.DataType != null ? namedSet.DataType.TypeName : string.Empty);
            Writer.WriteAttributeString("AttributeHierarchyUniqueIdentifier", namedSet.AttributeHierarchyUniqueName);
            Writer.WriteAttributeString("Expression", namedSet.Expression);
            Writer.WriteAttributeString("Result", namedSet.TopLevel != null ? namedSet.TopLevel.UniqueIdentifier : string.Empty);
            namedSet.ExtendedProperties.WriteToXml(Writer);
            Writer.WriteEndElement();
        }
    }
}
