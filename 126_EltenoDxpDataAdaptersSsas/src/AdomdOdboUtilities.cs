/*
 * Builds the metadata objects for an Analysis Services cube from the property collections that
 * describe its dimensions, hierarchies and measures, and registers each one in a shared
 * MetadataContainer. Each builder copies the raw properties into the object's ExtendedProperties,
 * adds the derived entries DisplayFolder and EltenoCubeEntityType, and fills typed fields from
 * explicit arguments or, when those are null, from named properties. A dimension should be added
 * first, because AddHierarchy attaches each hierarchy both to its DimensionDefinition and to the
 * container. Measure types are read as ADO data type codes and mapped to the adapter's
 * DataValueType.
 */
namespace Elteno.Dxp.Data.Adapters.Ssas
{
    using AdoDbDataTypeEnum = Microsoft.Interop.ADO.DataTypeEnum;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Adapters.Internals.Common;
    using Elteno.Dxp.Data.Adapters.Mdolap;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
    using log4net;

    internal static class AdomdOdboUtilities
    {
        internal const string CatalogUniqueNameFieldName = "CATALOG_NAME";
        internal const string CubeUniqueNameFieldName = "CUBE_NAME";
        /// <summary>
        /// Property keys read as fallbacks in AddHierarchy when the caller passes no default or all
        /// member.
        /// </summary>
        private const string DefaultMemberPropertyName = "DEFAULT_MEMBER";
        private const string AllMemberPropertyName = "ALL_MEMBER";

        /// <summary>
        /// The dimension keeps every supplied property and is tagged with the entity type Dimension
        /// before it goes into the container.
        /// </summary>
        internal static MdolapDimensionMetadata AddDimension(string uniqueName, string caption, string description, IEnumerable dimensionProperties, MetadataContainer metadata)
        {
            var dimension = new MdolapDimensionMetadata(uniqueName, caption, description);
            var extendedProperties = dimension.ExtendedProperties;
            extendedProperties.AddRange(dimensionProperties);
            extendedProperties.Add("EltenoCubeEntityType", "Dimension");
            metadata.AddDimension(dimension);
            return dimension;
        }

        /// <summary>
        /// Passes a null data type, so the private overload takes the type from the DATA_TYPE
        /// property.
        /// </summary>
        internal static MdolapMeasureMetadata AddMeasure(string uniqueName, string caption, string description, IEnumerable measureProperties, MeasureType measureType, bool visible, MetadataContainer metadata, ILog logger)
        {
            return AddMeasure(uniqueName, caption, description, measureProperties, null, measureType, visible, metadata, logger);
        }

        internal static MdolapHierarchyMetadata AddHierarchy(DimensionDefinition dimensionMetadata, string uniqueName, IEnumerable hierarchyProperties, string caption, string description, AdomdHierarchyOrigin? hierarchyType, string defaultMember, string allMember, bool visible, MetadataContainer metadata, ILog logger)
        {
            // The properties are enumerated twice, once for tracing and once for copying, so they
            // are materialised here to avoid walking the source collection a second time.
            var properties = hierarchyProperties.Cast<object>().ToArray();
            if (logger.IsTraceEnabled())
            {
                MdolapDebugHelper.TracePropertyCollection(logger, MdolapDebugHelper.TraceLevel.Hierarchy, "Hierarchy: " + uniqueName, properties);
            }

            var hierarchy = new MdolapHierarchyMetadata(uniqueName, caption, description, visible);
            var extendedProperties = hierarchy.ExtendedProperties;

            extendedProperties.AddRange(properties);

            // An explicit hierarchyType wins; otherwise HIERARCHY_ORIGIN is read, and a missing
            // value counts as an attribute hierarchy.
            hierarchy.HierarchyType = hierarchyType ?? extendedProperties.GetEnumValue("HIERARCHY_ORIGIN", AdomdHierarchyOrigin.AttributeHierarchy);
            // Parent-child hierarchies are rejected before they reach the dimension or the
            // container, so callers must expect null.
            if (hierarchy.HierarchyType == AdomdHierarchyOrigin.ParentChildHierarchy)
            {
                if (logger.IsWarnEnabled)
                {
                    logger.Warn(string.Format(CultureInfo.InvariantCulture, "Parent-child hierarchy \"{0}\" not supported.", hierarchy.UniqueIdentifier));
                }
                return null;
            }

            // A missing HIERARCHY_DISPLAY_FOLDER gives an empty folder rather than no
            // DisplayFolder entry.
            string displayFolder = extendedProperties.GetStringValue("HIERARCHY_DISPLAY_FOLDER", string.Empty);
            extendedProperties.Add("DisplayFolder", displayFolder);
            extendedProperties.Add("EltenoCubeEntityType", "Hierarchy");

            // Each member uses the argument if it is non-null, then the property, then an empty
            // string; for example, a null defaultMember with DEFAULT_MEMBER absent leaves
            // DefaultMember empty.
            hierarchy.DefaultMember = defaultMember ?? extendedProperties.GetStringValue(DefaultMemberPropertyName, string.Empty);
            hierarchy.AllMember = allMember ?? extendedProperties.GetStringValue(AllMemberPropertyName, string.Empty);

            dimensionMetadata.Add(hierarchy);
            metadata.AddHierarchy(hierarchy);

            return hierarchy;
        }

