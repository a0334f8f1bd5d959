using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Holds the result columns of a <see cref="CalculationColumnProducer"/> together with relevant calculation settings.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class InternalColumnsCalculationResult : CalculationResult<CalculationColumnProducer>
	{
		/// <summary>
		/// Contains the names of properties exposed by <see cref="InternalColumnsCalculationResult"/>.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public new abstract class PropertyNames : CalculationResult<CalculationColumnProducer>.PropertyNames
		{
			/// <summary>
			/// The columns of this columns calculation result.
			/// </summary>
			public static readonly PropertyName Columns = CreatePropertyName("Columns");

			/// <summary>
			/// The data table of the columns of this columns calculation result.
			/// </summary>
			public static readonly PropertyName DataTable = CreatePropertyName("DataTable");
		}

		/// <summary>
		/// The columns of this calculation result in the same order.
		/// </summary>
		public ReadOnlyCollection<DataColumn> Columns
		{
			get { return ColumnsCompute(); }
		}

		/// <summary>
		/// The data table of the columns of this calculation result.
		/// </summary>
		public DataTable DataTable
		{
			get { return DataTableCompute(); }
		}

		#region Runtime properties and triggers
		public InternalColumnsCalculationResult(CalculationResultsIdentifier id, CalculationColumnProducer prod)
			: base(id, prod)
		{
			InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			CreateEventRelay(PropertyNames.Columns, ColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.DataTable, DataTableTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		/// <summary>
		/// Trigger for the DataTable property
		/// </summary>
		private static readonly StatelessDependencyDeclarer DataTableTrigger = DataTableTrigger_;

		/// <summary>
		/// Trigger for the DataTable property
		/// </summary>
		private static Trigger DataTableTrigger_(DocumentNode node)
		{
			var columnsResult = (InternalColumnsCalculationResult) (DocumentNode) node;
			// The data table only changes when the result node reference changes.
			return Trigger.CreatePropertyTrigger(columnsResult, PropertyNames.ResultNodeReference);
		}

		/// <summary>
		/// Property for the DataTable property
		/// </summary>
		private DataTable DataTableCompute()
		{
			// Null when no result exists; otherwise the table that owns the producer.
			return ResultExists ? ResultNodeReference.Context.GetAncestor<DataTable>() : null;
		}

		/// <summary>
		/// Trigger for the Columns property
		/// </summary>
		private static readonly StatelessDependencyDeclarer ColumnsTrigger = ColumnsTrigger_;

		/// <summary>
		/// Trigger for the Columns property
		/// </summary>
		private static Trigger ColumnsTrigger_(DocumentNode node)
		{
			var columnsResult = (InternalColumnsCalculationResult) (DocumentNode) node;
			// A mutable trigger also fires on changes inside the producer that is referenced now,
			// not just when the reference itself is swapped.
			return Trigger.CreateMutablePropertyTrigger(columnsResult,
				PropertyNames.ResultNodeReference, ColumnsReferenceTrigger);
		}

		/// <summary>
		/// Trigger for the result reference property changed
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<CalculationColumnProducer> ColumnsReferenceTrigger =
			ColumnsReferenceTrigger_;

		/// <summary>
		/// Trigger for the result reference property changing
		/// </summary>
		private static Trigger ColumnsReferenceTrigger_(CalculationColumnProducer prod)
		{
            // Column renames and added or removed columns in the producer's table both change the
            // result columns.
            return Trigger.CreatePropertyTrigger(
				prod.DataTable.Columns, DataColumnCollection.PropertyNames.ColumnNames,
													 DataColumnCollection.PropertyNames.Items);
		}

		/// <summary>
		/// Property for the columns
		/// </summary>
		private ReadOnlyCollection<DataColumn> ColumnsCompute()
		{
			using (Timing.BeginBlock("InternalColumnsCalculationResult.ColumnsCompute"))
			{
				ReadOnlyCollection<DataColumn> columns = null;
				if (ResultExists)
				{
					// Each call copies the producer's result columns into a new read-only
					// collection.
					columns = new ReadOnlyCollection<DataColumn>(ResultNodeReference.GetResultColumns());
				}
				else
				{
					// With no result there is an empty collection, never null, so Count and
					// indexing stay safe.
					columns = new ReadOnlyCollection<DataColumn>(new List<DataColumn>());
				}

				return columns;
			}
		}

		#endregion

		#region ISavable members

		protected InternalColumnsCalculationResult(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Runtime relays are not saved, so they must be rebuilt after loading.
			InitRuntimeProperties();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
		#endregion
	}
}
