// A stand-in for the request and response messages of Google.Analytics.Data.V1Beta, written from
// the calls of the GA4 adapter: only the fields it sets and reads.
using Google.Protobuf.Collections;

namespace Google.Analytics.Data.V1Beta
{
    /// <summary>A dimension asked for in a report.</summary>
    public sealed class Dimension
    {
        public string Name { get; set; } = "";
    }

    /// <summary>A metric asked for in a report.</summary>
    public sealed class Metric
    {
        public string Name { get; set; } = "";
    }

    /// <summary>A range of dates, as yyyy-MM-dd.</summary>
    public sealed class DateRange
    {
        public string StartDate { get; set; } = "";

        public string EndDate { get; set; } = "";
    }

    /// <summary>The request of a report of a property.</summary>
    public sealed class RunReportRequest
    {
        /// <summary>The property, as "properties/{id}".</summary>
        public string Property { get; set; } = "";

        public RepeatedField<DateRange> DateRanges { get; } = new RepeatedField<DateRange>();

        public RepeatedField<Dimension> Dimensions { get; } = new RepeatedField<Dimension>();

        public RepeatedField<Metric> Metrics { get; } = new RepeatedField<Metric>();
    }

    /// <summary>The name of a column of a report.</summary>
    public sealed class DimensionHeader
    {
        public string Name { get; set; } = "";
    }

    /// <summary>The name and type of a metric column of a report.</summary>
    public sealed class MetricHeader
    {
        public string Name { get; set; } = "";

        public MetricType Type { get; set; }
    }

    /// <summary>A value of a dimension in a row.</summary>
    public sealed class DimensionValue
    {
        public string Value { get; set; }
    }

    /// <summary>A value of a metric in a row.</summary>
    public sealed class MetricValue
    {
        public string Value { get; set; }
    }

    /// <summary>A row of a report: the dimension values, then the metric values.</summary>
    public sealed class Row
    {
        public RepeatedField<DimensionValue> DimensionValues { get; } = new RepeatedField<DimensionValue>();

        public RepeatedField<MetricValue> MetricValues { get; } = new RepeatedField<MetricValue>();
    }

    /// <summary>A report.</summary>
    public sealed class RunReportResponse
    {
        public RepeatedField<DimensionHeader> DimensionHeaders { get; } = new RepeatedField<DimensionHeader>();

        public RepeatedField<MetricHeader> MetricHeaders { get; } = new RepeatedField<MetricHeader>();

        public RepeatedField<Row> Rows { get; } = new RepeatedField<Row>();

        public int RowCount { get; set; }
    }

    /// <summary>Whether a dimension or metric can be used together with the others asked for.</summary>
    public enum Compatibility
    {
        Unspecified = 0,
        Compatible = 1,
        Incompatible = 2,
    }

    /// <summary>The type of the values of a metric.</summary>
    public enum MetricType
    {
        Unspecified = 0,
        TypeInteger = 1,
        TypeFloat = 2,
        TypeSeconds = 4,
        TypeMilliseconds = 5,
        TypeMinutes = 6,
        TypeHours = 7,
        TypeStandard = 8,
        TypeCurrency = 9,
        TypeFeet = 10,
        TypeMiles = 11,
        TypeMeters = 12,
        TypeKilometers = 13,
    }

    /// <summary>A dimension that a property offers.</summary>
    public sealed class DimensionMetadata
    {
        public string ApiName { get; set; } = "";

        public string UiName { get; set; } = "";

        public string Description { get; set; } = "";

        public string Category { get; set; } = "";
    }

    /// <summary>A metric that a property offers.</summary>
    public sealed class MetricMetadata
    {
        public string ApiName { get; set; } = "";

        public string UiName { get; set; } = "";

        public string Description { get; set; } = "";

        public string Category { get; set; } = "";

        public MetricType Type { get; set; }
    }

    /// <summary>The request of the dimensions and metrics of a property.</summary>
    public sealed class GetMetadataRequest
    {
        /// <summary>The metadata resource, as "properties/{id}/metadata".</summary>
        public string Name { get; set; } = "";
    }

    /// <summary>The dimensions and metrics of a property.</summary>
    public sealed class Metadata
    {
        public string Name { get; set; } = "";

        public RepeatedField<DimensionMetadata> Dimensions { get; } = new RepeatedField<DimensionMetadata>();

        public RepeatedField<MetricMetadata> Metrics { get; } = new RepeatedField<MetricMetadata>();
    }

    /// <summary>The request of the dimensions and metrics that can join the ones given.</summary>
    public sealed class CheckCompatibilityRequest
    {
        public string Property { get; set; } = "";

        public RepeatedField<Dimension> Dimensions { get; } = new RepeatedField<Dimension>();

        public RepeatedField<Metric> Metrics { get; } = new RepeatedField<Metric>();

        public Compatibility CompatibilityFilter { get; set; }
    }

    /// <summary>A dimension and its compatibility.</summary>
    public sealed class DimensionCompatibility
    {
        public DimensionMetadata DimensionMetadata { get; set; }

        public Compatibility Compatibility { get; set; }
    }

    /// <summary>A metric and its compatibility.</summary>
    public sealed class MetricCompatibility
    {
        public MetricMetadata MetricMetadata { get; set; }

        public Compatibility Compatibility { get; set; }
    }

    /// <summary>The dimensions and metrics with their compatibility.</summary>
    public sealed class CheckCompatibilityResponse
    {
        public RepeatedField<DimensionCompatibility> DimensionCompatibilities { get; } = new RepeatedField<DimensionCompatibility>();

        public RepeatedField<MetricCompatibility> MetricCompatibilities { get; } = new RepeatedField<MetricCompatibility>();
    }
}