        /// <summary>
        /// A non-null dataType overrides DATA_TYPE; a null one reads DATA_TYPE and defaults to
        /// adDouble, which maps to Double.
        /// </summary>
        private static MdolapMeasureMetadata AddMeasure(string uniqueName, string caption, string description, IEnumerable measureProperties, AdoDbDataTypeEnum? dataType, MeasureType measureType, bool visible, MetadataContainer metadata, ILog logger)
        {
            var properties = measureProperties.Cast<object>().ToArray();
            if (logger.IsTraceEnabled())
            {
                MdolapDebugHelper.TracePropertyCollection(logger, MdolapDebugHelper.TraceLevel.Measure, "Measure: " + uniqueName, properties);
            }

            var measure = new MdolapMeasureMetadata(uniqueName, caption, description, measureType, visible);
            var extendedProperties = measure.ExtendedProperties;

            extendedProperties.AddRange(properties);

            // The measure's folder is read from DISPLAY_FOLDER and is stored under the same
            // DisplayFolder key that hierarchies use.
            extendedProperties.Add("DisplayFolder", extendedProperties.GetStringValue("DISPLAY_FOLDER", string.Empty));
            extendedProperties.Add("EltenoCubeEntityType", "Measure");

            if (dataType == null)
            {
                dataType = extendedProperties.GetEnumValue("DATA_TYPE", AdoDbDataTypeEnum.adDouble);
            }

            measure.DataType = ConvertAdoToDataValueType(dataType.Value);

            metadata.AddMeasure(measure);

            return measure;
        }

        /// <summary>
        /// Maps an ADO type code to the adapter's value type; for example, adCurrency becomes
        /// Decimal and adUnsignedInt becomes Int.
        /// </summary>
        private static DataValueType ConvertAdoToDataValueType(AdoDbDataTypeEnum adoDataType)
        {
            switch (adoDataType)
            {
                // A variant is treated as numeric, matching the Double default used for measures
                // that have no DATA_TYPE.
                case AdoDbDataTypeEnum.adVariant:
                    return DataValueType.Double;
                case AdoDbDataTypeEnum.adBSTR:
                case AdoDbDataTypeEnum.adIDispatch:
                case AdoDbDataTypeEnum.adError:
                case AdoDbDataTypeEnum.adIUnknown:
                case AdoDbDataTypeEnum.adGUID:
                case AdoDbDataTypeEnum.adChar:
                case AdoDbDataTypeEnum.adWChar:
                case AdoDbDataTypeEnum.adUserDefined:
                case AdoDbDataTypeEnum.adChapter:
                    return DataValueType.String;
                case AdoDbDataTypeEnum.adSmallInt:
                case AdoDbDataTypeEnum.adInteger:
                case AdoDbDataTypeEnum.adTinyInt:
                case AdoDbDataTypeEnum.adUnsignedTinyInt:
                case AdoDbDataTypeEnum.adUnsignedSmallInt:
                case AdoDbDataTypeEnum.adUnsignedInt:
                    return DataValueType.Int;
                case AdoDbDataTypeEnum.adSingle:
                    return DataValueType.Float;
                case AdoDbDataTypeEnum.adDouble:
                case AdoDbDataTypeEnum.adDecimal:
                case AdoDbDataTypeEnum.adNumeric:
                    return DataValueType.Double;
                case AdoDbDataTypeEnum.adCurrency:
                    return DataValueType.Decimal;
                case AdoDbDataTypeEnum.adBoolean:
                    return DataValueType.Bool;
                case AdoDbDataTypeEnum.adBigInt:
                case AdoDbDataTypeEnum.adUnsignedBigInt:
                    return DataValueType.Long;
                case AdoDbDataTypeEnum.adBinary:
                    return DataValueType.Binary;
                case AdoDbDataTypeEnum.adDBDate:
                    return DataValueType.Date;
                case AdoDbDataTypeEnum.adDBTime:
                    return DataValueType.Time;
                case AdoDbDataTypeEnum.adDate:
                case AdoDbDataTypeEnum.adDBTimeStamp:
                    return DataValueType.DateTime;
                // Any code not listed above falls back to String.
                default:
                    return DataValueType.String;
            }
        }
    }
}
