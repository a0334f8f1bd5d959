/*
 * Picks the three localized strings used when an operation is removed from the structural
 * overview: a progress description, an error dialog message and a delete-confirmation message.
 * Operations that add or remove rows or columns, and transformation operations, map straight to
 * their own resource triple. Source producers go through GetSourceResources, which runs
 * StructuralOverviewRemoveProducerVisitor.RemoveSourceVisitor from the table's top producer to
 * find the add-rows or add-columns operation whose branch holds the source. The strings then
 * depend on whether that source sits in the added branch or in the original data. Calculated,
 * in-db on-demand, data access, data view, frozen and hierarchy producers throw instead of
 * returning strings.
 */
using System;

using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Producers.Visitors
{
	internal sealed class StructuralOverviewRemoveProducerResourcesFinder :
		IDataColumnProducerVisitor<StructuralOverviewRemoveProducerResourcesFinder.ProducerResources>
	{
		/// <summary>
		/// An immutable triple: the setters are private and are assigned only in the constructor.
		/// </summary>
		internal class ProducerResources
		{
			public ProducerResources(string progressDescription, string errorDialogMessage, string deleteDialogMessage)
			{
				ProgressDescription = progressDescription;
				ErrorDialogMessage = errorDialogMessage;
				DeleteDialogMessage = deleteDialogMessage;
			}

			internal string ProgressDescription
			{
				get;
				private set;
			}
			internal string ErrorDialogMessage
			{
				get;
				private set;
			}
			internal string DeleteDialogMessage
			{
				get;
				private set;
			}
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(AddColumnsColumnProducer producer)
		{
			return new StructuralOverviewRemoveProducerResourcesFinder.ProducerResources(
				Resources.RemoveAddColumnsProgressDescription,
				Resources.RemoveAddColumnsErrorDialogMessage,
				Resources.RemoveAddColumnsDeleteDialogMessage);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(AddRowsColumnProducer producer)
		{
			return new StructuralOverviewRemoveProducerResourcesFinder.ProducerResources(
				Resources.RemoveAddRowsProgressDescription,
				Resources.RemoveAddRowsErrorDialogMessage, Resources.RemoveAddRowsDeleteDialogMessage);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(CalculatedColumnProducer producer)
		{
			// No removal strings exist for this producer type, so asking for them throws
			// NotSupportedException, as it does for several other types below.
			throw new NotSupportedException();
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(CalculationColumnProducer producer)
		{
			return GetSourceResources(producer);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(ConnectorImportColumnProducer producer)
		{
			return GetSourceResources(producer);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			throw new NotSupportedException();
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(DataAccessColumnProducer producer)
		{
			throw new NotSupportedException();
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(DataOnDemandColumnProducer producer)
		{
			return GetSourceResources(producer);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(DataTableDataSourceColumnProducer producer)
		{
			return GetSourceResources(producer);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(DataTransformationColumnProducer producer)
		{
			return new StructuralOverviewRemoveProducerResourcesFinder.ProducerResources(
				Resources.RemoveTransformationsProgressDescription,
				Resources.RemoveTransformationsErrorDialogMessage,
				Resources.RemoveTransformationsDeleteDialogMessage);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(DataViewColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("Did not expect old data views");
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(ExternalColumnProducer producer)
		{
			return GetSourceResources(producer);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(FrozenColumnProducer producer)
		{
			throw new NotSupportedException();
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(HierarchyColumnProducer producer)
		{
			throw new NotSupportedException();
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(RemoveColumnsColumnProducer producer)
		{
			return new StructuralOverviewRemoveProducerResourcesFinder.ProducerResources(
				Resources.RemoveRemoveColumnsProgressDescription,
				Resources.RemoveRemoveColumnsErrorDialogMessage, Resources.RemoveRemoveColumnsDeleteDialogMessage);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(RemoveRowsColumnProducer producer)
		{
			return new StructuralOverviewRemoveProducerResourcesFinder.ProducerResources(
				Resources.RemoveRemoveRowsProgressDescription,
				Resources.RemoveRemoveRowsErrorDialogMessage, Resources.RemoveRemoveRowsDeleteDialogMessage);
		}

		public StructuralOverviewRemoveProducerResourcesFinder.ProducerResources Visit(SourceColumnProducer producer)
		{
			return GetSourceResources(producer);
		}

		private StructuralOverviewRemoveProducerResourcesFinder.ProducerResources GetSourceResources(
			DataColumnProducer sourceProducer)
		{
			// Only a leaf producer can be located by RemoveSourceVisitor, whose constructor
			// performs the same check.
			Robustness.Validate(sourceProducer.IsLeafProducer, "The producer must be a leaf producer");

			var visitor = new StructuralOverviewRemoveProducerVisitor.RemoveSourceVisitor(sourceProducer);
			// The visitor walks down from the table's top producer and overwrites its properties
			// at each add-rows or add-columns operation on the way. It therefore ends describing
			// the deepest such operation above the source and which branch of it is dropped.
			sourceProducer.Context.GetAncestor<DataTable>().Producer.Accept(visitor);

			if (visitor.ProducerToRemove is AddRowsColumnProducer producer)
			{
				// If the dropped branch is the added data, removing the source amounts to removing
				// that add-rows operation, so that operation's strings are reused.
				if (visitor.ChildToRemove == producer.AddedData)
				{
					return Visit(producer);
				}
			}
			else
			{
				var addColumnsProducer = visitor.ProducerToRemove as AddColumnsColumnProducer;
				// Any result that is not add-rows must be add-columns. A table with no add
				// operation above the source leaves ProducerToRemove null and fails this check.
				Robustness.Validate(addColumnsProducer != null, "The producer to remove should be an AddColumnsColumnProducer");
				if (visitor.ChildToRemove == addColumnsProducer.AddedData)
				{
					return Visit(addColumnsProducer);
				}
			}
			// The source was in the original-data branch. For example, in AddRows(Original=S1,
			// Added=S2), removing S2 yields the add-rows strings, while removing S1 reaches this
			// line and yields the first-data-source strings.
			return new StructuralOverviewRemoveProducerResourcesFinder.ProducerResources(
				Resources.RemoveFirstDataSourceProgressDescription,
				Resources.RemoveFirstDataSourceErrorDialogMessage, Resources.RemoveFirstDataSourceDeleteDialogMessage);
		}
	}
}
