using System.Collections.Generic;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Helper class to find the data functions a column depends on
	/// </summary>
	class DataFunctionFinder : IDataColumnProducerVisitor
	{
		/// <summary>
		/// Reference equality, so two distinct data functions that compare equal are both kept.
		/// </summary>
		private readonly HashSet<DataFunction> dataFunctions = new HashSet<DataFunction>(ReferenceEqualityComparer<DataFunction>.Default);

		public List<DataFunction> FoundDataFunctions
		{
			// A new list on each get, so callers cannot change the internal set.
			get { return new List<DataFunction>(dataFunctions); }
		}

		public void Visit(AddColumnsColumnProducer producer)
		{
			producer.OriginalData.Accept(this);
			// Both inputs of the join can depend on data functions, so both are visited.
			producer.AddedData.Accept(this);
		}

		public void Visit(AddRowsColumnProducer producer)
		{
			producer.OriginalData.Accept(this);
			producer.AddedData.Accept(this);
		}

		public void Visit(CalculatedColumnProducer producer)
		{
			// Either is not meaningful for calculated column
		}

		public void Visit(CalculationColumnProducer producer)
		{
			// Either is not meaningful for calculation column
		}

		public void Visit(ConnectorImportColumnProducer producer)
		{
			// Either is not meaningful for connector import column
		}

		public void Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			// Either is not meaningful for connector import column
		}

		public void Visit(DataAccessColumnProducer producer)
		{
			// Either is not meaningful for data access column
		}

		public void Visit(DataOnDemandColumnProducer producer)
		{
			// Either is not meaningful for data access column
		}

		public void Visit(DataTableDataSourceColumnProducer producer)
		{
			// Either is not meaningful for data access column
		}

		public void Visit(DataTransformationColumnProducer producer)
		{
			producer.OriginalData.Accept(this);
		}

		public void Visit(DataViewColumnProducer producer)
		{
		  // Either is not meaningful for data view column
		}

		public void Visit(ExternalColumnProducer producer)
		{
			// Only columns whose refresh is computed by a data function's implementation lead back
			// to a data function.
			var dataFunctionImpl = producer.NeedsRefreshComputer as DataFunctionImpl;
			if (dataFunctionImpl != null)
			{
				var dataFunction = dataFunctionImpl.Context.GetAncestor<DataFunction>();
				// Hidden data functions, and implementations with no DataFunction ancestor, are
				// never reported.
				if(dataFunction != null && dataFunction.Visible)
					dataFunctions.Add(dataFunction);
			}
		}

		public void Visit(FrozenColumnProducer producer)
		{
			// DataFunction has no effect on the frozen column per se
		}

		public void Visit(HierarchyColumnProducer producer)
		{
			// Either is not meaningful for hierarchy column
		}

		public void Visit(RemoveColumnsColumnProducer producer)
		{
			// Recurses into the producer left after the removal, since the remaining columns still
			// depend on it.
			producer.Producer.Accept(this);
		}

		public void Visit(RemoveRowsColumnProducer producer)
		{
			producer.OriginalData.Accept(this);
		}

		/// <summary>
		/// A source column ends the walk, so nothing below it is visited.
		/// </summary>
		public void Visit(SourceColumnProducer producer)
		{
			// Let the data function finder program work its way up the hierarchy
			// This one is OK to be the last item in the list
		}
	}
}
