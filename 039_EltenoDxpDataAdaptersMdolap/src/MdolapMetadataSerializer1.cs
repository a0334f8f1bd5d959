/*
 * Writes the version-1 metadata layout, reusing version 0's Serialize dispatch but overriding
 * every step. The cube Properties now come before the sections. Measures gain MeasureType and
 * Visible, hierarchies gain Visible and lose DisplayFolder, named sets gain Caption, and
 * dimensions drop the DimensionType attribute. Levels write only their own extended properties,
 * without the captions that version 0 merges in. An optional DimensionProperties section lists
 * member properties after the named sets.
 */
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
    internal class MdolapMetadataSerializer1 : MdolapMetadataSerializer0
    {
        /// <summary>
        /// Unlike version 0, whose version string is empty, this format is identified by "1".
        /// </summary>
        public const string VersionNumber = "1";

        public MdolapMetadataSerializer1(XmlWriter writer, log4net.ILog logger) : base(writer, logger) { }

        protected override string InternalVersionNumber { get { return VersionNumber; } }

        /// <summary>
        /// The ordering rules match version 0: measures, hierarchies and dimensions are sorted by
        /// UniqueIdentifier, and named sets keep their enumeration order. The Properties dictionary
        /// is written straight after the two cube attributes.
        /// </summary>
        public override void SerializeMetadataContents(MdolapMetadata metadata)
        {
            Logger.Info("Serializing metadata in version 1 format");

            Writer.WriteAttributeString("CubeName", metadata.NaturalCubeName);
            Writer.WriteAttributeString("Description", metadata.Description);
            Writer.WriteStringDictionary("Properties", "Prop", metadata.CubeProperties);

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

            // The DimensionProperties element is opened on the first member property, so a cube
            // with none writes no empty element. A cube with three member properties gets one
            // element holding three MemberProperty children sorted by UniqueIdentifier. The flag
            // then decides whether a closing tag is owed.
            bool dimensionPropertiesElementCreated = false;
            foreach (var memberProperty in metadata.MemberProperties.OrderBy(p => p.UniqueIdentifier))
            {
                if (!dimensionPropertiesElementCreated)
                {
                    Writer.WriteStartElement("DimensionProperties");
                    dimensionPropertiesElementCreated = true;
                }                    
                Serialize(memberProperty);
            }
            if (dimensionPropertiesElementCreated)
            {
                Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Visible is always written, as "True" or "False", and MeasureType is written through
        /// ToString.
        /// </summary>
        protected override void Serialize(MdolapMeasureMetadata measure)
        {
            Writer.WriteStartElement("Measure");
            Writer.WriteAttributeString("UniqueIdentifier", measure.UniqueIdentifier);
            Writer.WriteAttributeString("DataType", measure.DataType != null ? measure.DataType.TypeName : string.Empty);
            Writer.WriteAttributeString("Caption", measure.Caption ?? string.Empty);
            Writer.WriteAttributeString("Description", measure.Description ?? string.Empty);
            Writer.WriteAttributeString("MeasureType", measure.MeasureType.ToString());
            Writer.WriteAttributeString("Visible", measure.IsVisible ? bool.TrueString : bool.FalseString);
            measure.ExtendedProperties.WriteToXml(Writer);
            Writer.WriteEndElement();
        }

        /// <summary>
        /// This format writes no DimensionType attribute; any DIMENSION_TYPE value travels only
        /// inside the extended properties.
        /// </summary>
        protected override void Serialize(MdolapDimensionMetadata dimension)
        {
            Writer.WriteStartElement("Dimension");
            Writer.WriteAttributeString("UniqueIdentifier", dimension.UniqueIdentifier);
            Writer.WriteAttributeString("Caption", dimension.Caption);
            Writer.WriteAttributeString("Description", dimension.Description);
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
        /// Visible is always written, while HideInUI still appears only when true. DisplayFolder is
        /// not written as an attribute; it remains among the extended properties if it is present.
        /// </summary>
        protected override void Serialize(MdolapHierarchyMetadata hierarchy)
        {
            Writer.WriteStartElement("Hierarchy");
            Writer.WriteAttributeString("UniqueIdentifier", hierarchy.UniqueIdentifier);
            Writer.WriteAttributeString("ParentDimension", hierarchy.ParentDimension.UniqueIdentifier);
            Writer.WriteAttributeString("Caption", hierarchy.Caption);
            Writer.WriteAttributeString("Description", hierarchy.Description);
            Writer.WriteAttributeString("DefaultMember", hierarchy.DefaultMember);
            Writer.WriteAttributeString("AllMember", hierarchy.AllMember);
            Writer.WriteAttributeString("HierarchyOrigin", hierarchy.HierarchyType.ToString());
            Writer.WriteAttributeString("Visible", hierarchy.IsVisible ? bool.TrueString : bool.FalseString);
            if (hierarchy.HideInUserInterface)
            {
                Writer.WriteAttributeString("HideInUI", bool.TrueString);
            }
            hierarchy.ExtendedProperties.WriteToXml(Writer);

            Writer.WriteStartElement("Levels");
            // Dispatches to this class's level override; the cast throws InvalidCastException for
            // any level of another type.
            foreach (var level in hierarchy.Levels.Cast<MdolapLevelMetadata>())
            {
                Serialize(level);
            }
            Writer.WriteEndElement();

            Writer.WriteEndElement();
        }


        /// <summary>
        /// Unlike version 0, this writes no derived LevelType or MemberCount attributes and merges
        /// in no hierarchy or dimension captions; the level's extended properties are written as
        /// they are.
        /// </summary>
        protected override void Serialize(MdolapLevelMetadata level)
        {
            Writer.WriteStartElement("Level");
            Writer.WriteAttributeString("UniqueIdentifier", level.UniqueIdentifier);
            Writer.WriteAttributeString("DataType", level.DataType != null ? level.DataType.TypeName : string.Empty);
            Writer.WriteAttributeString("AttributeHierarchyUniqueIdentifier", level.AttributeHierarchyUniqueName);
            Writer.WriteAttributeString("LevelNumber", XmlConvert.ToString(level.LevelNumber));
            Writer.WriteAttributeString("ParentHierarchy", level.ParentHierarchy.UniqueIdentifier);
            Writer.WriteAttributeString("ExternalLevelNumber", XmlConvert.ToString(level.ExternalLevelNumber));
            Writer.WriteAttributeString("Caption", level.Caption);

            level.ExtendedProperties.WriteToXml(Writer);

            Writer.WriteEndElement();
        }

        /// <summary>
        /// Called only from SerializeMetadataContents, once for each member property. The owning
        /// dimension, hierarchy and level are written as identifier strings, and a null DataType
        /// becomes an empty attribute.
        /// </summary>
        protected virtual void Serialize(MdolapMemberPropertyMetadata memberProperty)
        {
            Writer.WriteStartElement("MemberProperty");
            Writer.WriteAttributeString("UniqueIdentifier", memberProperty.UniqueIdentifier);
            Writer.WriteAttributeString("Name", memberProperty.Name);
            Writer.WriteAttributeString("Caption", memberProperty.Caption);
            Writer.WriteAttributeString("DataType", memberProperty.DataType != null ? memberProperty.DataType.TypeName : string.Empty);
            Writer.WriteAttributeString("DimensionUniqueIdentifier", memberProperty.DimensionUniqueIdentifier);
            Writer.WriteAttributeString("HierarchyUniqueIdentifier", memberProperty.HierarchyUniqueIdentifier);
            Writer.WriteAttributeString("LevelUniqueIdentifier", memberProperty.LevelUniqueIdentifier);
            memberProperty.ExtendedProperties.WriteToXml(Writer);
            Writer.WriteEndElement();
        }

        protected override void Serialize(MdolapNamedSetMetadata namedSet)
        {
            Writer.WriteStartElement("NamedSet");
            Writer.WriteAttributeString("UniqueIdentifier", namedSet.UniqueIdentifier);
            // With a Caption attribute a reader takes the caption directly; without it, the reader
            // looks for SET_CAPTION and then uses the identifier.
            Writer.WriteAttributeString("Caption", namedSet.Caption);
            Writer.WriteAttributeString("DataType", namedSet.DataType != null ? namedSet.DataType.TypeName : string.Empty);
            Writer.WriteAttributeString("AttributeHierarchyUniqueIdentifier", namedSet.AttributeHierarchyUniqueName);
            Writer.WriteAttributeString("Expression", namedSet.Expression);
            Writer.WriteAttributeString("Result", namedSet.TopLevel != null ? namedSet.TopLevel.UniqueIdentifier : string.Empty);
            namedSet.ExtendedProperties.WriteToXml(Writer);
            Writer.WriteEndElement();
        }
     }
}
