/*
 * Removes an operation chosen in the structural overview from its owning DataTable through
 * DataTable.Remove. That call takes the operation, the child that takes its place, and the child
 * that is dropped, the same order RemoveSource uses. Operations with a single input hand their
 * input in as the replacement. Removing a source is indirect: the nested RemoveSourceVisitor walks
 * from the table's top producer to the add-rows or add-columns operation directly above the
 * source. That operation is then removed, its other branch kept in its place, and the branch
 * holding the source dropped. The same nested visitor is used by
 * StructuralOverviewRemoveProducerResourcesFinder to choose dialog strings.
 */
using System;

using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Producers.Visitors
{
	/// <summary>
	/// Removes operations when viewed through StructuralOverviewControl.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class StructuralOverviewRemoveProducerVisitor : IDataColumnProducerVisitor
	{
		public void Visit(AddColumnsColumnProducer producer)
		{
			// The original data replaces the add operation and the added branch is dropped.
			producer.Context.GetAncestor<DataTable>().Remove(producer, producer.OriginalData, producer.AddedData);
		}

		public void Visit(AddRowsColumnProducer producer)
		{
			producer.Context.GetAncestor<DataTable>().Remove(producer, producer.OriginalData, producer.AddedData);
		}

		public void Visit(CalculatedColumnProducer producer)
		{
			// Removing this producer type is not implemented and throws, as for the other types
			// below that throw NotImplementedException.
			throw new NotImplementedException();
		}

		public void Visit(CalculationColumnProducer producer)
		{
			RemoveSource(producer);
		}

		public void Visit(ConnectorImportColumnProducer producer)
		{
			RemoveSource(producer);
		}

		public void Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			throw new NotImplementedException();
		}

		public void Visit(DataAccessColumnProducer producer)
		{
			throw new NotImplementedException();
		}

		public void Visit(DataOnDemandColumnProducer producer)
		{
			RemoveSource(producer);
		}

		public void Visit(DataTableDataSourceColumnProducer producer)
		{
			RemoveSource(producer);
		}

		public void Visit(DataTransformationColumnProducer producer)
		{
			// There is no dropped child here: the transformation is simply replaced by its input.
			producer.Context.GetAncestor<DataTable>().Remove(producer, producer.OriginalData, null);
		}
		public void Visit(DataViewColumnProducer producer)
		{
			throw new NotImplementedException();
		}

		public void Visit(ExternalColumnProducer producer)
		{
			RemoveSource(producer);
		}

		public void Visit(FrozenColumnProducer producer)
		{
			throw new NotImplementedException();
		}

		public void Visit(HierarchyColumnProducer producer)
		{
			throw new NotImplementedException();
		}

		public void Visit(RemoveColumnsColumnProducer producer)
		{
			// For remove-columns the input is exposed as Producer rather than OriginalData.
			producer.Context.GetAncestor<DataTable>().Remove(producer, producer.Producer, null);
		}

		public void Visit(RemoveRowsColumnProducer producer)
		{
			producer.Context.GetAncestor<DataTable>().Remove(producer, producer.OriginalData, null);
		}

		public void Visit(SourceColumnProducer producer)
		{
			RemoveSource(producer);
		}

		/// <summary>
		/// The walk must finish before Remove is called, because the three arguments exist only
		/// once the visitor has reached the source.
		/// </summary>
		private static void RemoveSource(DataColumnProducer producer)
		{
			DataTable table = producer.Context.GetAncestor<DataTable>();
			var visitor = new RemoveSourceVisitor(producer);
			table.Producer.Accept(visitor);
			table.Remove(visitor.ProducerToRemove, visitor.ChildToReplaceWith, visitor.ChildToRemove);
		}

		/// <summary>
		/// Visitor that visits all producers from top and down the union inputs and visits inputs to rows/columns operations that
		/// depend on the source to be removed.
		/// ProducerToRemove contains the producer to remove the source from.
		/// ChildToRemove contains the producer that will be removed
		/// ChildToReplaceWith contains the producer that might replace ChildToRemove
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class RemoveSourceVisitor : IDataColumnProducerVisitor
		{
			/// <summary>
			/// The leaf being removed. It is compared by reference at leaves and looked up with
			/// ContainsProducer at add operations.
			/// </summary>
			private readonly DataColumnProducer sourceProducer;

			/// <summary>
			/// Class that visits producers from top down the union structure in search for a source producer
			/// This class uses the passed in sourceProducer to see what producers should be replaced or removed
			/// </summary>
			/// <param name="sourceProducer">The source that should have information about usages in union operations</param>
			public RemoveSourceVisitor(DataColumnProducer sourceProducer)
			{
				Robustness.Validate(sourceProducer.IsLeafProducer, "should be a source producer");
				this.sourceProducer = sourceProducer;
			}

			/// <summary>
			/// The source that should be visited
			/// </summary>
			internal DataColumnProducer ChildToRemove
			{
				get;
				private set;
			}

			/// <summary>
			/// Producer that might possibly replace ChildToRemove
			/// </summary>
			internal DataColumnProducer ChildToReplaceWith
			{
				get;
				private set;
			}

			/// <summary>
			/// Producer to remove source from
			/// </summary>
			internal DataColumnProducer ProducerToRemove
			{
				get;
				private set;
			}

			public void Visit(AddColumnsColumnProducer producer)
			{
				// Each add operation on the path overwrites all three properties, so after the
				// walk they describe the deepest one. For AddRows(Original=AddColumns(Original=S1,
				// Added=S2), Added=S3) and source S2, the result is ProducerToRemove=AddColumns,
				// ChildToReplaceWith=S1, ChildToRemove=S2.
				ProducerToRemove = producer;
				// The original data is tested first, so if both branches contained the source, the
				// original branch would be chosen.
				if (producer.OriginalData.ContainsProducer(sourceProducer))
				{
					ChildToReplaceWith = producer.AddedData;
					ChildToRemove = producer.OriginalData;
					producer.OriginalData.Accept(this);
				}
				else
				{
					// The source must be in one of the two branches; otherwise this check fails.
					Robustness.Validate(producer.AddedData.ContainsProducer(sourceProducer), "Producer should be in added data");
					ChildToReplaceWith = producer.OriginalData;
					ChildToRemove = producer.AddedData;
					producer.AddedData.Accept(this);
				}
			}

			public void Visit(AddRowsColumnProducer producer)
			{
				ProducerToRemove = producer;
				if (producer.OriginalData.ContainsProducer(sourceProducer))
				{
					ChildToReplaceWith = producer.AddedData;
					ChildToRemove = producer.OriginalData;
					producer.OriginalData.Accept(this);
				}
				else
				{
					Robustness.Validate(producer.AddedData.ContainsProducer(sourceProducer), "Producer should be in added data");
					ChildToReplaceWith = producer.OriginalData;
					ChildToRemove = producer.AddedData;
					producer.AddedData.Accept(this);
				}
			}

			public void Visit(DataTransformationColumnProducer producer)
			{
				// Single-input operations record nothing and only pass the walk down to their
				// input.
				producer.OriginalData.Accept(this);
			}

			public void Visit(RemoveColumnsColumnProducer producer)
			{
				producer.Producer.Accept(this);
			}

			public void Visit(RemoveRowsColumnProducer producer)
			{
				producer.OriginalData.Accept(this);
			}

			public void Visit(CalculationColumnProducer producer)
			{
				// Reaching a leaf ends the walk. That leaf must be the source itself, since the
				// walk only descends into branches that contain it.
				Robustness.Validate(sourceProducer == producer, "Should only visit the source producer to remove");
			}

			public void Visit(ConnectorImportColumnProducer producer)
			{
				Robustness.Validate(sourceProducer == producer, "Should only visit the source producer to remove");
			}

			public void Visit(DataOnDemandColumnProducer producer)
			{
				Robustness.Validate(sourceProducer == producer, "Should only visit the source producer to remove");
			}

			public void Visit(DataTableDataSourceColumnProducer producer)
			{
				Robustness.Validate(sourceProducer == producer, "Should only visit the source producer to remove");
			}

			public void Visit(ExternalColumnProducer producer)
			{
				Robustness.Validate(sourceProducer == producer, "Should only visit the source producer to remove");
			}

			public void Visit(SourceColumnProducer producer)
			{
				Robustness.Validate(sourceProducer == producer, "Should only visit the source producer to remove");
			}

			public void Visit(FrozenColumnProducer producer)
			{
				// These producer types are not expected on the path and throw.
				throw new NotImplementedException();
			}

			public void Visit(HierarchyColumnProducer producer)
			{
				throw new NotImplementedException();
			}

			public void Visit(CalculatedColumnProducer producer)
			{
				throw new NotImplementedException();
			}

			public void Visit(DataViewColumnProducer producer)
			{
				throw new NotImplementedException();
			}

			public void Visit(ConnectorInDbDataOnDemandColumnProducer producer)
			{
				throw new NotImplementedException();
			}

			public void Visit(DataAccessColumnProducer producer)
			{
				throw new NotImplementedException();
			}
		}
	}
}
