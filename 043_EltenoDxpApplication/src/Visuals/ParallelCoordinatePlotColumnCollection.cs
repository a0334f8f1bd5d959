/*
 * Keeps the ordered value columns of a parallel coordinate plot, along with a zoom window measured
 * in column positions from 0 to Count - 1. The ZoomRange setter clamps requested windows into that
 * span. A change to the items, a switch of manual zoom or an invalid range resets the window to
 * the full span. Adding, moving and removing columns each run inside one transaction. The
 * IZoomable members expose the position span and build zoom actions that find the live collection
 * again through a handle before writing ZoomRange. The zoom window, the manual flag and the active
 * column are undoable properties, serialized after the base collection's state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents collection of subset columns in a parallel coordinate plot.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 10)]
	public sealed class ParallelCoordinatePlotColumnCollection : ExpressionColumnCollection<ParallelCoordinatePlotColumn>, IZoomable
	{

		#region Lifecycle

		internal ParallelCoordinatePlotColumnCollection()
		{
			// The zoom window starts as the empty range, not the full span; it becomes the full
			// span the first time ResetZoomRange runs, for example after the items change.
			CreateProperty(PropertyNames.ZoomRange, out zoomRange, Data.Range.EmptyRange);
			CreateProperty(PropertyNames.ManualZoom, out manualZoom, false);
			CreateProperty(PropertyNames.ActivePlotColumnReference, out activePlotColumn, default(ParallelCoordinatePlotColumn));

		}

		#endregion

		#region Property Names class

		/// <summary>
		/// Represent a parallel coordinate plot column collection's properties' internal unique names.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : ExpressionColumnCollection<ParallelCoordinatePlotColumn>.PropertyNames
		{
			
			[ApiVersion("2.0")]
			public static readonly PropertyName ZoomRange = CreatePropertyName("ZoomRange");

			[ApiVersion("2.0")]
			public static readonly PropertyName ManualZoom = CreatePropertyName("ManualZoom");

			[ApiVersion("2.0")]
			public static readonly PropertyName ActivePlotColumnReference = CreatePropertyName("ActivePlotColumn");
		}

		#endregion

		#region Zoom

		/// <summary>
		/// Gets or sets the Zoom range for the Parallel coordinate plot
		/// </summary>
		public Data.Range ZoomRange
		{
			[ApiVersion("2.0")]
			get
			{
				return zoomRange.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				if (!value.IsValidRange)
				{
					ResetZoomRange();
				}
				else
				{
					// The span is at least [0, 0], even when the collection is empty. With 5
					// columns the span is [0, 4], so a requested [2, 9] is stored as [2, 4].
					Data.Range temporaryRange = Data.Range.Intersection(value, new Data.Range(0, Math.Max(0, Count - 1)));
					zoomRange.Value = temporaryRange;
				}
			}
		}
		/// <summary>
		/// Gets or sets a boolean value indicating if Zooming is enable or not.
		/// </summary>
		public bool ManualZoom
		{
			[ApiVersion("2.0")]
			get
			{
				return manualZoom.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				// Setting the flag and resetting the window happen in one transaction, so turning
				// manual zoom on or off always leaves the full span.
				Transactions.ExecuteTransaction(delegate
				{
					manualZoom.Value = value;
					ResetZoomRange();
				});
			}
		}
		#endregion

		/// <summary>
		/// Gets the <see cref="ParallelCoordinatePlotColumn"/> corresponding to a specified data column in this collection.
		/// </summary>
		/// <param name="name">The name of the data column.</param>
		/// <returns>An instance of <see cref="ParallelCoordinatePlotColumn"/> or <see langword="null"/> if the specified data column is not contained in this collection.</returns>
		[ApiVersion("2.0")]
		public ParallelCoordinatePlotColumn GetColumnByName(string name)
		{
			// This is a linear scan in collection order. If two columns share a data column name,
			// the earlier one is returned; if none match, null is returned.
			foreach (ParallelCoordinatePlotColumn column in this)
			{
				if (column.DataColumnName == name)
					return column;
			}
			return null;
		}

		#region Active Plot Column

		/// <summary>
		/// Gets or sets the active plot column. 
		/// </summary>
		/// <remarks>
		/// The default value for this property is <see langword="null"/>.
		/// </remarks>
		public ParallelCoordinatePlotColumn ActivePlotColumnReference
		{
			[ApiVersion("2.0")]
			get
			{
				return activePlotColumn.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				activePlotColumn.Value = value;
			}
		}
		#endregion
		
		#region Add, Remove, Move Subsets

		/// <summary>
		/// Move column subset up
		/// </summary>
		[ApiVersion("2.0")]
		public void MoveUp(IList<int> columnsIndexes)
		{
			// Indexes are processed in the given order, so ascending input keeps the relative
			// order. For [1, 2], column 1 moves to 0 and then column 2 moves to 1.
			Transactions.ExecuteTransaction(delegate()
			{
				foreach (var columnIndex in columnsIndexes)
					Move(columnIndex, columnIndex - 1);
			});
		}

		/// <summary>
		/// Move column subset down
		/// </summary>
		[ApiVersion("2.0")]
		public void MoveDown(IList<int> columnsIndexes)
		{
			Transactions.ExecuteTransaction(delegate()
			{
				// Indexes are walked from last to first so that neighbours do not displace each
				// other. For ascending [1, 2], column 2 moves to 3 first, then column 1 moves to
				// 2.
				for(var i = columnsIndexes.Count - 1; i >= 0; i--)
					Move(columnsIndexes[i], columnsIndexes[i] + 1);
			});
		}

		/// <summary>
		/// Adds new columns
		/// </summary>
		[ApiVersion("2.0")]
		public void AddSubset(IList<string> columns)
		{
			// The aggregation flag and the data table are read once, before the transaction, so
			// every added column refers to the same table.
			bool aggregate = Context.GetAncestor<ParallelCoordinatePlot>().IsAggregationEnabled();
			DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;

			Transactions.ExecuteTransaction(delegate()
			{
				foreach (var column in columns)
				{
					QualifiedName name = new QualifiedName(column, dataTable.Name);
					PlotExpressionParsed expression = PlotExpressionParsed.ColumnContinuous(name);

					if (aggregate)
					{
						// When aggregation is on, the column is wrapped in the first aggregation
						// method the registry lists for its data type. If the registry lists none,
						// the plain continuous expression is kept.
						var defaultAggregationType = dataTable.Capabilites.MethodRegistry.FindAggregationMethods(dataTable.Columns[column].DataType).FirstOrDefault();
						if (defaultAggregationType != null)
							expression = PlotExpressionParsed.SingleColumnMethodContinuous(defaultAggregationType.Name, name, null);
					}

					var plotCoordinateColumn = new ParallelCoordinatePlotColumn(expression);
					Add(plotCoordinateColumn);
				}
			});
		}


		/// <summary>
		/// Removes subset column.
		/// </summary>
		[ApiVersion("2.0")]
		public void RemoveSubset(IList<int> columnsIndexes)
		{
			Transactions.ExecuteTransaction(delegate()
			{
				// Removal runs from the last listed index back to the first, so with ascending
				// input the lower indexes still point at the intended columns. For [1, 3], index 3
				// is removed before index 1.
				for (var i = columnsIndexes.Count - 1; i >= 0; i--)
					RemoveAt(columnsIndexes[i]);
			});
		}

		#endregion

		#region Events

		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Every change to Items resets the zoom window, so a window never outlives an add,
			// move or removal.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, ItemsChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.Items));
		}

		private void ItemsChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			ResetZoomRange();
		}

		#endregion

		#region Private methods

		private void ResetZoomRange()
		{
			// Math.Max gives [0, 0] for an empty collection instead of [0, -1].
			zoomRange.Value = new Data.Range(0, Math.Max(0, Count - 1));
		}

		#endregion

		#region Serialization

		private ParallelCoordinatePlotColumnCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.ManualZoom, out manualZoom);
			DeserializeProperty(info, context, PropertyNames.ZoomRange, out zoomRange);
			DeserializeProperty(info, context, PropertyNames.ActivePlotColumnReference, out activePlotColumn);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info,
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, zoomRange);
			SerializeProperty(info, context, manualZoom);
			SerializeProperty(info, context, activePlotColumn);
		}

		#endregion
		
		#region IZoomable Members

		Trigger IZoomable.RangeTrigger
		{
			get
			{
				// Zoom consumers re-evaluate when the zoom window, the items or the manual zoom
				// flag changes.
				return Trigger.CreatePropertyTrigger(this, PropertyNames.ZoomRange, PropertyNames.Items, PropertyNames.ManualZoom);
			}
		}

		bool IZoomable.CanZoom
		{
			// Zooming is offered only while ManualZoom is set.
			get { return manualZoom.Value; }
		}

		bool IZoomable.IsAwaitingStreamingData
		{
			get { return false; }
		}

		bool IZoomable.IsCategorical
		{
			get { return false; }
		}

		bool IZoomable.Reversed
		{
			get { return false; }
		}

		Data.Range IZoomable.Range
		{
			get	
			{ 
				return  new Data.Range(0, Math.Max(0, Count - 1));
			}
		}

		NullableRange IZoomable.SymbolicZoomRange
		{
			get
			{
				Data.Range range = ZoomRange;
				// Both bounds are copied from the stored window, so neither end of the symbolic
				// range is left open.
				return new NullableRange(range.Low, range.High);
			}
		}

		Data.Range IZoomable.ZoomRange
		{
			get { return zoomRange.Value; }
		}

		Action IZoomable.CreateZoomAction(NullableRange range)
		{
			// The handle lets the returned action run later and act on whatever live node is
			// attached at that time. If nothing is attached, the action does nothing.
			var handle = new DocumentNodeHandle<ParallelCoordinatePlotColumnCollection>(this);
			
			return delegate
			{
				if (handle.AttachedLiveNode != null)
				{
					double low = range.Low.GetValueOrDefault();
					// A missing low bound becomes 0 and a missing high bound becomes the last
					// column position. The result still goes through the ZoomRange setter, which
					// clamps it or resets it.
					double high = range.High.HasValue ? range.High.GetValueOrDefault() : Count - 1;
					handle.AttachedLiveNode.ZoomRange = new Data.Range(low, high);
				}
			};
		}

		void IZoomable.Reset()
		{
			ResetZoomRange();
		}

		[DoNotUseOutsideAssembly]
		internal void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.Items));
			// Plot data is recomputed when columns are added, removed or reordered, or when the
			// DataConfiguration of any ExpressionColumn in this subtree changes.
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration));
		}

		internal void AddExpressionColumns(IList<IExpressionColumn> columns)
		{
			foreach (ParallelCoordinatePlotColumn column in this)
			{
				// Each column contributes its data configuration to the caller's list, in
				// collection order.
				columns.Add(column.DataConfiguration);
			}
		}
		#endregion

		#region Property fields
		private readonly UndoableCrossReferenceProperty<ParallelCoordinatePlotColumn> activePlotColumn;
		private readonly UndoableProperty<Data.Range> zoomRange;
		private readonly UndoableProperty<bool> manualZoom;
		#endregion
	}
}
