using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.GA4 {
	/// <summary>
	/// Contains information on what capabilities the adapter supports.
	/// </summary>
	internal class GA4Capabilities : DataAdapterCapabilities {
		/// <summary>
		/// Gets an optional boolean value indicating if the adapter supports in database mode.
		/// <c>null</c> means that it is unspecified and will be derived from the other capabilities.
		/// </summary>
		/// <returns>An optional boolean value indicating support for in database mode.</returns>
		protected override bool? GetSupportsInDbCore() {
			// Queries are always run as an import; in-database mode is not offered.
			return false;
		}

		/// <summary>
		/// Gets an optional boolean value indicating if the adapter supports on-demand execution.
		/// <c>null</c> means that it is unspecified and will be derived from the other capabilities.
		/// </summary>
		/// <returns>An optional boolean value indicating support for on-demand execution.</returns>
		protected override bool? GetSupportsOnDemandCore() {
			// On-demand execution is turned off explicitly instead of being derived from the other
			// capabilities.
			return false;
		}

		/// <summary>
		/// Gets an optional boolean value indicating if the adapter supports iterative schema loading.
		/// <c>null</c> means that it is unspecified and will be derived from the other capabilities.
		/// </summary>
		protected override bool? GetSupportsIterativeSchemaLoadingCore() {
			// Schema can be loaded one part at a time instead of all at once.
			return true;
		}

		/// <summary>
		/// Gets an optional boolean value indicating if the adapter supports custom modeling.
		/// <c>null</c> means that it is unspecified and will be derived from the other capabilities.
		/// </summary>
		protected override bool? GetSupportsCustomModelingCore() {
			return true;
		}

		/// <summary>
		/// Gets an optional boolean value indicating if the adapter supports multiple tables per connection.
		/// <c>null</c> means that it is unspecified and will be derived from the other capabilities.
		/// </summary>
		protected override bool? GetSupportsMultipleTablesPerConnectionCore() {
			// Each connection exposes a single table; the formatter reads the property, segment
			// and date range from that one table.
			return false;
		}

		/// <summary>
		/// Gets an optional boolean value indicating if the adapter implements it's own custom query tracker
		/// specialized for the data source it queries rather than returning the generic binding the core Elteno
		/// framework offers. 
		/// </summary>
		/// <returns>An optional boolean value indicating if a custom query tracker is implemented or not.</returns>
		protected override bool? HasCustomQueryTrackerCore() {
			// True because this adapter supplies its own query tracker in place of the framework's
			// generic binding.
			return true;
		}
	}
}
