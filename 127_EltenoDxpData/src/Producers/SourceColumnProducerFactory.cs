/*
 * Picks the SourceColumnProducer class to build for a source: a flow whose DataSource is a
 * DataTableDataSource gets a DataTableDataSourceColumnProducer, and any other flow gets a plain
 * SourceColumnProducer.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers
{
	using EltenoImport=Elteno.Dxp.Data.Import;

	/// <summary>
	/// Create SourceColumnProducer instances of the appropriate type.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class SourceColumnProducerFactory {

		[DoNotUseOutsideAssembly]
		internal static SourceColumnProducer Create(DataFlow dataFlow, string initialProducerKey, List<DataExecutionInfo> initialTransformationNotifications)
		{
			// The test is on the flow's DataSource, not on the flow, and the cast gives both
			// branches the common SourceColumnProducer type.
			return dataFlow.DataSource is EltenoImport.DataTableDataSource
				? (SourceColumnProducer) new DataTableDataSourceColumnProducer(
                    dataFlow,
					initialProducerKey,
					initialTransformationNotifications
				)
                : new SourceColumnProducer(
                    dataFlow,
					initialProducerKey,
					initialTransformationNotifications
				);
		}

        [DoNotUseOutsideAssembly]
        internal static SourceColumnProducer Create(DataSource dataSource)
        {
			// An existing DataFlow is reused as is, with a null key and null notifications, rather
			// than wrapped in a new flow.
			if (dataSource is DataFlow dataFlow) return Create(dataFlow, null, null);
			if (dataSource is EltenoImport.DataTableDataSource dataTableDataSource)
				return new DataTableDataSourceColumnProducer(new DataFlow(dataTableDataSource));

            // Any other source is wrapped in a new DataFlow.
            return new SourceColumnProducer(new DataFlow(dataSource));
        }
	}
}
