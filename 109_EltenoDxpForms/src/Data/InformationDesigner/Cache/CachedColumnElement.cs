/*
 * Holds the editable cached form of a column element: a calculation expression over source
 * columns, a list of aggregation expressions, a filter expression, a data type and a drillable
 * flag. Each constructor ends in the same three-argument-expression Initialize overload, which
 * subscribes this element to the expressions' change events. Each handler this class attaches
 * calls SetDirty, and a change to the calculation's source column list also re-derives the data
 * type. Initiate reloads state in place, BuildCore turns it back into a ColumnElement, and
 * DisposeCore detaches the handlers and disposes the expressions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// Represents a column element in a model.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CachedColumnElement : CachedModelElement, IPivotableColumn
	{
		/// <summary>
		/// These three fields are readonly, so they can only be assigned from a constructor; the
		/// Initialize overloads fill them through out parameters, which the language allows only on
		/// that path.
		/// </summary>
		private readonly ColumnExpression columnsExpression;
		/// <summary>
		/// Built with RegisterAggregations and DeRegisterAggregations as callbacks that attach or
		/// detach a handler on an aggregation's own events.
		/// </summary>
		private readonly ReplaceableList<ColumnExpression> aggregationElements;
		private readonly ColumnExpression filterElement;
		private ColumnElementDataType dataType;
		private bool isDrillable;

		/// <summary>
		/// The library property key for datatype.
		/// </summary>
		private const string LibraryPropertyKeyDataType = "datatype";

		#region Constructors

		/// <summary>
		/// Takes the data type from the entry's "datatype" property and stops at the first match;
		/// if the property is absent it throws InformationModelException. All three expressions
		/// start empty, and isDrillable keeps its default of false.
		/// </summary>
		internal CachedColumnElement(InformationModelCache cache, LibraryEntry item)
				: base(cache, item, Elteno.Dxp.Forms.Properties.Resources.ColumnElementDisplayName)
		{
			string lVarType = null;
			foreach (string lProperty in item.Properties.Names)
			{
				if (lProperty == LibraryPropertyKeyDataType)
				{
					// Only the first value of the property is used.
					lVarType = item.Properties.GetProperty(lProperty)[0];
					break;
				}
			}

			if (lVarType == null)
			{
				throw new InformationModelException(InformationModelExceptionFaultCode.ColumnElementMissingLibraryProperty, "The following property is expected for column library item: " + LibraryPropertyKeyDataType);
			}

			dataType = DataTypes.ConvertToColumnElementDataType(lVarType);
			Initialize(out columnsExpression, out aggregationElements, out filterElement);
		}

		/// <summary>
		/// Each stored aggregation is wrapped in a ColumnExpression bound to this cache. The local
		/// list shares the field's name, which is why the field is written through
		/// this.aggregationElements.
		/// </summary>
		internal CachedColumnElement(InformationModelCache cache, ColumnElement element)
			: base(cache, element, Elteno.Dxp.Forms.Properties.Resources.ColumnElementDisplayName)
		{
			List<ColumnExpression> aggregationElements = new List<ColumnExpression>();
			foreach (SourceColumnExpression aggregation in element.Aggregations)
			{
				ColumnExpression expression = new ColumnExpression(cache, aggregation);
				aggregationElements.Add(expression);
			}
			this.Initialize(out columnsExpression, out this.aggregationElements,
				out filterElement, element.Calculation, aggregationElements, element.Filter);
			this.dataType = element.DataType;
			this.isDrillable = element.IsDrillable;
		}

		internal CachedColumnElement(InformationModelCache cache, string name, CachedFolderElement parent)
			: this(cache, name, new List<CachedDataSourceColumn>(), parent)
		{
		}

		/// <summary>
		/// The last base argument is true when initialColumns yields at least one item and false
		/// when it is empty.
		/// </summary>
		internal CachedColumnElement(InformationModelCache cache, string name,
			IEnumerable<CachedDataSourceColumn> initialColumns, CachedFolderElement parent)
			: base(cache, name, parent, ElementType.Column, Elteno.Dxp.Forms.Properties.Resources.ColumnElementDisplayName, initialColumns.GetEnumerator().MoveNext())
		{
			Initialize(out columnsExpression,
				out aggregationElements, out filterElement, new ColumnExpression(initialColumns),
				new List<ColumnExpression>(), new ColumnExpression());
			isDrillable = false;
			// When the columns share no single known type, including the empty case, dataType is
			// left as Undefined.
			TryGetAppropriateDataType(ColumnsExpression, out dataType);
		}

		/// <summary>
		/// Builds an element with no parent around one data source column. Its calculation text is
		/// "%1" over that single built column, and its data type is converted from the column's own
		/// type.
		/// </summary>
		internal CachedColumnElement(InformationModelCache cache, CachedDataSourceColumn dsColumn)
			: base(cache, dsColumn.Name, null, ElementType.Column, Elteno.Dxp.Forms.Properties.Resources.ColumnElementDisplayName, true)
		{
			Initialize(out columnsExpression,
				out aggregationElements, out filterElement,
				new SourceColumnExpression("%"  + 1.ToString(), new DataSourceColumn[]{ (DataSourceColumn)dsColumn.Build()}),
				new List<ColumnExpression>(), new SourceColumnExpression(string.Empty, new List<DataSourceColumn>()));
			isDrillable = false;
			dataType = DataTypes.ConvertToColumnElementDataType(dsColumn.DataType);
		}

		private void Initialize(out ColumnExpression columns, out ReplaceableList<ColumnExpression> aggregations,
			out ColumnExpression filter)
		{
			// Supplies empty calculation and filter expressions and an empty aggregation list.
			Initialize(out columns, out aggregations, out filter, new SourceColumnExpression(string.Empty, new List<DataSourceColumn>()),
				new List<ColumnExpression>(), new SourceColumnExpression(string.Empty, new List<DataSourceColumn>()));
		}

		private void Initialize(out ColumnExpression columns, out ReplaceableList<ColumnExpression> aggregations,
			out ColumnExpression filter, SourceColumnExpression initialColumns,
			IEnumerable<ColumnExpression> initialAggregations, SourceColumnExpression initialFilter)
		{
			// Wraps the source expressions in ColumnExpressions tied to this.Cache, which the base
			// constructor has already set.
			this.Initialize(out columns, out aggregations, out filter, new ColumnExpression(this.Cache, initialColumns),
				initialAggregations, new ColumnExpression(this.Cache, initialFilter));
		}

		/// <summary>
		/// Subscribes to the calculation's expression and column-list events, the aggregation
		/// list's item events, and the filter's expression and column-list events. DisposeCore
		/// removes the same set.
		/// </summary>
		private void Initialize(out ColumnExpression columns, out ReplaceableList<ColumnExpression> aggregations,
			out ColumnExpression filter, ColumnExpression initialColumns,
			IEnumerable<ColumnExpression> initialAggregations, ColumnExpression initialFilter)
		{
			columns = initialColumns;
			columns.Columns.ItemsChanged += new EventHandler(columns_sourceColumns_ItemsChanged);
			columns.ExpressionChanged += new EventHandler(columns_CalculationChanged);

			aggregations = new ReplaceableList<ColumnExpression>(initialAggregations,
				RegisterAggregations,
				DeRegisterAggregations);
			aggregations.ItemsChanged += new EventHandler(aggregations_ItemsChanged);
			aggregations.ItemChanged += new EventHandler(aggregations_ItemChanged);

			filter = initialFilter;
			filter.ExpressionChanged += new EventHandler(filter_CalculationChanged);
			filter.Columns.ItemsChanged += new EventHandler(filter_SourceColumns_ItemsChanged);
		}

		#endregion Constructors

		#region Dispose

		/// <inheritdoc/>
		protected override void DisposeCore()
		{
			// Handlers are detached before each expression is disposed, and base.DisposeCore runs
			// last.
			columnsExpression.Columns.ItemsChanged -= new EventHandler(columns_sourceColumns_ItemsChanged);
			columnsExpression.ExpressionChanged -= new EventHandler(columns_CalculationChanged);
			columnsExpression.Dispose();

			aggregationElements.ItemChanged -= new EventHandler(aggregations_ItemChanged);
			aggregationElements.ItemsChanged -= new EventHandler(aggregations_ItemsChanged);
			// Each aggregation is disposed before the list is cleared.
			foreach (ColumnExpression expression in aggregationElements)
			{
				expression.Dispose();
			}
			aggregationElements.Clear();

			filterElement.ExpressionChanged -= new EventHandler(filter_CalculationChanged);
			filterElement.Columns.ItemsChanged -= new EventHandler(filter_SourceColumns_ItemsChanged);
			filterElement.Dispose();

			base.DisposeCore();
		}

		#endregion Dispose

		#region Event handlers

		private void filter_SourceColumns_ItemsChanged(object sender, EventArgs e)
		{
			SetDirty();
		}

		private void filter_CalculationChanged(object sender, EventArgs e)
		{
			this.SetDirty();
		}

		private void columns_CalculationChanged(object sender, EventArgs e)
		{
			this.SetDirty();
		}

		private static void RegisterAggregations(ColumnExpression exp, EventHandler handler)
		{
			exp.ExpressionChanged += handler;
			exp.Columns.ItemsChanged += handler;
			exp.Columns.ItemChanged += handler;
		}

		private static void DeRegisterAggregations(ColumnExpression exp,
			EventHandler handler)
		{
			exp.ExpressionChanged -= handler;
			exp.Columns.ItemsChanged -= handler;
			exp.Columns.ItemChanged -= handler;
		}

		private void aggregations_ItemChanged(object sender, EventArgs e)
		{
			this.SetDirty();
		}

		private void aggregations_ItemsChanged(object sender, EventArgs e)
		{
			this.SetDirty();
		}

		private void columns_sourceColumns_ItemsChanged(object sender, EventArgs e)
		{
			ColumnElementDataType colType;

			// DataType is assigned only when all source columns agree on a type. Otherwise the
			// previous type is kept, and the element is still marked dirty.
			if (TryGetAppropriateDataType(ColumnsExpression, out colType))
			{
				DataType = colType;
			}
			this.SetDirty();
		}

		/// <summary>
		/// Returns the one type shared by all columns. For example, two columns that convert to the
		/// same type give that type and true. A column with an undefined external type, a column
		/// that converts to a different type, or no columns at all gives Undefined and false.
		/// </summary>
		private static bool TryGetAppropriateDataType(ColumnExpression expression, out ColumnElementDataType dataType)
		{
			bool isFirst = true;
			dataType = ColumnElementDataType.Undefined;
			foreach (CachedDataSourceColumn column in expression.Columns)
			{
				//Datatype is unknown
				if (column.DataType == ExternalDataType.Undefined)
				{
					dataType = ColumnElementDataType.Undefined;
					return false;
				}

				ColumnElementDataType colType = DataTypes.ConvertToColumnElementDataType(column.DataType);
				if (isFirst)
				{
					dataType = colType;
					isFirst = false;
				}
				else if (dataType != colType)
				{
					dataType = ColumnElementDataType.Undefined;
					return false;
				}
			}

			if (!isFirst)
			{
				return true;
			}

			dataType = ColumnElementDataType.Undefined;
			return false;
		}
		#endregion Event handlers

		#region CachedModelElement overrides

		/// <inheritdoc cref="CachedItem.Initiate"/>
		protected override void Initiate(InformationModelElement informationModelElement)
		{
			// The cast throws if the model element is not a ColumnElement.
			ColumnElement colElement = (ColumnElement)informationModelElement;

			List<ColumnExpression> aggregations = new List<ColumnExpression>();
			foreach (SourceColumnExpression agg in colElement.Aggregations)
			{
				aggregations.Add(new ColumnExpression(this.Cache, agg));
			}

			// Events are suppressed around the replacement, so a reload is not reported through
			// aggregations_ItemsChanged and its SetDirty call.
			aggregationElements.SuppressEvents();
			aggregationElements.Replace(aggregations);
			aggregationElements.ResumeEvents();

			// The calculation and filter objects are reinitiated in place rather than replaced, so
			// the handlers attached in Initialize stay attached.
			columnsExpression.Reinitiate(this.Cache, colElement.Calculation);
			filterElement.Reinitiate(this.Cache, colElement.Filter);

			// Fields are set directly, bypassing the setters, so a reload raises no
			// DataTypeChanged or DrillableChanged and does not call SetDirty.
			dataType = colElement.DataType;
			isDrillable = colElement.IsDrillable;

			base.Initiate(informationModelElement);
		}

		public override bool IsIncomplete
		{
			// An element with no source columns in its calculation counts as incomplete.
			get { return ColumnsExpression.Columns.Count == 0; }
		}

		/// <summary>
		/// Reading the properties here goes through LoadIfNecessary before the values are copied
		/// into the new ColumnElement.
		/// </summary>
		protected override InformationModelElement BuildCore(Guid id, Guid parentId)
		{
			List<SourceColumnExpression> aggColumns = new List<SourceColumnExpression>();
			foreach (ColumnExpression a in Aggregations)
			{
				aggColumns.Add(a.Build());
			}

			return new ColumnElement(
				ColumnsExpression.Build(),
				Filter.Build(),
				aggColumns,
				DataType,
				Drillable,
				id, Name, Description, Properties, parentId);
		}

		public override string IconKey
		{
			// Uses the enum member's name as the key, for example "Undefined" for an element with
			// no resolved type.
			get { return DataType.ToString(); }
		}

		public override Bitmap Icon
		{
			get { return ResourceMapperService.GetDataTypeIcon(DataType); }
		}

		#endregion CachedModelElement overrides

		#region Properties and events

		/// <summary>
		/// Raised when <see cref="DataType"/> is changed.
		/// </summary>
		public event EventHandler DataTypeChanged;

		/// <summary>
		/// Gets or sets the data type of this column element.
		/// </summary>
		public ColumnElementDataType DataType
		{
			get { return dataType; }

			set
			{
				// Only a real change raises DataTypeChanged and then marks the element dirty;
				// assigning the same value does nothing.
				if (dataType != value)
				{
					dataType = value;
					if (DataTypeChanged != null)
					{
						DataTypeChanged(this,EventArgs.Empty);
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets if this column is drillable
		/// </summary>
		public bool Drillable
		{
			// Loads the element's state before returning the flag.
			get
			{
				LoadIfNecessary();
				return isDrillable;
			}
			set
			{
				if (isDrillable != value)
				{
					isDrillable = value;
					if (DrillableChanged != null)
					{
						DrillableChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="Drillable"/> is changed.
		/// </summary>
		public event EventHandler DrillableChanged;

		/// <summary>
		/// Gets the columns in this column element.
		/// </summary>
		public ColumnExpression ColumnsExpression
		{
			get
			{
				LoadIfNecessary();
				return columnsExpression;
			}
		}

		/// <summary>
		/// Gets the aggregations in this column element.
		/// </summary>
		public ReplaceableList<ColumnExpression> Aggregations
		{
			get
			{
				LoadIfNecessary();
				return aggregationElements;
			}
		}

		/// <summary>
		/// Gets the filter in this column element.
		/// </summary>
		public ColumnExpression Filter
		{
			get
			{
				LoadIfNecessary();
				return filterElement;
			}
		}

		#endregion Properties and events

		#region IPivotableColumn Members

		/// <summary>
		/// The interface exposes the element's Guid as a string.
		/// </summary>
		string IPivotableColumn.Id
		{
			get
			{
				return this.Id.ToString();
			}
		}

		Bitmap IPivotableColumn.Icon
		{
			get
			{
				return Icon;
			}
		}

		ColumnElementDataType IPivotableColumn.DataType
		{
			get
			{
				return this.DataType;
			}
		}

		string IPivotableColumn.Name
		{
			get
			{
				return this.Name;
			}
		}

		#endregion
	}
}
