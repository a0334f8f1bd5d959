using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Import;

namespace Elteno.Dxp.Data.Producers.Visitors
{
	using DataOnDemand=Elteno.Dxp.Data.OnDemand;

	/// <summary>
	/// Traverses a column producer graph to find if a data connection has cached result in its result graph.
	/// </summary>
	internal sealed class CachedDataInConnectionsVisitor : IDataColumnProducerVisitor {

		private readonly bool includeLinkedSources;
		/// <summary>
		/// Maps each connection id to whether it has cached data; a later visit can overwrite an
		/// earlier answer.
		/// </summary>
		private readonly Dictionary<Guid, bool> connectionToHasCachedData;

		/// <summary>
		/// Construct CachedDataInConnectionsVisitor.
		/// </summary>
		/// <param name="includeLinkedSources">If true visitor also checks data in the producer node that is used to link source data in the cache.</param>
		public CachedDataInConnectionsVisitor(bool includeLinkedSources = false) {
			this.includeLinkedSources = includeLinkedSources;
			this.connectionToHasCachedData = new Dictionary<Guid, bool>();
		}

		/// <summary>
		/// The result of the visitor, containing the ids of connections with cached results.
		/// </summary>
		public HashSet<Guid> Result =>
			new HashSet<Guid>(this.connectionToHasCachedData.Where(kvp => kvp.Value).Select(kvp => kvp.Key));
		
		/// <inheritdoc />
		public void Visit(AddColumnsColumnProducer producer) {
			producer.OriginalData.Accept(this);
			producer.AddedData.Accept(this);
		}
		
		/// <inheritdoc />
		public void Visit(AddRowsColumnProducer producer) {
			producer.OriginalData.Accept(this);
			producer.AddedData.Accept(this);
		}
		
		/// <inheritdoc />
		public void Visit(CalculatedColumnProducer producer) {
		}
		
		/// <inheritdoc />
		public void Visit(CalculationColumnProducer producer) {
		}

		/// <inheritdoc />
		public void Visit(ConnectorImportColumnProducer producer) {
			// The first visit marks the connection as cached; later visits keep whatever is
			// already recorded.
			if (!this.connectionToHasCachedData.TryGetValue(producer.DataConnectionReference.Id, out var _)) {
				this.connectionToHasCachedData[producer.DataConnectionReference.Id] = true;
			}
			// No data, or caching set to Linked while linked sources are excluded, marks the
			// connection as uncached; this overrides an earlier true from another producer of the
			// same connection.
			if (!producer.HasData || (producer.CachingBehavior == DataCachingBehavior.Linked && !includeLinkedSources)) {
				this.connectionToHasCachedData[producer.DataConnectionReference.Id] = false;
			}
		}
		
		/// <inheritdoc />
		public void Visit(DataOnDemand.ConnectorInDbDataOnDemandColumnProducer producer) {
			// These columns never have cached data so just mark
			HandleAlwaysNewDataProducer(producer);
		}
			
		/// <inheritdoc />
		public void Visit(DataAccessColumnProducer producer) {
			// These columns never have cached data so just mark
			HandleAlwaysNewDataProducer(producer);
		}

		/// <inheritdoc />
		public void Visit(DataOnDemand.DataOnDemandColumnProducer producer) {
			var connection = producer.DataConnectionReference;
			
			if(connection != null) {
				// Linked sources on data on demand can have cached values on the actually column producer, 
				// so based on include linked sources we mark it.
				this.connectionToHasCachedData[connection.Id] = this.includeLinkedSources && producer.HasData;
			}
		}

		/// <inheritdoc />
		public void Visit(DataTableDataSourceColumnProducer producer) {
		}
		
		/// <inheritdoc />
		public void Visit(DataTransformationColumnProducer producer) {
			// Only the input is walked; the transformation itself holds no connection.
			producer.OriginalData.Accept(this);
		}
		
		/// <inheritdoc />
		public void Visit(DataViewColumnProducer producer) {
		}
		
		/// <inheritdoc />
		public void Visit(ExternalColumnProducer producer) {
		}
		
		/// <inheritdoc />
		public void Visit(FrozenColumnProducer producer) {
		}
		
		/// <inheritdoc />
		public void Visit(HierarchyColumnProducer producer) {
		}
		
		/// <inheritdoc />
		public void Visit(RemoveColumnsColumnProducer producer) {
			// Removing columns still keeps the input producer, so the walk continues into it.
			producer.Producer.Accept(this);
		}
		
		/// <inheritdoc />
		public void Visit(RemoveRowsColumnProducer producer) {
			producer.OriginalData.Accept(this);
		}
		
		/// <inheritdoc />
		public void Visit(SourceColumnProducer producer) {
		}

		/// <summary>
		/// Marks the connection as uncached whatever earlier visits recorded; producers with no
		/// connection are ignored.
		/// </summary>
		private void HandleAlwaysNewDataProducer(DataColumnProducer producer) {
			var connection = producer.DataConnectionReference;
			
			if(connection != null) {	
				this.connectionToHasCachedData[connection.Id] = false;				
			}
		}
		
	}
}
