/*
 * Answers, for each producer type, whether that operation can be edited for one of three edit
 * kinds fixed at construction: Node, DataSource or Transformations. Each Visit overload branches
 * on that kind and defers to the producer's own checks: the connection's IsEditable for Node,
 * HasEditableSettings(false) for DataSource, and mostly refreshability for Transformations.
 * Refreshability is computed in one place, CanProducerBeRefreshed, which several overloads share.
 * Calculated, calculation, data view, frozen, hierarchy, remove-rows and remove-columns producers
 * answer false for every edit kind.
 */
using System.Linq;

using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers.Visitors
{
	/// <summary>
	/// A visitor that determines whether a certain operation is editable when viewed through StructuralOverviewControl or not.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class StructuralOverviewIsEditableVisitor : IDataColumnProducerVisitor<bool>
	{
		/// <summary>
		/// The edit kind being asked about; it never changes after construction, so one instance
		/// answers for a single kind only.
		/// </summary>
		readonly StructuralOverviewEditType editType;

		public StructuralOverviewIsEditableVisitor(StructuralOverviewEditType editType)
		{
			this.editType = editType;
		}

		/// <summary>
		/// Two checks must both pass. The top producer of the owning DataTable first judges whether
		/// the path to this producer can be refreshed. Only for a leaf producer is
		/// IsRefreshable(false) then also required, so a non-leaf result rests on the table check
		/// alone.
		/// </summary>
		private static bool CanProducerBeRefreshed(DataColumnProducer producer)
		{
			bool canBeRefreshed = producer.Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(producer);

			if (canBeRefreshed && producer.IsLeafProducer)
			{
				//check refreshability off. this means unable to refresh e.g. addrows/cols operations, joins, importcolumns
				canBeRefreshed = producer.IsRefreshable(false);
			}
			return canBeRefreshed;
		}

		public bool Visit(AddColumnsColumnProducer producer)
		{
			// Add-columns operations are editable only as a Node, and never as DataSource or
			// Transformations.
			if (editType != StructuralOverviewEditType.Node)
			{
				return false;
			}
			// This rejects the edit before refreshability is checked, so automatic matching wins
			// even on a refreshable path.
			if (producer.Settings.PerformAutomaticMatch)
			{
				// the "Match Columns" checkbox is/will be checked
				return false;
			}
			return CanProducerBeRefreshed(producer);
		}

		public bool Visit(AddRowsColumnProducer producer)
		{
			if (editType != StructuralOverviewEditType.Node)
			{
				return false;
			}
			return CanProducerBeRefreshed(producer);
		}

		public bool Visit(CalculatedColumnProducer producer)
		{
			return false;
		}

		public bool Visit(CalculationColumnProducer producer)
		{
			return false;
		}

		public bool Visit(ConnectorImportColumnProducer producer)
		{
			// Node asks the connection reference, passing the virtual join view id. DataSource
			// asks the producer's settings. Only Transformations looks at refreshability, and any
			// other kind yields false.
			if (editType == StructuralOverviewEditType.Node)
			{
				return producer.DataConnectionReference.IsEditable(producer, producer.VirtualJoinViewId);
			}
			if (editType == StructuralOverviewEditType.DataSource)
			{
				return producer.HasEditableSettings(false);
			}

			return editType == StructuralOverviewEditType.Transformations && CanProducerBeRefreshed(producer);
		}

		public bool Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			if (editType == StructuralOverviewEditType.Node)
			{
				return producer.DataConnectionReference.IsEditable(producer, producer.VirtualJoinViewId);
			}

			// Unlike ConnectorImportColumnProducer, this type is never editable as
			// Transformations.
			return editType == StructuralOverviewEditType.DataSource && producer.HasEditableSettings(false);
		}

		public bool Visit(DataAccessColumnProducer producer)
		{
			if (editType == StructuralOverviewEditType.Node)
			{
				return producer.DataConnectionReference.IsEditable(producer, producer.VirtualJoinViewId);
			}

			return editType == StructuralOverviewEditType.DataSource && producer.HasEditableSettings(false);
		}

		public bool Visit(DataOnDemandColumnProducer producer)
		{
			if (editType == StructuralOverviewEditType.Node)
			{
				var connectorImportDataOnDemandImpl = producer.ConnectorImportDataOnDemand;
				// If there is no connector import, or it has no connection, Node falls through to
				// the final false instead of throwing.
				if (connectorImportDataOnDemandImpl != null && connectorImportDataOnDemandImpl.DataConnection != null)
				{
					return connectorImportDataOnDemandImpl.DataConnection.IsEditable(producer, connectorImportDataOnDemandImpl.VirtualJoinViewId);
				}
			}
			else
			{
				if (editType == StructuralOverviewEditType.Transformations)
				{
					return CanProducerBeRefreshed(producer);
				}
				if (editType == StructuralOverviewEditType.DataSource)
				{
					return producer.HasEditableSettings(false);
				}
			}

			return false;
		}

		public bool Visit(DataTableDataSourceColumnProducer producer)
		{
			// The refresh check runs before the switch for every edit kind, including Node, which
			// then returns false anyway.
			if (!CanProducerBeRefreshed(producer))
			{
				return false;
			}
			switch (editType)
			{
				case StructuralOverviewEditType.DataSource:
				case StructuralOverviewEditType.Transformations:
					return true;
				case StructuralOverviewEditType.Node:
				default:
					return false;
			}
		}

		public bool Visit(DataTransformationColumnProducer producer)
		{
			if (editType != StructuralOverviewEditType.Transformations)
			{
				return false;
			}
			if (!CanProducerBeRefreshed(producer))
			{
				return false;
			}
			// Even on a refreshable path, an empty transformation list gives false, because there
			// is nothing to edit.
			return producer.ImmutableTransformations.Any();
		}

		public bool Visit(DataViewColumnProducer producer)
		{
			return false;
		}

		public bool Visit(ExternalColumnProducer producer)
		{
			if (editType == StructuralOverviewEditType.Transformations)
			{
				// Whether transformations can be edited is left to a DataFunctionOperation built
				// around this producer. Node and DataSource always give false here.
				var replaceTransformationsOperation = new DataFunctionOperation(producer);
				return replaceTransformationsOperation.CanReplaceTransformations();
			}
			return false;
		}

		public bool Visit(FrozenColumnProducer producer)
		{
			return false;
		}

		public bool Visit(HierarchyColumnProducer producer)
		{
			return false;
		}

		public bool Visit(RemoveColumnsColumnProducer producer)
		{
			return false;
		}

		public bool Visit(RemoveRowsColumnProducer producer)
		{
			return false;
		}

		public bool Visit(SourceColumnProducer producer)
		{
			// Source producers are never editable as a Node.
			if (editType == StructuralOverviewEditType.Transformations)
			{
				return CanProducerBeRefreshed(producer);
			}
			if (editType == StructuralOverviewEditType.DataSource)
			{
				return producer.HasEditableSettings(false);
			}

			return false;
		}
	}
}
