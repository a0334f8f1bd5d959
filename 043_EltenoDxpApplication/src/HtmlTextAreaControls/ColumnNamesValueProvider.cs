using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// A value provider used for the ColumnNamesControl
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class ColumnNamesValueProvider : ValueProvider
	{
		private readonly UndoableProperty<string> searchPattern;
		private readonly UndoableCrossReferenceProperty<DataTable> columnDataTable;
		private readonly RuntimeProperty<ImmutableList<string>> columnNames;

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ColumnDataTableReference = CreatePropertyName("ColumnDataTableReference");
			public static readonly PropertyName SearchPattern = CreatePropertyName("SearchPattern");
			public static readonly PropertyName ColumnNames = CreatePropertyName("ColumnNames");
		}

		/// <summary>
		/// Declares what the ColumnNames runtime property depends on, so it is recomputed only when
		/// these inputs change.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ColumnsTrigger = ColumnsTrigger_;

		private static Trigger ColumnsTrigger_(DocumentNode node)
		{
			// Follows the referenced table, so replacing the table reference also moves the nested
			// triggers to the new table's column collection.
			var dataTableTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(node,
			                                                                       PrivatePropertyNames.ColumnDataTableReference,
			                                                                       dataTable =>
			                                                                       {
				                                                                       var itemsTrigger = Trigger.CreatePropertyTrigger(dataTable.Columns, DataColumnCollection.PropertyNames.Items);
				                                                                       // Renaming a column or changing its properties must
				                                                                       // refresh the list, not only adding or removing
				                                                                       // columns.
				                                                                       var columnTrigger = Trigger.CreateSubTreeTrigger(dataTable.Columns, typeof(DataColumn), DataColumn.PropertyNames.Name, DataColumn.PropertyNames.Properties);
				                                                                       return Trigger.CreateCompositeTrigger(itemsTrigger, columnTrigger);
			                                                                       });

			var searchPatternTrigger = Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.SearchPattern);

			return Trigger.CreateCompositeTrigger(dataTableTrigger, searchPatternTrigger);
		}

		private static readonly StatelessPropertyComputer<ImmutableList<string>> ColumnsCompute = ColumnsCompute_;

		/// <summary>
		/// Builds the snapshot of matching column names, in the order FindAll returns them; with no
		/// table the list is empty.
		/// </summary>
		private static ImmutableList<string> ColumnsCompute_(DocumentNode node)
		{
			var self = (ColumnNamesValueProvider)node;
			// A null pattern is treated as empty and surrounding whitespace is removed before the
			// pattern is normalized for a column search.
			string searchPattern = ExpressionParser.FixColumnSearchExpression((self.SearchPattern ?? string.Empty).Trim());
			var result = new ImmutableListBuilder<string>();
			if (self.ColumnDataTable != null)
			{
				try
				{
					// Some tables make FindAll throw ArgumentException; the catch below then
					// leaves the list empty instead of failing the computation.
					foreach (DataColumn column in self.ColumnDataTable.Columns.FindAll(searchPattern))
					{
						result.Add(column.Name);
					}
				}
				catch (ArgumentException)
				{
					// If you search for columns on a local table in web analyst Columns.FindAll() will throw.
				}
			}
			return result.Build();
		}

		public ColumnNamesValueProvider()
		{
			CreateProperty(PrivatePropertyNames.ColumnDataTableReference, out columnDataTable, null);
			CreateProperty(PrivatePropertyNames.SearchPattern, out searchPattern, string.Empty);

			// The runtime property is not serialized, so both constructors must recreate it after
			// the persisted properties exist.
			InitRuntimeProperties(out columnNames);
		}

		public ColumnNamesValueProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.ColumnDataTableReference, out columnDataTable);
			DeserializeProperty(info, context, PrivatePropertyNames.SearchPattern, out searchPattern);

			InitRuntimeProperties(out columnNames);
		}

		/// <summary>
		/// Gets or sets the reference to the data table that contains the columns.
		/// </summary>
		public DataTable ColumnDataTable
		{
			get { return columnDataTable.Value; }
			set { columnDataTable.Value = value; }
		}

		/// <summary>
		/// Gets or sets the search query used for filter columns of the referenced data table.
		/// </summary>
		public string SearchPattern
		{
			get { return searchPattern.Value; }
			set { searchPattern.Value = value; }
		}

		/// <summary>
		/// Gets the data property of the property control that owns this provider.
		/// </summary>
		public ManagedDataProperty DataProperty
		{
			get
			{
				// Throws if the provider has no PropertyControl ancestor.
				return Context.GetAncestor<PropertyControl>().DataProperty;
			}
		}

		/// <summary>
		/// Gets the names of the columns in <see cref="ColumnDataTable" /> that match the <see cref="SearchPattern"/>.
		/// </summary>
		public IEnumerable<string> ColumnNames
		{
			get
			{
				foreach (string name in columnNames.Value)
				{
					yield return name;
				}
			}
		}

		/// <summary>
		/// Gets the collection of available values of this provider, based on the <see cref="ColumnNames"/> property.
		/// </summary>
		public override IEnumerable<NameValuePair> Values
		{
			get
			{
				foreach (string name in ColumnNames)
				{
					yield return new NameValuePair(name, name);
				}
			}
		}

		/// <summary>
		/// Returns the set of selected data values corresponding to selected indices.
		/// </summary>
		/// <param name="selectedIndices">The indices for the selected values.</param>
		public override List<object> GetSelectedValues(IEnumerable<int> selectedIndices)
		{
			int offset = IncludeNoneAlternative ? 1 : 0;
			var result = new List<object>();

			// Copies the names once so that every selected index below is resolved against the
			// same list.
			var titleList = new List<string>(ColumnNames);
			foreach (int selIx in selectedIndices)
			{
				// When the "none" alternative is shown it occupies list index 0, so selection 3
				// maps to column name 2; out-of-range indices are skipped.
				int index = selIx - offset;
				if (index >= 0 && index < titleList.Count)
				{
					result.Add(titleList[index]);
				}
			}
			return result;
		}

		/// <summary>
		/// Determines whether a <see cref="DataType"/> is supported by this provider.
		/// </summary>
		/// <param name="dataType">The data type.</param>
		/// <returns><c>true</c> if the <paramref name="dataType"/> is supported otherwise <c>false</c>.</returns>
		public override bool SupportsDataType(DataType dataType)
		{
			// Column names are text, so only string properties can take them.
			return dataType == DataType.String;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, columnDataTable);
			SerializeProperty(info, context, searchPattern);
		}

		protected override Trigger GetTriggerCore()
		{
			// Need to include searchpattern, since ColumnsCompute uses the search string to find column names
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.ColumnNames),
													 Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.SearchPattern));
		}

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<string>> columnNames)
		{
			CreateRuntimeProperty(PrivatePropertyNames.ColumnNames, out columnNames, ColumnsTrigger, ColumnsCompute);
		}
	}
}
