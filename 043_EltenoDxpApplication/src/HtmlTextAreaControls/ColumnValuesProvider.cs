using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// A value provider used for the data table and data column property controls.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class ColumnValuesProvider : ValueProvider
	{
		/// <summary>
		/// Defines the list of non-inheriting property names for the value provider.
		/// </summary>
		public abstract class PropertyNames : ValueProvider.PropertyNames
		{
			/// <summary>
			/// The name for the property which defines the reference to the data column that contains the values of the provider.
			/// </summary>
			public static readonly PropertyName DataColumnReference = CreatePropertyName("DataColumnReference");

			/// <summary>
			/// The name for the property which defines the search pattern used for selecting the values.
			/// </summary>
			public static readonly PropertyName SearchPattern = CreatePropertyName("SearchPattern");

			/// <summary>
			/// The name of the runtime property containing a snapshot of the column values matching the <see cref="SearchPattern"/>
			/// </summary>
			public static readonly PropertyName ColumnValues = CreatePropertyName("ColumnValues");
		}

		/// <summary>
		/// Holds indices into the column's distinct keys snapshot, not the values themselves; it is
		/// rebuilt rather than persisted.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableIndexSet> valuesIndexSet;

		readonly UndoableProperty<string> searchPattern;
		readonly UndoableCrossReferenceProperty<DataColumn> column;

		private static readonly StatelessDependencyDeclarer ColumnValuesTrigger = ColumnValuesTrigger_;

		private static Trigger ColumnValuesTrigger_(DocumentNode node)
		{
			// Tracks the referenced column and recomputes when its distinct keys change, for
			// example after a data reload.
			var dataColumnTrigger = Trigger.CreateMutablePropertyTrigger<DataColumn>(node,
			                                                                         PropertyNames.DataColumnReference,
			                                                                         dataColumn => Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.DistinctKeys2));
			var searchTrigger = Trigger.CreatePropertyTrigger((DocumentNode)node, PropertyNames.SearchPattern);

			return Trigger.CreateCompositeTrigger(dataColumnTrigger, searchTrigger);
		}

		private static readonly StatelessPropertyComputer<ImmutableIndexSet> ColumnValuesCompute =
			ColumnValuesCompute_;

		/// <summary>
		/// A missing column yields an empty set rather than null, so ValueCount and
		/// GetSelectedValues still work.
		/// </summary>
		private static ImmutableIndexSet ColumnValuesCompute_(DocumentNode node)
		{
			var self = (ColumnValuesProvider)node;
			if (self.DataColumn == null)
			{
				return new ImmutableIndexSet(new IndexSet());
			}
			string pattern = self.SearchPattern;
			pattern = ExpressionParser.FixSearchExpression(pattern);
			// The result is a set of positions in DistinctKeysSnapshot, valid only while that
			// snapshot stays the same.
			IndexSet foundIndices = self.DataColumn.Values.DistinctKeysSnapshot.FindMatching(pattern);
			return new ImmutableIndexSet(foundIndices);
		}

		public ColumnValuesProvider()
		{
			CreateProperty(PropertyNames.DataColumnReference, out column, null);
			CreateProperty(PropertyNames.SearchPattern, out searchPattern, string.Empty);

			InitRuntimeProperties(out valuesIndexSet);
		}

		public ColumnValuesProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.DataColumnReference, out column);
			DeserializeProperty(info, context, PropertyNames.SearchPattern, out searchPattern);

			InitRuntimeProperties(out valuesIndexSet);
		}

		/// <summary>
		/// Determines whether the value provider can be used by the given property control.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				// Columns of continuously streaming tables cannot feed this provider, so it is
				// reported as invalid for them.
				DataTable dataTable = DataColumn?.GetAncestor<DataTable>();
				bool isContinuousStreamingTable = dataTable != null && dataTable.IsContinuousStreaming;

				return base.IsValid && !isContinuousStreamingTable;
			}
		}

		/// <summary>
		/// Gets or sets the reference to the data column whose distinct values will be the values of this provider.
		/// </summary>
		public DataColumn DataColumn
		{
			get { return column.Value; }
			set { column.Value = value; }
		}

		/// <summary>
		/// Gets or sets the search pattern that will determine which of the referenced data column's distinct values that 
		/// are visible in <see cref="Values"/>.
		/// </summary>
		public string SearchPattern
		{
			get { return searchPattern.Value; }
			set { searchPattern.Value = value; }
		}

		/// <summary>
		/// Gets the full collection of available values of this provider, based on the <see cref="DataColumn"/> property.
		/// </summary>
		public override IEnumerable<NameValuePair> Values
		{
			get
			{
				if (DataColumn == null)
				{
					yield break;
				}

				IndexSet indices = valuesIndexSet.Value.IndexSet;

				foreach (KeyValuePair<object, string> keyAndText in
					DataColumn.Values.DistinctKeysSnapshot.GetKeysAndFormattedValues(indices))
				{
					// Display text becomes the name and the raw key becomes the value.
					yield return new NameValuePair(keyAndText.Value, keyAndText.Key);
				}
			}
		}

		/// <summary>
		/// Gets the data property of the property control that owns this provider.
		/// </summary>
		public ManagedDataProperty DataProperty
		{
			get
			{
				return Context.GetAncestor<PropertyControl>().DataProperty;
			}
		}

		/// <summary>
		/// Gets the number of values selectable by the user, based on the value of the <see cref="SearchPattern"/> property.
		/// </summary>
		public int ValueCount
		{
			get
			{
				return valuesIndexSet.Value.IndexSet.Count;
			}
		}

		/// <summary>
		/// Gets a value's formatted text based on its positional index in the <see cref="Values"/> collection.
		/// </summary>
		/// <param name="rowIndex">The positional index of the value.</param>
		public string GetFormattedValue(int rowIndex)
		{
			// NthSmallestIndex is 1-based: row 0 maps to the smallest matching key index, row 2 to
			// the third smallest.
			int keyIndex = valuesIndexSet.Value.IndexSet.NthSmallestIndex(rowIndex + 1);
			return DataColumn.Values.DistinctKeysSnapshot.GetFormattedValue(keyIndex);
		}

		/// <summary>
		/// Determines whether a <see cref="DataType"/> is supported by this provider.
		/// </summary>
		/// <param name="dataType">The data type.</param>
		/// <returns><c>true</c> if the <paramref name="dataType"/> is supported otherwise <c>false</c>.</returns>
		public override bool SupportsDataType(DataType dataType)
		{
			// With no column chosen yet, any data type is accepted.
			return (column.Value == null) || (column.Value.Properties.DataType == dataType);
		}

		/// <summary>
		/// Returns the set of selected data values corresponding to selected indices.
		/// </summary>
		/// <param name="selectedIndices">The indices for the selected values.</param>
		public override List<object> GetSelectedValues(IEnumerable<int> selectedIndices)
		{
			int offset = IncludeNoneAlternative ? 1 : 0;
			var result = new List<object>();
			if (DataColumn == null)
			{
				return result;
			}
			DistinctKeys values = DataColumn.Values.DistinctKeysSnapshot;

			foreach (int selIx in selectedIndices)
			{
				// Shifts past the "none" entry when it is shown; indices outside the matching set
				// are ignored.
				int index = selIx - offset;
				IndexSet indices = valuesIndexSet.Value.IndexSet;
				if (index >= 0 && index < indices.Count)
				{
					int valueIndex = indices.NthSmallestIndex(index + 1);
					result.Add(values.GetKey(valueIndex));
				}
			}
			return result;
		}

		internal override void InternalDeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.InternalDeclareInternalEventHandlers(eventManager);
			// Picks a suitable column again whenever the owning control is bound to a different
			// data property.
			Trigger t2 = Trigger.CreatePropertyTrigger(Context.GetAncestor<PropertyControl>(), PropertyControl.PropertyNames.DataPropertyReference);

			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteWithoutView,
				delegate
				{
					InitializeDataColumn();
				},
				t2);
		}
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, column);
			SerializeProperty(info, context, searchPattern);
		}
		protected override Trigger GetTriggerCore()
		{
			return ColumnValuesTrigger_(this);
		}

		protected override void OnConfigured()
		{
			InitializeDataColumn();
		}

		/// <summary>
		/// Keeps the column compatible with the data property: it is cleared when there is no
		/// property, and otherwise replaced by the first non-hierarchy column of matching type in
		/// the default table.
		/// </summary>
		private void InitializeDataColumn()
		{
			// A column that already has the property's data type is kept as is.
			if (DataColumn == null || DataProperty == null || DataColumn.DataType != DataProperty.Metadata.DataType)
			{
				if (DataColumn != null && DataProperty == null)
				{
					DataColumn = null;
				}
				else if (DataProperty != null)
				{
					DataTable table = Context.GetService<DataManager>().Tables.DefaultTableReference;
					// No column is chosen when there is no default table or it is streaming, so
					// the current reference stays.
					if (table != null && !table.IsContinuousStreaming)
					{
						foreach (DataColumn dataColumn in table.Columns)
						{
							if (dataColumn.Properties.DataType == DataProperty.Metadata.DataType && !dataColumn.IsHierarchyColumn)
							{
								DataColumn = dataColumn;
								return;
							}
						}
					}
				}
			}
		}

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableIndexSet> columnValues)
		{
			CreateRuntimeProperty(PropertyNames.ColumnValues, out columnValues, ColumnValuesTrigger, ColumnValuesCompute);
		}
	}
}
