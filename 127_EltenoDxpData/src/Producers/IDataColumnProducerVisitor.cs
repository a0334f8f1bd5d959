/*
 * Declares two visitor interfaces over the column producer types. One returns nothing and the
 * other returns T, and both have an overload for the same seventeen producer classes. The static
 * type of the producer passed in selects the overload, so each producer kind gets its own handling
 * without type checks.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers {
	/// <summary>
	/// Premade visitor interface for implementing visitation pattern
	/// </summary>
	internal interface IDataColumnProducerVisitor {
		void Visit(AddColumnsColumnProducer producer);

		void Visit(AddRowsColumnProducer producer);

		void Visit(CalculatedColumnProducer producer);

		/// <summary>
		/// Calculated and calculation producers are distinct types, each with its own overload.
		/// </summary>
		void Visit(CalculationColumnProducer producer);

		void Visit(ConnectorImportColumnProducer producer);

		/// <summary>
		/// Both on-demand producers sit in the OnDemand namespace, hence the qualified names here
		/// and below.
		/// </summary>
		void Visit(OnDemand.ConnectorInDbDataOnDemandColumnProducer producer);

		void Visit(DataAccessColumnProducer producer);

		void Visit(OnDemand.DataOnDemandColumnProducer producer);

		void Visit(DataTableDataSourceColumnProducer producer);

		void Visit(DataTransformationColumnProducer producer);

		void Visit(DataViewColumnProducer producer);

		void Visit(ExternalColumnProducer producer);

		void Visit(FrozenColumnProducer producer);

		void Visit(HierarchyColumnProducer producer);

		void Visit(RemoveColumnsColumnProducer producer);

		void Visit(RemoveRowsColumnProducer producer);

		void Visit(SourceColumnProducer producer);
	}

	/// <summary>
	/// Premade visitor interface for implementing visitation pattern
	/// </summary>
	internal interface IDataColumnProducerVisitor<T> {
		/// <summary>
		/// This generic form matches the void form overload for overload, so a new producer type
		/// needs an overload in both interfaces.
		/// </summary>
		T Visit(AddColumnsColumnProducer producer);

		T Visit(AddRowsColumnProducer producer);

		T Visit(CalculatedColumnProducer producer);

		T Visit(CalculationColumnProducer producer);

		T Visit(ConnectorImportColumnProducer producer);

		T Visit(OnDemand.ConnectorInDbDataOnDemandColumnProducer producer);

		T Visit(DataAccessColumnProducer producer);

		T Visit(OnDemand.DataOnDemandColumnProducer producer);

		T Visit(DataTableDataSourceColumnProducer producer);

		T Visit(DataTransformationColumnProducer producer);

		T Visit(DataViewColumnProducer producer);

		T Visit(ExternalColumnProducer producer);

		T Visit(FrozenColumnProducer producer);

		T Visit(HierarchyColumnProducer producer);

		T Visit(RemoveColumnsColumnProducer producer);

		T Visit(RemoveRowsColumnProducer producer);

		T Visit(SourceColumnProducer producer);
	}
}
