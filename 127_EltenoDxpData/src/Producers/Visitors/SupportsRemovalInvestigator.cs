/*
 * Returns null when the visited operation can be removed, and otherwise the reason it cannot. Row,
 * column and transformation operations are judged by whether their path in the table can be
 * refreshed. Sources, and add operations through the single source in their added branch, go
 * through CanSourceBeRemoved. That check also requires the table to contain at least one add-rows
 * or add-columns operation. Frozen, in-db on-demand and data access producers get a fixed refusal,
 * and calculated, hierarchy and data view producers throw.
 */
using System.Linq;

using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Producers.Visitors
{
	/// <summary>
	/// Visitor that determines if it is possible to remove an operation.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SupportsRemovalInvestigator : IDataColumnProducerVisitor<string>
	{
		public string Visit(AddColumnsColumnProducer producer)
		{
			// Removing an add operation is judged as removing the source it brings in. For
			// AddedData = Transformation(S2), the leaves are [S2], so the answer is
			// CanSourceBeRemoved(S2). An added branch with two leaves fails the check below.
			var sources = producer.AddedData.AllProducersInTree.Where(p => p.IsLeafProducer).ToList();
			Robustness.Validate(sources.Count == 1, "There should be only one source");
			return CanSourceBeRemoved(sources[0]);
		}

		public string Visit(AddRowsColumnProducer producer)
		{
			var sources = producer.AddedData.AllProducersInTree.Where(p => p.IsLeafProducer).ToList();
			Robustness.Validate(sources.Count == 1, "There should be only one source");
			return CanSourceBeRemoved(sources[0]);
		}

		public string Visit(CalculatedColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should only be used on table defining producers.");
		}

		public string Visit(CalculationColumnProducer producer)
		{
			return CanSourceBeRemoved(producer);
		}

		public string Visit(ConnectorImportColumnProducer producer)
		{
			return CanSourceBeRemoved(producer);
		}

		public string Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			return Localization.FormatInvariant("Cannot remove a DataConnectionOnDemandOperation used in an external DataTable.");
		}

		public string Visit(DataAccessColumnProducer producer)
		{
			return Localization.FormatInvariant("Cannot remove a DataConnectionOperation used in an external DataTable.");
		}

		public string Visit(DataOnDemandColumnProducer producer)
		{
			return CanSourceBeRemoved(producer);
		}

		public string Visit(DataTableDataSourceColumnProducer producer)
		{
			return CanSourceBeRemoved(producer);
		}

		public string Visit(DataTransformationColumnProducer producer)
		{
			// The reason string comes from DataOperation so that the message matches the one used
			// elsewhere for non-refreshable paths.
			if (!IsRefreshable(producer))
			{
				return DataOperation.CanProducerPathBeRefreshedExceptionMessage;
			}
			return null;
		}

		public string Visit(DataViewColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("Did not expect old data views");
		}

		public string Visit(ExternalColumnProducer producer)
		{
			return CanSourceBeRemoved(producer);
		}

		public string Visit(FrozenColumnProducer producer)
		{
			return Localization.FormatInvariant("Cannot remove a FreezeColumnOperation.");
		}

		public string Visit(HierarchyColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should only be used on table defining producers.");
		}

		public string Visit(RemoveColumnsColumnProducer producer)
		{
			if (!IsRefreshable(producer))
			{
				return DataOperation.CanProducerPathBeRefreshedExceptionMessage;
			}
			return null;
		}

		public string Visit(RemoveRowsColumnProducer producer)
		{
			if (!IsRefreshable(producer))
			{
				return DataOperation.CanProducerPathBeRefreshedExceptionMessage;
			}
			return null;
		}

		public string Visit(SourceColumnProducer producer)
		{
			return CanSourceBeRemoved(producer);
		}

		private static bool IsRefreshable(DataColumnProducer producer)
		{
			return producer.Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(producer);
		}

		private static string CanSourceBeRemoved(DataColumnProducer producer)
		{
			Robustness.Validate(producer.IsLeafProducer, "The producer should be a source");
			// This checks the whole table's Producers for any add-rows or add-columns operation,
			// not only those above this source. A table with a single source and no union cannot
			// lose that source.
			if (producer.Context.GetAncestor<DataTable>().Producers.Any(p => p is AddRowsColumnProducer || p is AddColumnsColumnProducer))
			{
				// The source's path must also be refreshable before it can be removed.
				if (!IsRefreshable(producer))
				{
					return DataOperation.CanProducerPathBeRefreshedExceptionMessage;
				}
				return null;
			}
			else
			{
				return "Cannot remove a source DataOperation if there are no other sources.";
			}
		}
	}
}
