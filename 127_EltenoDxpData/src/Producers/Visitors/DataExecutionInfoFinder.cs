/*
 * Looks up the execution info recorded for one transformation id on a single column producer. It
 * uses a visitor: an abstract base answers null for every producer kind, and a subclass overrides
 * only the kinds that carry TransformationNotifications, looking the id up there. The entry point
 * runs the visitor once and turns a null answer into false. Inputs of the producer are never
 * visited, so only the given producer itself is searched.
 */
using System;

namespace Elteno.Dxp.Data.Producers.Visitors {
	using DataOnDemand=Elteno.Dxp.Data.OnDemand;

	/// <summary>
	/// A visitor to find and retrieve data of a data transformation execution event that occurred for a given DataColumnProducer
	/// </summary>
	internal static class DataExecutionInfoFinder {
		/// <summary>
		/// Accept dispatches once to the Visit overload for the producer's runtime type; a missing
		/// id, or a producer kind without an override, leaves executionInfo null and returns false.
		/// </summary>
		internal static bool TryGetTransformationExecutionInfo(DataColumnProducer producer, Guid transformationId, out DataExecutionInfo executionInfo) {
			var visitor = new TransformationExecutionInfoFinder(transformationId);
			executionInfo = producer.Accept(visitor);
			return executionInfo != null;
		}

		/// <summary>
		/// Holds the id being searched for; each override checks the producer's
		/// TransformationNotifications with TryGetValue and returns null on a miss instead of
		/// throwing.
		/// </summary>
		private class TransformationExecutionInfoFinder : Finder {
			private readonly Guid transformationId;

			internal TransformationExecutionInfoFinder(Guid transformationId) {
				this.transformationId = transformationId;
			}

			/// <summary>
			/// Only the producer's own notifications are checked; OriginalData is not followed, so
			/// an id recorded further up the graph is not found from here.
			/// </summary>
			public override DataExecutionInfo Visit(DataTransformationColumnProducer producer) {
				if (producer.TransformationNotifications.TryGetValue(this.transformationId, out DataExecutionInfo info))
					return info;
				return null;
			}

			public override DataExecutionInfo Visit(ExternalColumnProducer producer) {
				if (producer.TransformationNotifications.TryGetValue(this.transformationId, out DataExecutionInfo info))
					return info;
				return null;
			}

			public override DataExecutionInfo Visit(DataOnDemand.DataOnDemandColumnProducer producer) {
				if (producer.TransformationNotifications.TryGetValue(this.transformationId, out DataExecutionInfo info))
					return info;
				return null;
			}

			public override DataExecutionInfo Visit(SourceColumnProducer producer) {
				if (producer.TransformationNotifications.TryGetValue(this.transformationId, out DataExecutionInfo info))
					return info;
				return null;
			}

			public override DataExecutionInfo Visit(ConnectorImportColumnProducer producer) {
				if (producer.TransformationNotifications.TryGetValue(this.transformationId, out DataExecutionInfo info))
					return info;
				return null;
			}

			public override DataExecutionInfo Visit(DataTableDataSourceColumnProducer producer) {
				if (producer.TransformationNotifications.TryGetValue(this.transformationId, out DataExecutionInfo info))
					return info;
				return null;
			}
		}

		/// <summary>
		/// Default answer for every producer kind is null, so a kind not overridden in the subclass
		/// always yields "not found". A new producer kind added to the visitor interface needs a
		/// method here too.
		/// </summary>
		private abstract class Finder : IDataColumnProducerVisitor<DataExecutionInfo> {
			public virtual DataExecutionInfo Visit(AddColumnsColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(AddRowsColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(CalculatedColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(CalculationColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(ConnectorImportColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(DataOnDemand.ConnectorInDbDataOnDemandColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(DataAccessColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(DataOnDemand.DataOnDemandColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(DataTableDataSourceColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(DataTransformationColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(DataViewColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(ExternalColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(FrozenColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(HierarchyColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(RemoveColumnsColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(RemoveRowsColumnProducer producer) {
				return null;
			}

			public virtual DataExecutionInfo Visit(SourceColumnProducer producer) {
				return null;
			}
		}
	}
}
