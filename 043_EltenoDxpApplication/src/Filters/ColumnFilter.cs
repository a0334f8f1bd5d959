/*
 * Base for filters bound to a single data column. It holds an undoable cross-reference property to
 * that column, persists it through the serialization constructor and GetObjectData, and turns
 * changes on the column into property events on the filter. The values, formatter, filtered rows
 * and empty-value check all read through DataColumnReference to the column's values. When the
 * column's data type changes, the filter resets itself, or removes its enclosing Filter from the
 * FilterCollection if the column can no longer be shown as a filter. Subclasses supply the
 * subscription delegate that SubscribeToStreamingData wraps, so the filter re-subscribes when the
 * column's values change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Abstract class for column filters, e.g. categorical filters and range filters.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(3, 0)]
	[Tools.ToolContext]
	public abstract class ColumnFilter : FilterBase, IColumnFilter
	{
		/// <summary>
		/// Formatted values will be truncated to this length so that they are not unnecessarily long.
		/// </summary>
		internal const int MaxFormattedValueLength = 512;

		/// <summary>
		/// Height of the error container in filters.
		/// </summary>
		internal const int ErrorContainerHeight = 80;

		/// <summary>
		/// Shared logger; the materializer delegate writes the count of materialized values here.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(ColumnFilter));
		/// <summary>
		/// Backing property for DataColumnReference. It is created in the constructor or restored
		/// by the deserialization constructor under the DataColumnReference property name, and
		/// GetObjectData writes it out again.
		/// </summary>
		private readonly UndoableZombieCrossReferenceProperty<DataColumn, RemovedDataColumn> dataColumn;

		/// <summary>
		/// Supplies the per-values subscription function that SubscribeToStreamingData passes to
		/// DynamicStreamingSubscriptionHandle, so each concrete filter decides how to subscribe to
		/// a column's values.
		/// </summary>
		[Protected]
		internal abstract Func<DataColumnValues, StreamingSubscriptionHandle> GetSubscriptionDelegate();


		#region Constructors, the one you want units to use; deserialization
		/// <summary>
		/// Creates a new column filter.
		/// </summary>
		/// <param name="dataColumn">Data column.</param>
		[DoNotUseOutsideAssembly]
		internal ColumnFilter(DataColumn dataColumn)
			: base()
		{
			// Registers the undoable property under the "DataColumn" property name, which is the
			// name that deserialization and the event triggers below use.
			CreateProperty(PropertyNames.DataColumnReference, out this.dataColumn, dataColumn);
		}

		/// <summary>
		/// Adds targets to the base ones. A change to the column's Properties is reported as a
		/// Formatter change on this filter. A change to the implementation column, the
		/// implementation hierarchy or the name is reported as an OldDataColumn change.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override IEnumerable<KeyValuePair<DocumentNode, PropertyName>> GetEventTargets(DocumentNode changedNode, PropertyName propertyName)
		{
			// Base targets are yielded first and unchanged, so listeners of the base events still
			// receive them.
			IEnumerable<KeyValuePair<DocumentNode, PropertyName>> parentTargets = base.GetEventTargets(changedNode, propertyName);
			foreach (KeyValuePair<DocumentNode, PropertyName> parentTarget in parentTargets)
			{
				yield return parentTarget;
			}

			// Formatter is read from the column's values, so a change to the column's properties
			// is surfaced as a change to this filter's Formatter.
			if (propertyName == DataColumn.PropertyNames.Properties)
			{
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.Formatter);
			}
			else if (propertyName == DataColumn.PropertyNames.ImplementationColumn               // to not break equality after subsequent property changes
				  || propertyName == DataColumn.PropertyNames.ImplementationHierarchy            // when changing between flat and hierarchy
				  || propertyName == DataColumn.PropertyNames.Name)
			{
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.OldDataColumn); // to re-resolve the Datacolumn name on the property sheet
			}
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">Deserialization data.</param>
		/// <param name="context">Context for deserialization.</param>
		[DoNotUseOutsideAssembly]
		internal ColumnFilter(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Must read under the same property name the constructor registered and GetObjectData
			// writes, otherwise the stored reference is not found.
			DeserializeProperty(info, context, PropertyNames.DataColumnReference, out dataColumn);
		}

		/// <inheritdoc/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The column reference is written after the base state, in the same order the
			// deserialization constructor reads it.
			SerializeProperty(info, context, dataColumn);
		}

		/// <summary>
		/// Returns null when DataColumnValues offers no distinct-keys materializer, which tells the
		/// caller there is nothing to materialize. Otherwise the delegate it returns runs against a
		/// snapshot of the filter rather than this instance, so it casts the snapshot back to
		/// ColumnFilter and reads that snapshot's column.
		/// </summary>
		internal override Action<FilterBase> GetColumnValuesMaterializer()
		{
			var materializer = DataColumnValues.GetDistinctKeysMaterializer();
			if (materializer == null)
			{
				return null;
			}

			return snapshot =>
			{
				var column = ((ColumnFilter)snapshot).DataColumnReference;
				// A snapshot with no column reference is skipped without logging.
				if (column != null)
				{
					var materialized = materializer(column.Values);
					Log.InfoFormat("Materialized {0} values for column '{1}'", materialized, column.Name);
				}
			};
		}

		/// <summary>
		/// The table that owns the referenced column, found by walking up the column's context. It
		/// is null when no column is set.
		/// </summary>
		internal DataTable DataTable
		{
			get
			{
				DataColumn column = this.DataColumnReference;
				return column == null ? null : column.Context.GetAncestor<DataTable>();
			}
		}

		#endregion

		#region PropertyNames

		///<summary>
		///Property names for <see cref="ColumnFilter"/>.
		///</summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : FilterBase.PropertyNames
		{
			[Protected]
			internal PropertyNames() : base() { }

			internal static readonly PropertyName Formatter = CreatePropertyName("Formatter");
			internal static readonly PropertyName ColumnName = CreatePropertyName("ColumnName");
			internal static readonly PropertyName DataColumnReference = CreatePropertyName("DataColumn");
			internal static readonly PropertyName OldDataColumn = CreatePropertyName("OldDataColumn");
		}

		#endregion

		#region Properties
		/// <summary>
		/// Get or set the data column of the filter
		/// </summary>
        [ApiVersion("2.0")]
        public DataColumn DataColumnReference
        {
            get { return dataColumn.Value; }
            internal set { dataColumn.Value = value; }
        }

        internal DataColumnValues DataColumnValues
        {
        	get { return DataColumnReference.Values; }
        }

		IDataColumn IColumnFilter.DataColumnReference
		{
			get { return DataColumnReference; }
		}

		#region Computed Property Values

		/// <summary>
		/// Sealed, so every column filter computes its rows the same way: FilterSelection builds an
		/// index set over the table that contains the column's values.
		/// </summary>
		public sealed override IndexSet FilteredRows 
		{ 
			get
			{
				DataTable containingTable = this.DataColumnValues.Context.GetAncestor<DataTable>();
				IndexSet indexSet = this.FilterSelection.GetIndexSet(containingTable);
				return indexSet;
			}
		}

		/// <summary>
		/// Determines whether this column has empty values
		/// </summary>
		[ApiVersion("2.0")]
		public virtual bool HasEmptyValues
		{
			// Empty values are taken to be the invalid rows reported by the column's values.
			get { return DataColumnValues.GetHasInvalidRows(false); }
		}

		internal IDataFormatter Formatter
		{
			get { return DataColumnValues.Formatter; }
		}

		/// <summary>
		/// For a filter over an external table, the modified state comes from ModifiedSymbols. A
		/// filter with no column, or with a table that is not external, uses base.Modified.
		/// </summary>
		internal override bool Modified
		{
			get
			{
				DataTable table = DataTable;
				if(table != null && table.IsExternal)
				{
					return ModifiedSymbols;
				}
				return base.Modified;
			}
		}

		internal override string NameForLogging
		{
			get
			{
				// Falls back to the base name when no column is set, so logging still works for
				// such a filter.
				return DataColumnReference != null ? DataColumnReference.Name : base.NameForLogging;
			}
		}

		/// <summary>
		/// Maps the stored names of OldDataColumn and Formatter back to their PropertyName objects,
		/// so name-based lookups find the properties raised in GetEventTargets. Any other name goes
		/// to the base lookup.
		/// </summary>
		[Protected]
		internal override PropertyName LookupPropertyNameCore(string name)
		{
			if (name == PropertyNames.OldDataColumn.Internals.Name)
			{
				return PropertyNames.OldDataColumn;
			}
			if (name == PropertyNames.Formatter.Internals.Name)
			{
				return PropertyNames.Formatter;
			}
			return base.LookupPropertyNameCore(name);
		}

		/// <summary>
		/// Builds query text that fetches the distinct non-null values of the column from its
		/// table, aliased as Values, grouped by the column and, when sort is true, ordered
		/// ascending. A non-blank where is appended verbatim after AND. Example: sort=false and
		/// where "x&gt;1" give SELECT CACHED &lt;column&gt; AS Values FROM &lt;table&gt; WHERE
		/// &lt;column&gt; IS NOT NULL AND x&gt;1 GROUP BY &lt;column&gt;, with identifiers written
		/// through AppendIdentifier.
		/// </summary>
		[Protected]
		internal string GetDistinctQuery(bool sort = true, string where = null)
		{
			DataTable tableToFetchUniqueValueFrom = this.DataTable;
			QualifiedName columnNameToFetchUniqueValuesOf = this.DataColumnReference.QualifiedName;

			StringBuilder sb = new StringBuilder();

			sb.Append(" SELECT CACHED ");
			Utilities.AppendIdentifier(sb, columnNameToFetchUniqueValuesOf);
			sb.Append(" AS ");
			Utilities.AppendIdentifier(sb, "Values");

			sb.Append(" FROM ");
			Utilities.AppendIdentifier(sb, tableToFetchUniqueValueFrom.Name);

			sb.Append(" WHERE ");
			Utilities.AppendIdentifier(sb, columnNameToFetchUniqueValuesOf);
			sb.Append(" IS NOT NULL ");

			if (!string.IsNullOrWhiteSpace(where))
			{
				sb.Append(" AND ");
				sb.Append(where);
			}

			// Grouping by the column yields one row per distinct value.
			sb.Append(" GROUP BY ");
			Utilities.AppendIdentifier(sb, columnNameToFetchUniqueValuesOf);

			if(sort)
			{
				sb.Append(" ORDER BY ");
				Utilities.AppendIdentifier(sb, "Values");
				sb.Append(" ASC ");
			}

			return sb.ToString();
		}

		#endregion

		/// <inheritdoc/>
		[ApiVersion("2.0")]
		public override object GetPropertyValue(string propertyName)
		{
			// A null or empty name throws here, whereas HasPropertyValue answers false for it. The
			// lookup itself is delegated to the referenced column.
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

			return ((ISearchablePropertyContainer)DataColumnReference).GetPropertyValue(propertyName);
		}

		/// <inheritdoc/>
		[ApiVersion("2.0")]
		public override bool HasPropertyValue(string propertyName)
		{
			// A null, empty or whitespace-only name answers false without touching the column.
			if(string.IsNullOrWhiteSpace(propertyName))
			{
				return false;
			}

			return ((ISearchablePropertyContainer)DataColumnReference).HasPropertyValue(propertyName);
		}

		#endregion

		#region Filter private methods

		#region Event handlers
		/// <inheritdoc />
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
		    // Runs HandleDatatypeChange without a view whenever the DataType of the column held in
		    // DataColumnReference changes.
		    eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, HandleDatatypeChange,
		                                 Trigger.CreateMutablePropertyTrigger<DataColumn>(this, PropertyNames.DataColumnReference,
		                                                                      DataColumn.PropertyNames.DataType));
		}

	    /// <summary>
	    /// If the column no longer qualifies for a filter, the enclosing Filter is removed from its
	    /// FilterCollection. Nothing happens if either ancestor is missing. Otherwise the filter is
	    /// reset.
	    /// </summary>
	    private void HandleDatatypeChange(DocumentNode node, PropertyName propertyName)
	    {
	        DataColumn column = DataColumnReference;
	        if (column == null)
	        {
	            return;
	        }

            // The return after Remove keeps Reset from running on a filter that has just been
            // taken out of the collection.
            if (!FilterCollection.CanShowFilter(column))
	        {
	            var filter = Context.GetAncestor<Filter>();
	            if (filter == null)
	            {
	                return;
	            }

	            var filterCollection = filter.Context.GetAncestor<FilterCollection>();
	            if (filterCollection == null)
	            {
	                return;
	            }

                filterCollection.Remove(filter);
	            return;
	        }

            Reset();
	    }

        #endregion

        #endregion

	    #region Methods, virtual

        /// <inheritdoc />
        [Internal.DoNotUseOutsideAssembly]
        internal sealed override StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			// The subclass delegate is fetched once per subscription. The handle enumerates the
			// filter's single DataColumnValues and reacts whenever the referenced column's Values
			// property changes.
			var selector = GetSubscriptionDelegate();
			return new DynamicStreamingSubscriptionHandle<ColumnFilter, DataColumnValues>(
				documentNode: this,
				nodeEnumerator: cf => new[] {cf.DataColumnValues},
				subscriptionDelegate: selector,
				trigger: Trigger.CreateMutablePropertyTrigger<DataColumn>(this, PropertyNames.DataColumnReference, DataColumn.PropertyNames.Values));
		}

		#endregion
	}
}
