/*
 * Keeps one chosen value for a data column and turns it into a row selection. The value is either
 * an ItemFiltering marker or an object whose exact type is the column's representation type. Three
 * undoable properties are persisted: the value and the AllowAll and ShowNone options. Three
 * runtime properties (filtered rows, the distinct-value list and the values still selected by
 * other filters) are computed by static compute functions and recomputed when their declared
 * triggers fire. Both constructors create the persisted properties before InitRuntimeProperties
 * registers the runtime ones. Filtered rows come from a generated where query, and
 * ValuesSelectedByOthers runs a joined query over distinct keys to find which of them survive the
 * other filters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Access.QueryExecution;

namespace Elteno.Dxp.Application.Filters {
	/// <summary>
	/// Filter that can be used to filter out items based on one of the unique values in a specified column.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[ToolContext]
	[PersistenceCompatibilityFieldAdded(49, 0, "AllowAll", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(49, 0, "ShowNone", typeof(bool))]
	[PersistenceVersion(49, 0)]
	public abstract class SingleValueColumnFilter : ColumnFilter, ISingleValueColumnFilter {
		
		#region Public constants

		/// <summary>
		/// Property names for this filter type, added to the names inherited from the column filter
		/// base; the protected constructor lets derived filter types extend this set further.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : ColumnFilter.PropertyNames {
			protected PropertyNames() { }

			/// <summary>
			/// The Number of unique values in the Column.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName UniqueCount = CreatePropertyName("UniqueCount");

			/// <summary>
			/// The value to filter by. The value can be an actual value in the column or a value from the <see cref="ItemFiltering"/> enum.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Value = CreatePropertyName("Value");

			/// <summary>
			/// The list of values available in the column.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Values = CreatePropertyName("Values");

			internal static readonly PropertyName AnyEmptyValuesFilteredByOthers = CreatePropertyName("AnyEmptyValuesFilteredByOthers");
			
			/// <summary>
			/// Name under which InitRuntimeProperties registers the runtime property computed by
			/// ComputeValuesSelectedByOthers.
			/// </summary>
			internal static readonly PropertyName ValuesSelectedByOthers = CreatePropertyName("ValuesSelectedByOthers");

			/// <summary>
			/// Used when configuring the filter. Sets if the index that selects all rows should be available.
			/// </summary>
			[ApiVersion("11.2.0")]
			public static readonly PropertyName AllowAll = CreatePropertyName("AllowAll");

			/// <summary>
			/// Used when configuring the filter. Sets if the index that selects no rows should be available.
			/// </summary>
			[ApiVersion("11.2.0")]
			public static readonly PropertyName ShowNone = CreatePropertyName("ShowNone");
		}

		#endregion Public constants

		#region Private fields

		/// <summary>
		/// Runtime properties are marked NonSerialized because their triggers rebuild them; only
		/// value, allowAllOption and showNoneOption are written by GetObjectData.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<Selection> filteredRows;
		/// <summary>
		/// Holds either an ItemFiltering marker or a column value; the Value setter enforces that a
		/// column value has exactly the column's representation type.
		/// </summary>
		private readonly UndoableProperty<object> value;
		private readonly UndoableProperty<bool> allowAllOption;
		private readonly UndoableProperty<bool> showNoneOption;
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<object>> values;
		[NonSerialized]
		private readonly RuntimeProperty<SingleValueColumnFilterValuesSelectedByOthers> valuesSelectedByOthers;

		#endregion
		#region Constructor

		/// <summary>
		/// Called by the Value setter just before each accepted change, never for a change it
		/// ignores; derived filter types supply the body.
		/// </summary>
		[ProtectedAttribute]
		internal abstract void LogValueChanged();

		/// <summary>
		/// Defaults used by the data-column constructor and when reading data persisted before
		/// version 49.0, which carries neither option.
		/// </summary>
		internal const bool DefaultAllowAll = true;
		internal const bool DefaultShowNone = true;

		[DoNotUseOutsideAssemblyAttribute]
		internal SingleValueColumnFilter(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// The value is read straight into its backing property, so the Value setter's type
			// check and AllowAll rule are not applied to persisted data.
			DeserializeProperty<object>(info, context, PropertyNames.Value, out value);

			// SingleValueColumnFilter version 49.0
			if (context.GetPersistedVersion(info, typeof(SingleValueColumnFilter)).IsLessThan(49, 0)) {
				// The old filter doen't have any of these properties so they will not be serialized in the old version. 
				// Because we set the allowAll option first the Value setter below will be able to validate that the value that is set is correct.
				CreateProperty(PropertyNames.AllowAll, out allowAllOption, DefaultAllowAll);
				CreateProperty(PropertyNames.ShowNone, out showNoneOption, DefaultShowNone);
			} else {
				// From 49.0 on, GetObjectData writes both options, using the same version boundary
				// as this branch.
				DeserializeProperty(info, context, PropertyNames.AllowAll, out allowAllOption);
				DeserializeProperty(info, context, PropertyNames.ShowNone, out showNoneOption);
			}

			// Runtime properties are created last in both constructors because their compute
			// functions and triggers read the persisted properties created above.
			InitRuntimeProperties(out filteredRows, out valuesSelectedByOthers, out values);
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal SingleValueColumnFilter(DataColumn dataColumn)
			: base(dataColumn) {
			// A new filter starts unfiltered with All, which the AllowAll default of true permits.
			CreateProperty(PropertyNames.Value, out value, ItemFiltering.All);
			CreateProperty(PropertyNames.AllowAll, out allowAllOption, DefaultAllowAll);
			CreateProperty(PropertyNames.ShowNone, out showNoneOption, DefaultShowNone);
			
			InitRuntimeProperties(out filteredRows, out valuesSelectedByOthers, out values);
		}

		#endregion Constructor
		#region Public properties

		/// <summary>
		/// The item to filter by. This can be an actual item in the column or a value from the <see cref="ItemFiltering">ItemFiltering</see> enum.
		/// </summary>
		[ApiVersion("2.0")]
		public object Value {
			get {
				return value.Value;
			}
			[ApiVersion("2.0")]
			set {
				// Null is rejected outright; it is neither a marker nor a value of the
				// representation type.
				Robustness.ValidateArgumentNotNull("value", value); 
				var representationType = DataColumnValues.DataType.RepresentationType;
				// The assignment is skipped, with no error and no log, only when the value is
				// ItemFiltering.All and AllowAll is false; for example, with AllowAll off, setting
				// All leaves None in place.
				if (AllowAll || !(value is ItemFiltering) || (ItemFiltering) value != ItemFiltering.All) {
					// Markers such as None or Empty skip the type check because they are not
					// column values.
					if (value is ItemFiltering) {
						LogValueChanged();
						this.value.Value = value;
					} else {
						try {
							// The type must match exactly, with no conversion: an int given for a
							// column whose representation type is long fails here, with the
							// value's text as the exception message.
							if (representationType != value.GetType()) {
								throw new ArgumentOutOfRangeException(value.ToString());
							}
						} catch (InvalidCastException ex) {
							throw new ArgumentOutOfRangeException(value.ToString(), ex);
						}
						LogValueChanged();
						this.value.Value = value;
					}
				}
			}
		}

		/// <summary>
		/// Used when configuring the filter. Indicates if the index that selects all rows should be available.
		/// </summary>
		[ApiVersion("11.2.0")]
		public bool AllowAll {
			get {
				return allowAllOption.Value;
			}
			[ApiVersion("11.2.0")]
			set {
				// InternalTransaction groups the possible Value change with the option change, so
				// both happen together.
				InternalTransaction(() => {
					// Turning AllowAll off while the value is All first moves the value to None,
					// so the filter does not keep All once that choice is switched off.
					if (allowAllOption.Value && !value) {
						if (ItemFiltering.All.Equals(Value)) {
							Value = ItemFiltering.None;
						}
					}
					allowAllOption.Value = value;
				});
			}
		}

		/// <summary>
		/// Used when configuring the filter. Indicates if the index that selects no rows should be available.
		/// </summary>
		[ApiVersion("11.2.0")]
		public bool ShowNone {
			get {
				return showNoneOption.Value;
			}
			[ApiVersion("11.2.0")]
			set {
				// Unlike AllowAll, this only stores the flag and never adjusts the current value.
				showNoneOption.Value = value;
			}
		}

		/// <summary>
		/// The available values of this filter.
		/// </summary>
		[ApiVersion("2.0")]
		public IList Values {
			get {
				// Null when the column has no distinct keys, because ComputeValues returns null in
				// that case.
				return values.Value;
			}
		}

		internal override Selection FilterSelection {
			get {
				// Reads the runtime property that ComputeFilteredRowsCompute fills and
				// GetFilteredRowsTrigger keeps current.
				return filteredRows.Value;
			}
		}

		internal string FormattedValue {
			get {
				// Markers use Format's resource text; column values prefer the formatted text
				// stored with the distinct keys, and fall back to Format when there are no keys or
				// no stored text for that key.
				var currentValue = this.value.Value;
				if (currentValue is ItemFiltering) {
					return this.Format(currentValue);
				}
				var distinctKeys = DataColumnValues.DistinctKeys2;
				if (distinctKeys != null) {
					return distinctKeys.GetFormattedValueForKey(currentValue) ?? this.Format(currentValue);
				}
				return this.Format(currentValue);
			}
			set {
				// Text is first matched against the distinct keys; on a match that key becomes the
				// value. Otherwise the column formatter parses it, and a null parse result leaves
				// the value unchanged. Both paths go through the Value setter, so its type check
				// and AllowAll rule still apply.
				var ok = false;
				var distinctKeys = DataColumnValues.DistinctKeys2;
				if (distinctKeys != null) {
					var indexOf = distinctKeys.GetFirstMatch(value);
					if (indexOf != null) {
						Value = indexOf;
						ok = true;
					}
				}
				if (!ok) {
					object parse = DataColumnValues.Formatter.Parse(value);
					if (parse != null) {
						Value = parse;
					}
				}
			}
		}

		internal override bool ModifiedSymbols {
			get {
				// True for every value other than All, so None, Empty and any column value all
				// count as modified.
				return !Value.Equals(ItemFiltering.All);
			}
		}

		internal override bool CanBeReset {
			get {
				// Reset sets All, which the Value setter ignores while AllowAll is false, so
				// resetting is offered only when AllowAll is on.
				return AllowAll;
			}
		}

		[ProtectedAttribute]
		internal SingleValueColumnFilterValuesSelectedByOthers ValuesSelectedByOthers {
			get {
				return this.valuesSelectedByOthers.Value;
			}
		}

		#endregion Public properties
		#region Public methods

		/// <summary>
		/// Restores this filter to show all items in the column.
		/// Calling this method has the same effect as setting the <see cref="Value"/> to something that doesn't filter out any items, depending on the type of filter.
		/// </summary>
		[ApiVersion("2.0")]
		public override void Reset() {
			// With AllowAll off this does nothing, and the current value stays.
			if (CanBeReset) {
				Value = ItemFiltering.All;
			}
		}

		/// <summary>
		/// Returns a string representation of the object instance
		/// </summary>
		[ApiVersion("2.0")]
		public override string ToString() {
			// Joins the enclosing Filter's name, a separator resource and FormattedValue.
			var filterName = Context.GetAncestor<Filter>().Name;
			return string.Concat(filterName , Resources.ItemFilterToString , FormattedValue);
		}

		#endregion Public methods
		#region Internal methods

		#region Subscriptions methods

		// Use SubscribeToDistinctKeys for this kind of filter
		internal sealed override Func<DataColumnValues, StreamingSubscriptionHandle> GetSubscriptionDelegate() {
			// Distinct keys are the data that Values, FormattedValue, ValuesSelectedByOthers and
			// ToggleAllowAll read through DistinctKeys2.
			return dcv => dcv.SubscribeToDistinctKeys();
		}

		#endregion Subscriptions methods

		#endregion Internal methods
		#region Protected methods

		[ProtectedAttribute]
		internal string Format(object objectValue) {
			if (objectValue != null) {
				if (objectValue is ItemFiltering) {
					var itemFiltering = (ItemFiltering) objectValue;
					switch (itemFiltering) {
						case ItemFiltering.All:
							return Resources.AllSelectedOptionText;
						case ItemFiltering.None:
							return Resources.NoneSelectedOptionText;
						default:
							return Formatter.FormatInvalid(null);
					}
				}
				if (null != DataColumnReference) {
					if (objectValue.GetType() != DataColumnReference.DataType.RepresentationType) {
						// Types do not match.
						return Formatter.FormatInvalid(null);
					}
					return Formatter.Format(objectValue);
				}
			}
			return Formatter.FormatInvalid(null);
		}

		#endregion Protected methods
		#region Private methods

		[DoNotUseOutsideAssemblyAttribute]
		internal override IEnumerable<KeyValuePair<DocumentNode, PropertyName>> GetEventTargets(DocumentNode changedNode, PropertyName propertyName) {			
			// Passes on the base class's event targets first. A change to a data column's
			// implementation column or hierarchy also raises Values on this filter.
			IEnumerable<KeyValuePair<DocumentNode, PropertyName>> otherEvents = base.GetEventTargets(changedNode, propertyName);

			foreach (KeyValuePair<DocumentNode, PropertyName> item in otherEvents) {
				yield return item;
			}
			if (propertyName == DataColumn.PropertyNames.ImplementationColumn || propertyName == DataColumn.PropertyNames.ImplementationHierarchy) {
				// Updates the Value list if data column is changed after creation.
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.Values);
			}
		}

		[ProtectedAttribute]
		internal override PropertyName LookupPropertyNameCore(string name) {
			// Maps the text name of Values to its property name before the base class searches the
			// inherited names.
			if (name == PropertyNames.Values.Internals.Name) {
				return PropertyNames.Values;
			}
			return base.LookupPropertyNameCore(name);
		}

		/// <summary>
		/// Serializes the state of the instance data to the provided <see cref="SerializationInfo"/>.
		/// </summary>
		/// <param name="info">The object that holds the serialized object data</param>
		/// <param name="context">The contextual information about the source or destination</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Mirrors the deserialization constructor: when persisting for a version below 49.0
			// only the value is written, and reading such data recreates both options from their
			// defaults.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, value);

			// SingleValueColumnFilter version 49.0
			var persistingVersion = context.GetPersistingVersion();
			if (persistingVersion.GreaterThanOrEqual(49, 0)) {
				SerializeProperty(info, context, allowAllOption);
				SerializeProperty(info, context, showNoneOption);
			}
		}
 
        /// <inheritdoc />
        protected override void OnConfigure()
        {
            // Configuration is skipped while there is no column reference or it is not valid.
            if (null == DataColumnReference || !DataColumnReference.IsValid)
            {
                return;
            }

            base.OnConfigure();
        }

        #region FilteredRows Property
        /// <summary>
        /// Each runtime property pairs a static compute function with a static dependency declarer;
        /// both receive the document node and cast it to the filter type.
        /// </summary>
        private static readonly StatelessPropertyComputer<Selection> FilteredRowsCompute = ComputeFilteredRowsCompute;
		private static readonly StatelessDependencyDeclarer FilteredRowsTrigger = GetFilteredRowsTrigger;

		/// <summary>
		/// Takes a snapshot of the current value and has a calculator bound to the column turn it
		/// into a selection.
		/// </summary>
		private static Selection ComputeFilteredRowsCompute(DocumentNode node) {
			var filter = (SingleValueColumnFilter) node;
			var calculator = new SingleValueColumnFilterCalculator(filter.DataColumnReference);
			var state = filter.GetState();
			return calculator.CalculateSelection(state); 
		}

		private SingleValueColumnFilterState GetState() {
			return new SingleValueColumnFilterState(this.value.Value);
		}

		[ImmutableAttribute]
		class SingleValueColumnFilterState {
			private readonly object value;

			public SingleValueColumnFilterState(object value) {
				this.value = value;
			}

			public object Value {
				get { return this.value; }
			}
		}

		/// <summary>
		/// Resolves the owning table, the Cxx column and the column's table-qualified name once,
		/// for use when building queries.
		/// </summary>
		class SingleValueColumnFilterCalculator {
			private readonly CxxDataColumn column;
			private readonly DataTable dataTable;
			private readonly QualifiedName name;

			public SingleValueColumnFilterCalculator(DataColumn dataColumn) {
				dataTable = dataColumn.Context.GetAncestor<DataTable>();
				column = dataColumn.AsCxxDataColumn();
				name = new QualifiedName(dataColumn.Properties.Name, dataTable.Name);
			}

			public Selection CalculateSelection(SingleValueColumnFilterState state) {
				// All gives a full selection and Empty an IS NULL query on the column. None and
				// any other marker give an empty selection.
				if (state.Value is ItemFiltering) {
					var itemFiltering = (ItemFiltering) state.Value;
					switch (itemFiltering) {
						case ItemFiltering.All:
							return Selection.CreateFull();
						case ItemFiltering.Empty: {
							var whereQuery = new StringBuilder();
							whereQuery.AppendIdentifier(name);
							whereQuery.Append(" IS NULL");
							return Selection.CreateFromQuery(whereQuery.ToString(), dataTable, 1);
						}
						default:
							return Selection.CreateEmpty();
					}
				}

				var dataType = column.Properties.DataType;
				var representationType = dataType.RepresentationType;
				var value = state.Value;
				// A null value or one of the wrong type yields an empty selection instead of an
				// exception.
				if (value == null || value.GetType() != representationType) {
					return Selection.CreateEmpty();
				}

				// The value is rendered as a query constant by visiting the column's data type,
				// then compared with the table's key expression for the column, giving a query
				// shaped like key IN (constant).
				var visitor = new FormatConstantVisitor(value);
				var query = new StringBuilder();
				query.Append(dataTable.GetKeyExpression(name));
				query.Append(" IN (");
				query.Append(dataType.Accept(visitor));
				query.Append(")");
				return Selection.CreateFromQuery(query.ToString(), dataTable, 1);
			}
		}

		#endregion FilteredRows Property

		#region Values prperty
		private static readonly StatelessPropertyComputer<ImmutableList<object>> ValuesCompute = ComputeValues;
		private static readonly StatelessDependencyDeclarer ValuesTrigger = GetValuesTrigger;

		/// <summary>
		/// Copies every key returned by GetKeys(null), in that order, into an immutable list; it
		/// returns null when the column has no distinct keys.
		/// </summary>
		private static ImmutableList<object> ComputeValues(DocumentNode node) {
			var distinctKeys = ((SingleValueColumnFilter)node).DataColumnValues.DistinctKeys2;
			if (distinctKeys == null) {
				return null;
			}

			var builder = new ImmutableListBuilder<object>();
			foreach (var val in distinctKeys.GetKeys(null)) {
				builder.Add(val);
			}
			return builder.Build();
		}
		#endregion Values prperty

		#region ValuesSelectedByOthers prperty

		private static readonly StatelessPropertyComputer<SingleValueColumnFilterValuesSelectedByOthers> ValuesSelectedByOthersCompute = ComputeValuesSelectedByOthers;
		private static readonly StatelessDependencyDeclarer ValuesSelectedByOthersTrigger = GetValuesSelectedByOthersTrigger;

		/// <summary>
		/// Produces an index set over the column's distinct keys together with a flag telling
		/// whether empty values remain under the other filters. With no distinct keys it returns a
		/// size-zero set and false.
		/// </summary>
		private static SingleValueColumnFilterValuesSelectedByOthers ComputeValuesSelectedByOthers(DocumentNode node) {
			var thisFilter = (SingleValueColumnFilter) node;
			var dataColumnValues = thisFilter.DataColumnValues;
			var distinctKeys = dataColumnValues.DistinctKeys2;
			if (distinctKeys == null) {
				return new SingleValueColumnFilterValuesSelectedByOthers(new IndexSet(0, true), false);
			}

			var isExternalData = dataColumnValues.IsExternal;
			var dataTable = thisFilter.DataTable;
			var totalValues = distinctKeys.Count;

			// When the table does not show values filtered by others, no query runs; the result
			// uses the full distinct-key count and the column's own empty-value flag.
			if (!ShowFilterByOthers(dataTable)) {
				return new SingleValueColumnFilterValuesSelectedByOthers(new IndexSet(totalValues, true), distinctKeys.HasEmptyValues);
			}

			// Disposables created while building and running the queries, such as the external
			// view handle, are gathered here and disposed when the block ends.
			using (var garbage = new DisposableCollection()) {
				// Where expression for the rows kept by the other filters, looked up by the
				// enclosing Filter's name.
				var whereExpression = thisFilter.FilterCollection.FilteredByOthers[thisFilter.Context.GetAncestor<Filter>().Name].GetWhereQuery(dataTable, garbage);

				var methodRegistry = dataTable.Context.GetService<GlobalMethodRegistry>();
				var propertyRegistry = dataTable.Context.GetService<IDataPropertyRegistry>();
				var cxxSession = dataTable.Context.GetService<CxxSession>();
				// The type-check context and the metadata builder are given the same tables: the
				// view result and key column for external data, or the table group otherwise.
				var ctx = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, cxxSession);

				var metadataBuilder = new MetadataBuilder(propertyRegistry);
				var eqn = thisFilter.DataColumnReference.QualifiedName;
				QualifiedName keyEqn = null;
				ViewHandle distinctKeyTable = null;

				if (isExternalData) {
					// For external data, the distinct values kept by the other filters are
					// materialized as a view, and the join below refers to that view by name.
					distinctKeyTable = ExternalQueryExecutionUtilities.ExecuteViewQuery(thisFilter.GetDistinctQuery(true, whereExpression), dataTable, "Filtered by others SingleValueColumnFilter");
					garbage.Add(distinctKeyTable);
					if (distinctKeyTable.Error != null) {
						//In a very rare situation a column can be populated by a sequence that has been dropped from the data store.
						//If this is the case it will not be possible to execute the query and this exception will be thrown.
						//It is so rare that it is better to handle it than to store its presence as runtime property to avoid repeated execution.
						return new SingleValueColumnFilterValuesSelectedByOthers(new IndexSet(totalValues, true), thisFilter.HasEmptyValues);
					}

					ctx.Add(distinctKeyTable.ViewResult);
					metadataBuilder.Add(cxxSession, methodRegistry, distinctKeyTable.ViewResult, null);

					bool isBinary;
					var keyColumn = thisFilter.DataColumnValues.GetKeysColumn(out isBinary);
					keyEqn = new QualifiedName(keyColumn.Properties.Name, dataTable.Name);
					ctx.AddColumnAsTable(dataTable.Name, keyColumn);
					metadataBuilder.Add(dataTable.Name, new[] { keyColumn });
				} else {
					ctx.Add(dataTable.TableGroup);
					metadataBuilder.Add(dataTable.TableGroup);
				}

				//All distinct values
				const string allDistinctValues = "Values";
				const string selectionTableName = "SelectionTable";
				const string subTableName = "distinct";
				// A fresh Guid text serves as the alias of the row-index column, keeping it apart
				// from the other names used in the query.
				var rowIndexColumn = Guid.NewGuid().ToString();

				// Numbers every distinct value of the unfiltered column with _InternalRowIndex(),
				// inner-joins these to the distinct values left by the other filters, and returns
				// the numbers of the matches. For example, if the values A, B and C are numbered
				// 0, 1 and 2 and only B and C survive, CalculateIndexSet builds {1, 2} in a set of
				// size totalValues.
				var query = new StringBuilder();
				query.Append(" SELECT ");
				query.AppendIdentifier(rowIndexColumn, selectionTableName);
				query.Append(" AS ");
				query.AppendIdentifier(rowIndexColumn);
				query.Append(" FROM ");
				query.Append(" ( ");
				query.Append(" ( ");
				query.Append(" SELECT ");
				if (isExternalData) {
					query.AppendIdentifier(keyEqn);
				} else {
					query.AppendIdentifier(allDistinctValues, subTableName);
				}
				query.Append(" AS ");
				query.AppendIdentifier(allDistinctValues);
				query.Append(", ");
				query.Append("_InternalRowIndex");
				query.Append("() AS ");
				query.AppendIdentifier(rowIndexColumn);
				query.Append(" FROM ");
				if (isExternalData) {
					query.AppendIdentifier(dataTable.Name);
				} else {
					query.Append("(");
					query.Append(thisFilter.GetDistinctQuery(true, null));
					query.Append(") AS ");
					query.AppendIdentifier(subTableName);
				}
				query.Append(" ) ");
				query.Append(" AS ");
				query.AppendIdentifier(selectionTableName);
				query.Append(" INNER JOIN ");
				if (isExternalData) {
					query.AppendIdentifier(distinctKeyTable.Name);
				} else {
					query.Append(" ( ");
					query.Append(thisFilter.GetDistinctQuery(false, whereExpression));
					query.Append(" ) ");
				}
				query.Append(" AS ");
				query.AppendIdentifier("FilteredDistinctTable");
				query.Append(" ON ");
				query.AppendIdentifier(allDistinctValues, selectionTableName);
				query.Append(" = ");
				query.AppendIdentifier(allDistinctValues, "FilteredDistinctTable");
				query.Append(")");
				var indexSet = QueryExecutionUtilities.CalculateIndexSet(query.ToString(), ctx, metadataBuilder, dataTable.Name, totalValues);

				// Takes MAX of (key IS NULL) over the rows kept by the other filters, which is
				// true when any of those rows has an empty value.
				var countNullValueQuery = new StringBuilder();
				countNullValueQuery.Append("SELECT ");
				countNullValueQuery.Append("Max(");
				countNullValueQuery.Append(dataTable.GetKeyExpression(eqn));
				countNullValueQuery.Append(" IS NULL ");
				countNullValueQuery.Append(") as IsNull");
				countNullValueQuery.Append(" FROM ");
				countNullValueQuery.Append(dataTable.NameEscapedForExpression);
				countNullValueQuery.Append(" WHERE ");
				countNullValueQuery.Append(whereExpression);
				// The external path takes the first value of a single-column result, mapping an
				// invalid value to null; the internal path reads a single row and column.
				var hasEmptyValue = isExternalData ?
					(from dv in ExternalQueryExecutionUtilities.CalculateSingleColumnValues(countNullValueQuery.ToString(), dataTable, "Filtered by others SingleValueColumnFilter EmptyValues") select dv.HasValidValue ? dv.ValidValue : (object)null).FirstOrDefault() :
						QueryExecutionUtilities.CalculateSingleRowOneColumn(countNullValueQuery.ToString(), dataTable);
				
				// A null result, for example when no rows match, counts as no empty values.
				var anyEmptyValuesFilteredByOthers = hasEmptyValue != null && (bool) hasEmptyValue;

				return new SingleValueColumnFilterValuesSelectedByOthers(indexSet, anyEmptyValuesFilteredByOthers);
			}
		}

		/// <summary>
		/// Filtered rows are recomputed when the table name used in the column's qualified name,
		/// the Value or OldDataColumn changes.
		/// </summary>
		private static Trigger GetFilteredRowsTrigger(DocumentNode node) {
			var valueColumnFilter = (ColumnFilter)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(valueColumnFilter.DataTable, DataTable.PropertyNames.Name),
				Trigger.CreatePropertyTrigger(valueColumnFilter, new[] {PropertyNames.Value, PropertyNames.OldDataColumn})
			);
		}

		private static Trigger GetValuesSelectedByOthersTrigger(DocumentNode node) {
			var valueColumnFilter = (SingleValueColumnFilter) node;
			// Recomputes when the other filters' selection, the column's row values or distinct
			// keys, OldDataColumn, or the enclosing Filter's name changes; that name is the lookup
			// key used in ComputeValuesSelectedByOthers.
			var dataColumnTrigger = Trigger.CreateMutablePropertyTrigger<DataColumn>(valueColumnFilter, ColumnFilter.PropertyNames.DataColumnReference, DataColumn.PropertyNames.RowValues, DataColumn.PropertyNames.DistinctKeys2);
			var oldDataColumnTrigger = Trigger.CreatePropertyTrigger(valueColumnFilter, PropertyNames.OldDataColumn);

			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(valueColumnFilter.FilterCollection, FilterCollection.PropertyNames.FilteredByOthers),
				dataColumnTrigger,
				oldDataColumnTrigger,
				Trigger.CreatePropertyTrigger(valueColumnFilter.Context.GetAncestor<Filter>(), Filter.PropertyNames.Name)
			);
		}

		private static Trigger GetValuesTrigger(DocumentNode node) {
			var valueColumnFilter = (ColumnFilter)node;
			// The value list depends only on the column's data, so just the column and
			// OldDataColumn triggers apply.
			var dataColumnTrigger = Trigger.CreateMutablePropertyTrigger<DataColumn>(valueColumnFilter, ColumnFilter.PropertyNames.DataColumnReference, DataColumn.PropertyNames.RowValues, DataColumn.PropertyNames.DistinctKeys2);
			var oldDataColumnTrigger = Trigger.CreatePropertyTrigger(valueColumnFilter, PropertyNames.OldDataColumn);

			return Trigger.CreateCompositeTrigger(dataColumnTrigger, oldDataColumnTrigger);
		}
		#endregion Values prperty

		private void InitRuntimeProperties(out RuntimeProperty<Selection> filteredRowsRtp, out RuntimeProperty<SingleValueColumnFilterValuesSelectedByOthers> valuesSelectedByOthersRtp, out RuntimeProperty<ImmutableList<object>> valuesRtp) {
			// Registers each runtime property with its name, trigger and compute function.
			CreateRuntimeProperty(FilterBase.PropertyNames.FilteredRows, out filteredRowsRtp, FilteredRowsTrigger, FilteredRowsCompute);
			CreateRuntimeProperty(PropertyNames.ValuesSelectedByOthers, out valuesSelectedByOthersRtp, ValuesSelectedByOthersTrigger, ValuesSelectedByOthersCompute);
			CreateRuntimeProperty(PropertyNames.Values, out valuesRtp, ValuesTrigger, ValuesCompute);
		}

		/// <summary>
		/// Flips AllowAll inside one transaction while a progress dialog is shown. Before turning
		/// the option off while the value is All, it picks a concrete value: the first distinct key
		/// still selected by the other filters, otherwise the key at index 0, otherwise it keeps
		/// All. For example, if the other filters leave indexes {2, 5}, the value becomes the key
		/// at index 2.
		/// </summary>
		internal static void ToggleAllowAll(SingleValueColumnFilter filter) {
			var progressService = filter.Context.GetService<ProgressService>();
			try {
				progressService.ExecuteWithProgress(
					Resources.FilterToggleShowAll_ProgressTitle,
					Resources.FilterToggleShowAll_ProgressDescription,
					delegate() {
						filter.Transactions.ExecuteTransaction(() => {
							if (filter.AllowAll) {
								if (ItemFiltering.All.Equals(filter.Value)) {
									var distinctKeys = filter.DataColumnValues.DistinctKeys2;
									if (distinctKeys != null) {
										if (filter.ValuesSelectedByOthers.DistinctValues.Count > 0) {
											filter.Value = distinctKeys.GetKey(filter.ValuesSelectedByOthers.DistinctValues.First);
										} else if (distinctKeys.Count > 0) {
											filter.Value = distinctKeys.GetKey(0);
										}
									}
								}
							}
							// The flip comes after the value is chosen, so the AllowAll setter
							// sees a value other than All and does not switch it to None; only
							// when there are no keys does it fall back to None.
							filter.AllowAll = !filter.AllowAll;
						});
					}
				);
			} catch (CanceledException) {
				// Ignore canceled exception
			}
		}
		#endregion Private methods
	}
}
