/*
 * Holds the settings of one Google Analytics data request: the view id, the dimension and metric
 * names, start and end dates, a segment, an optional top count, the Stdf table metadata, and
 * per-column value types and positions. Every value is set once through the constructor into a
 * readonly field and exposed through a matching getter. The lists are stored as passed, and
 * nothing is validated.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    internal class GoogleAnalyticsQuery
    {
        private readonly string viewId;
        private readonly IReadOnlyList<string> dimensions;
        private readonly IReadOnlyList<string> metrics;
        private readonly DateTime startDate;
        private readonly DateTime endDate;
        private readonly string segment;
        /// <summary>
        /// Nullable, so a query may carry no top count at all.
        /// </summary>
        private readonly int? topClause;
        private readonly StdfTableMetadata sbdfTableMetadata;
        /// <summary>
        /// Value types and column positions come from the caller as two separate lists; this class
        /// does not relate them to the dimensions or metrics.
        /// </summary>
        private readonly IReadOnlyList<DataValueType> dataValueTypes;
        private readonly IReadOnlyList<int> columnPositions; 

        public GoogleAnalyticsQuery(string viewId, IReadOnlyList<string> dimensions, IReadOnlyList<string> metrics, DateTime startDate, DateTime endDate, string segment, int? topClause, StdfTableMetadata sbdfTableMetadata, IReadOnlyList<DataValueType> dataValueTypes, IReadOnlyList<int> columnPositions)
        {
            this.viewId = viewId;
            this.dimensions = dimensions;
            this.metrics = metrics;
            this.startDate = startDate;
            this.endDate = endDate;
            this.segment = segment;
            this.topClause = topClause;
            this.sbdfTableMetadata = sbdfTableMetadata;
            this.dataValueTypes = dataValueTypes;
            this.columnPositions = columnPositions;
        }

        public string ViewId => this.viewId;
        public IReadOnlyList<string> Dimensions => this.dimensions;
        public IReadOnlyList<string> Metrics => this.metrics;
        public DateTime StartDate => this.startDate;
        public DateTime EndDate => this.endDate;
        public string Segment => this.segment;
        public int? TopClause => this.topClause;
        public StdfTableMetadata SbdfTableMetadata => this.sbdfTableMetadata;
        public IReadOnlyList<DataValueType> DataValueTypes => this.dataValueTypes;
        public IReadOnlyList<int> ColumnPositions => this.columnPositions;
    }
}
