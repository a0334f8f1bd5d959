/*
 * Holds editable copies of a BigQueryAdapter's settings. LoadCore fills them from an existing
 * adapter, and BuildTypedCore creates a new immutable adapter from the current values.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.BigQuery {
    internal sealed class BigQueryAdapterBuilder : DataAdapterBuilder<BigQueryAdapter> {
        /// <summary>
        /// The empty default matches what the XML constructor uses when the billing id element is
        /// absent.
        /// </summary>
        public string BillingProjectId { get; set; } = string.Empty;
        public bool AddExternalProjects { get; set; }
        /// <summary>
        /// This may stay null, because the adapter constructor turns null into an empty list and
        /// copies any other list.
        /// </summary>
        public IReadOnlyList<string> ExternalProjectIds { get; set; }
        public bool ShowRepeatedColumns { get; set; }
        public bool ListPublicData { get; set; }

        protected override BigQueryAdapter BuildTypedCore() {
             return new BigQueryAdapter(this.BillingProjectId, AddExternalProjects, ExternalProjectIds, ShowRepeatedColumns, ListPublicData);
        }

        protected override void LoadCore(BigQueryAdapter adapter) {
            this.BillingProjectId = adapter.BillingProjectId;
            this.AddExternalProjects = adapter.AddExternalProjects;
            // This assignment shares the adapter's list reference, and BuildTypedCore copies the
            // list again when building.
            this.ExternalProjectIds = adapter.ExternalProjectIds;
            this.ShowRepeatedColumns = adapter.ShowRepeatedColumns;
            this.ListPublicData = adapter.ListPublicData;
        }
    }
}
