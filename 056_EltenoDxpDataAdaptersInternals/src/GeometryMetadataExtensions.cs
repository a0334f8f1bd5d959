/*
 * Marks columns as geometry: the attribute helper tags a column schema with a WKB content type, a
 * Location category and a map-chart geometry type id, and ToGeography maps a type to Binary with
 * those attributes applied.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    internal static class GeometryMetadataExtensions
    {
        public static void AddGeoMetadataToColumn(this MutableDataColumnSchema columnMetadata)
        {
            columnMetadata.Attributes.Add("ContentType", "application/x-wkb");
            columnMetadata.Attributes.Add("EltenoDefaultCategory", "Location");
            columnMetadata.Attributes.Add("MapChart.ColumnTypeId", "Geometry");
        }

        public static TypeMappingsBuilder.TypeMappingBuilder ToGeography(this TypeMappingsBuilder.TypeMappingBuilder builder)
        {
            return builder.To(DataValueType.Binary).WithCustomColumnAttributes(column => AddGeoMetadataToColumn(column));
        }
    }
}
