/*
 * Decides whether a new operation can be inserted after a target producer, reporting rows/columns
 * inserts and transformation inserts separately, along with the last reason for refusing.
 * Investigate is the only way to get an instance: it applies table-wide rules first and, only if
 * none of them decides, walks down from the table's top producer. The walk forwards through
 * single-input operations and through the branch of each add-rows or add-columns operation that
 * holds the target. It stops at the operation directly above the target, where that operation's
 * refreshability decides. Both flags start true and can only be turned off.
 */
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Producers.Visitors
{
	/// <summary>
	/// Visitor that determines if it is possible to insert a new operation after a certain producer or not.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SupportsInsertAfterInvestigator : IDataColumnProducerVisitor
	{
		/// <summary>
		/// The producer after which the insert would happen; the walk searches for it by reference
		/// and with ContainsProducer.
		/// </summary>
		private readonly DataColumnProducer targetProducer;
		/// <summary>
		/// Holds the reason from the most recent Disable call and stays null while nothing has been
		/// disabled.
		/// </summary>
		private string notSupportedReason;
		private bool supportsRowsOrColumns = true;
		private bool supportsTransformations = true;
		private readonly DataTable table;

		internal static SupportsInsertAfterInvestigator Investigate(DataColumnProducer targetProducer)
		{
			var table = targetProducer.Context.GetAncestor<DataTable>();
			var noInvestigator = new SupportsInsertAfterInvestigator(targetProducer, table);
			// The order matters. External tables refuse everything, then inserting after the top
			// producer is allowed even when the table is embedded, and only after that does an
			// embedded top refuse everything.
			if (table.IsExternal)
			{
				noInvestigator.DisableAll("Cannot insert operations in external data tables.");
				return noInvestigator;
			}

			if (targetProducer == table.Producer)
			{
				// Returned without a walk, so both inserts are supported and there is no reason.
				return noInvestigator;
			}
			if (DataOperation.IsTopEmbedded(table.Producer))
			{
				// Embedded table
				noInvestigator.DisableAll(DataOperation.IsTopEmbeddedExceptionMessage);
				return noInvestigator;
			}
			var investigator = new SupportsInsertAfterInvestigator(targetProducer, table);
			table.Producer.Accept(investigator);
			return investigator;
		}

		private SupportsInsertAfterInvestigator(DataColumnProducer targetProducer, DataTable table)
		{
			this.targetProducer = targetProducer;
			this.table = table;
		}

		internal string NotSupportedReason => notSupportedReason;

		internal bool SupportsInsertRowsOrColumns => supportsRowsOrColumns;

		internal bool SupportsInsertTransformations => supportsTransformations;

		public void Visit(AddColumnsColumnProducer producer)
		{
			VisitAddRowsOrColumns(producer, producer.OriginalData, producer.AddedData);
		}

		public void Visit(AddRowsColumnProducer producer)
		{
			VisitAddRowsOrColumns(producer, producer.OriginalData, producer.AddedData);
		}

		private void VisitAddRowsOrColumns(DataColumnProducer producer, DataColumnProducer originalData, DataColumnProducer addedData)
		{
			var containsTargetProducer = addedData.ContainsProducer(targetProducer);
			// Inserting rows or columns inside an added branch is refused, while transformations
			// stay allowed. The flag guard means only the first union that finds the target in its
			// added branch writes this reason; a later DisableAll still overwrites it.
			if (supportsRowsOrColumns && containsTargetProducer)
			{
				DisableRowsAndColumns("Cannot insert rows/columns in the added branch.");
			}
			// The target is a direct branch of this union, so the union is the operation that
			// would sit above the insert, and its refreshability decides. The walk stops here.
			if (originalData == targetProducer || addedData == targetProducer)
			{
				if (!IsRefreshable(producer))
				{
					DisableAll(DataOperation.CanProducerPathBeRefreshedExceptionMessage);
				}
				return;
			}
			// Only the branch holding the target is followed. If the added branch does not contain
			// it, the original branch is assumed to.
			if (containsTargetProducer)
			{
				addedData.Accept(this);
			}
			else
			{
				originalData.Accept(this);
			}
		}

		public void Visit(CalculatedColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should only be used on table defining producers.");
		}

		public void Visit(CalculationColumnProducer producer)
		{
			// Leaves are never visited on a normal walk, because the walk stops at the operation
			// directly above the target. Reaching a leaf means the target was not found, and that
			// throws.
			throw ExceptionHelper.InvalidOperation("The visitor should not visit leaves.");
		}

		public void Visit(ConnectorImportColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should not visit leaves.");
		}

		public void Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should not visit leaves.");
		}

		public void Visit(DataAccessColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should not visit leaves.");
		}

		/// <summary>
		/// The reason is overwritten, so NotSupportedReason always reflects the last refusal.
		/// </summary>
		private void DisableAll(string reason)
		{
			supportsRowsOrColumns = false;
			supportsTransformations = false;
			notSupportedReason = reason;
		}

		private void DisableRowsAndColumns(string reason)
		{
			supportsRowsOrColumns = false;
			notSupportedReason = reason;
		}

		public void Visit(DataOnDemandColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should not visit leaves.");
		}

		public void Visit(DataTableDataSourceColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should not visit leaves.");
		}

		public void Visit(DataTransformationColumnProducer producer)
		{
			VisitOneInputProducer(producer, producer.OriginalData);
		}

		public void Visit(DataViewColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("Did not expect old data views");
		}

		public void Visit(ExternalColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should not visit leaves.");
		}

		public void Visit(FrozenColumnProducer producer)
		{
			// Frozen operations are walked through like other single-input operations, using
			// BaseProducer as their input.
			VisitOneInputProducer(producer, producer.BaseProducer);
		}

		public void Visit(HierarchyColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should only be used on table defining producers.");
		}

		public void Visit(RemoveColumnsColumnProducer producer)
		{
			VisitOneInputProducer(producer, producer.Producer);
		}

		public void Visit(RemoveRowsColumnProducer producer)
		{
			VisitOneInputProducer(producer, producer.OriginalData);
		}

		public void Visit(SourceColumnProducer producer)
		{
			throw ExceptionHelper.InvalidOperation("The visitor should not visit leaves.");
		}

		/// <summary>
		/// Uses the table captured at construction, not a lookup from the producer's own context.
		/// </summary>
		private bool IsRefreshable(DataColumnProducer producer)
		{
			return table.Producer.CanProducerBeRefreshed(producer);
		}

		/// <summary>
		/// If the input is the target, this operation decides by its refreshability; a refreshable
		/// path leaves the flags unchanged. Otherwise the walk continues down the input.
		/// </summary>
		private void VisitOneInputProducer(DataColumnProducer producer, DataColumnProducer input)
		{
			if (targetProducer == input)
			{
				if (!IsRefreshable(producer))
				{
					DisableAll(DataOperation.CanProducerPathBeRefreshedExceptionMessage);
				}
			}
			else
			{
				input.Accept(this);
			}
		}
	}
}
