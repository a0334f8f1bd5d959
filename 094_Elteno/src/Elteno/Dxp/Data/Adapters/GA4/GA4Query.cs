/*
 * Holds the parameters of one GA4 data request as read-only properties set once by the
 * constructor. These are the property, the dimension and metric names, the date range, a segment,
 * an optional TopClause, table metadata, and per-column value types and positions. It has no
 * behavior beyond storing them.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.GA4
{
    internal class GA4Query
    {
        /// <summary>
        /// The lists are stored by reference, as given, with no copying or checks.
        /// </summary>
        public GA4Query(string propertyId, IReadOnlyList<string> dimensions, IReadOnlyList<string> metrics, System.DateTime startDate, System.DateTime endDate, string segment, int? topClause, StdfTableMetadata sbdfTableMetadata, IReadOnlyList<DataValueType> dataValueTypes, IReadOnlyList<int> columnPositions)
        {
            PropertyId = propertyId;
            Dimensions = dimensions;
            Metrics = metrics;
            StartDate = startDate;
            EndDate = endDate;
            Segment = segment;
            TopClause = topClause;
            SbdfTableMetadata = sbdfTableMetadata;
            DataValueTypes = dataValueTypes;
            ColumnPositions = columnPositions;
        }

        public string PropertyId { get; }
        public IReadOnlyList<string> Dimensions { get; }
        public IReadOnlyList<string> Metrics { get; }
        public System.DateTime StartDate { get; }
        public System.DateTime EndDate { get; }
        public string Segment { get; }
        public int? TopClause { get; }
        public StdfTableMetadata SbdfTableMetadata { get; }
        public IReadOnlyList<DataValueType> DataValueTypes { get; }
        public IReadOnlyList<int> ColumnPositions { get; }
    }
}
