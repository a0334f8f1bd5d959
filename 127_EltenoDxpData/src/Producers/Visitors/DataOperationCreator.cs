/*
 * Maps each kind of column producer to a new DataOperation that wraps it, through one Visit
 * overload per producer type. Only the producer passed to Accept is turned into an operation;
 * inputs such as OriginalData are not visited. Calculated, DataView and Hierarchy producers have
 * no operation and throw, and a data-on-demand producer picks its operation from the runtime type
 * of its NeedsRefreshComputer.
 */
using System;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers.Visitors {
	/// <summary>
	/// This class is used to create new DataOperation objects based on the structure of the underlying DataFlow.
	/// </summary>
	internal class DataOperationCreator : IDataColumnProducerVisitor<DataOperation>
	{
		public DataOperation Visit(AddColumnsColumnProducer producer)
		{
			return new AddColumnsOperation(producer);
		}

		public DataOperation Visit(AddRowsColumnProducer producer)
		{
			return new AddRowsOperation(producer);
		}

		public DataOperation Visit(CalculatedColumnProducer producer)
		{
			// Callers must not ask for an operation on this producer kind; the same
			// InvalidOperationException is thrown for DataView and Hierarchy producers.
			throw new InvalidOperationException("Not supported.");
		}

		public DataOperation Visit(CalculationColumnProducer producer)
		{
			return new CalculationOperation(producer);
		}

		public DataOperation Visit(ConnectorImportColumnProducer producer)
		{
			return new DataConnectionOperation(producer);
		}

		public DataOperation Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			return new DataConnectionOnDemandOperation(producer);
		}

		/// <summary>
		/// Data access producers get the same DataConnectionOperation type as connector import
		/// producers.
		/// </summary>
		public DataOperation Visit(DataAccessColumnProducer producer)
		{
			return new DataConnectionOperation(producer);
		}

        public DataOperation Visit(DataOnDemandColumnProducer producer)
        {
			// For example, a NeedsRefreshComputer that is a ConnectorImportDataOnDemandImpl gives
			// a DataConnectionOnDemandOperation, and an InformationLinkDataOnDemandImpl gives an
			// InformationLinkOnDemandOperation.
			if (producer.NeedsRefreshComputer is ConnectorImportDataOnDemandImpl)
				return new DataConnectionOnDemandOperation(producer);
			if (producer.NeedsRefreshComputer is InformationLinkDataOnDemandImpl)
				return new InformationLinkOnDemandOperation(producer);
			// Any other NeedsRefreshComputer, including null, reaches this throw.
			throw new NotImplementedException();
        }

		public DataOperation Visit(DataTableDataSourceColumnProducer producer)
		{
			return new DataTableDataSourceOperation(producer);
		}

		public DataOperation Visit(DataTransformationColumnProducer producer)
		{
			return new DataTransformationsOperation(producer);
		}

		public DataOperation Visit(DataViewColumnProducer producer)
		{
			throw new InvalidOperationException("Not supported.");
		}

		public DataOperation Visit(ExternalColumnProducer producer)
		{
			return new DataFunctionOperation(producer);
		}

		public DataOperation Visit(FrozenColumnProducer producer)
		{
			return new FreezeColumnOperation(producer);
		}

		public DataOperation Visit(HierarchyColumnProducer producer)
		{
			throw new InvalidOperationException("Not supported.");
		}

		public DataOperation Visit(RemoveColumnsColumnProducer producer)
		{
			return new RemoveColumnsOperation(producer);
		}

		public DataOperation Visit(RemoveRowsColumnProducer producer)
		{
			return new RemoveRowsOperation(producer);
		}

		public DataOperation Visit(SourceColumnProducer producer)
		{
			// A plain source producer gives a DataSourceOperation, while the DataTableDataSource
			// variant has its own DataTableDataSourceOperation.
			return new DataSourceOperation(producer);
		}
	}

}
