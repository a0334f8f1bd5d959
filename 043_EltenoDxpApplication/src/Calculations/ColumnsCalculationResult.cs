using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Holds the result columns of a <see cref="CalculationColumnProducer"/> together with relevant calculation settings.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	public sealed class ColumnsCalculationResult : DocumentNode
	{
		/// <summary>
		/// Contains the names of properties exposed by <see cref="ColumnsCalculationResult"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The columns result of this columns calculation result.
			/// </summary>
			internal static readonly PropertyName ColumnsResult = CreatePropertyName("ColumnsResult");
		}

		private readonly UndoableProperty<InternalColumnsCalculationResult> columnsResult;

		/// <summary>
		/// The columns of this calculation result in the same order.
		/// </summary>
		public ReadOnlyCollection<DataColumn> Columns
		{
			[ApiVersion("2.0")]
			get { return ColumnsCompute(); }
		}

		/// <summary>
		/// The data table of the columns of this calculation result.
		/// </summary>
		public DataTable DataTable
		{
			[ApiVersion("2.0")]
			get { return DataTableCompute(); }
		}

		/// <summary>
		/// The mapping from column names to column indices.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<Dictionary<string, int>> nameToColumnIndexMap;

		/// <summary>
		/// Gets the columns from this calculation result corresponding to the column identifier.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataColumn GetColumn(CalculationResultsIdentifier colId)
		{
			// Matches on the column's external id, which the map uses as its key, not on the
			// display name.
			if (!NameToColumnIndexMap.TryGetValue(colId.Name, out int columnIndex))
			{
				// An unknown name returns null rather than throwing, so callers must check for
				// null.
				return null;
			}

			// The map is built from Columns, so the index lines up as long as both come from the
			// same column state.
			return Columns[columnIndex];
		}

		internal InternalColumnsCalculationResult ColumnsResult
		{
			get { return columnsResult.Value; }
		}

		private Dictionary<string, int> NameToColumnIndexMap
		{
			get { return nameToColumnIndexMap.Value; }
		} 

		internal ColumnsCalculationResult(InternalColumnsCalculationResult result)
		{
			CreateProperty(PropertyNames.ColumnsResult, out columnsResult, result);
			// Runtime properties must be created in both constructors, since they are not
			// serialized.
			InitRuntimeProperties(out nameToColumnIndexMap);
		}

		#region Runtime properties and triggers

		private void InitRuntimeProperties(out RuntimeProperty<Dictionary<string, int>> nameToColumnIndexMap)
		{
			// Relays forward change events from the inner result, so listeners here see Columns
			// and DataTable changes.
			CreateEventRelay(PrivatePropertyNames.Columns, ColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PrivatePropertyNames.DataTable, DataTableTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateRuntimeProperty(PrivatePropertyNames.NameToColumnIndexMap, out nameToColumnIndexMap,
				NameToColumnIndexMapTrigger, NameToColumnIndexMapCompute);
		}

		/// <summary>
		/// Trigger for the name to column index map
		/// </summary>
		private static readonly StatelessDependencyDeclarer NameToColumnIndexMapTrigger = NameToColumnIndexMapTrigger_;

		/// <summary>
		/// Trigger for name to column index maps
		/// </summary>
		private static Trigger NameToColumnIndexMapTrigger_(DocumentNode node)
		{
			// The map depends only on Columns, so it is rebuilt whenever the column list changes.
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.Columns);
		}

		/// <summary>
		/// Mapping from column name to column index
		/// </summary>
		private static readonly StatelessPropertyComputer<Dictionary<string, int>> NameToColumnIndexMapCompute = NameToColumnIndexMapCompute_;

		/// <summary>
		/// Mapping from column names to column indices
		/// </summary>
		private static Dictionary<string, int> NameToColumnIndexMapCompute_(DocumentNode node)
		{
			var colsRes = (ColumnsCalculationResult)node;
			var nameToColIndex = new Dictionary<string, int>();

			int nCols = colsRes.Columns.Count;
			for (int i = 0; i < nCols; i++)
			{
				DataColumn column = colsRes.Columns[i];
				// Add throws if two columns share an external id, so each result column needs a
				// distinct id. For example, columns with ids A and B give A→0 and B→1.
				nameToColIndex.Add(column.ExternalId, i);
			}
			return nameToColIndex;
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
			var columnsResult = (ColumnsCalculationResult)(DocumentNode)node;
			// DataTable follows the inner result's DataTable property, not this node's own state.
			return Trigger.CreatePropertyTrigger(columnsResult.ColumnsResult, 
				InternalColumnsCalculationResult.PropertyNames.DataTable);
		}

		/// <summary>
		/// Property for the DataTable property
		/// </summary>
		private DataTable DataTableCompute()
		{
			return ColumnsResult.DataTable;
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
			var columnsResult = (ColumnsCalculationResult)(DocumentNode)node;
			// Columns follows the inner result's Columns property, which in turn follows the
			// producer's table columns.
			return Trigger.CreatePropertyTrigger(columnsResult.ColumnsResult,
				InternalColumnsCalculationResult.PropertyNames.Columns);
		}

		/// <summary>
		/// Property for the columns
		/// </summary>
		private ReadOnlyCollection<DataColumn> ColumnsCompute()
		{
			return ColumnsResult.Columns;
		}

		/// <summary>
		/// Defines runtime properties of <see cref="ColumnsCalculationResult"/>, used internally by Elteno.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The columns of this columns calculation result.
			/// </summary>
			public static readonly PropertyName Columns = CreatePropertyName("Columns");

			/// <summary>
			/// The data table of the columns of this columns calculation result.
			/// </summary>
			public static readonly PropertyName DataTable = CreatePropertyName("DataTable");

			/// <summary>
			/// The mapping from result name to column index.
			/// </summary>
			public static readonly PropertyName NameToColumnIndexMap = CreatePropertyName("NameToColumnIndexMap");
		}

		#endregion

		#region ISavable members

		private ColumnsCalculationResult(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.ColumnsResult, out columnsResult);
			// Runtime properties are rebuilt after loading, since the name map is not saved and is
			// computed again when needed.
			InitRuntimeProperties(out nameToColumnIndexMap);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, columnsResult);
		}

		#endregion
	}
}
