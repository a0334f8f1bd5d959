/*
 * Decides whether dragged axis expressions, expression lists or data columns may be dropped on an
 * axis or other expression adapter, and applies the drop. QueryDrop and PerformDrop both normalize
 * the drop index and action through ValidateArgs and build the dragged expression through
 * GetDragExpressions, so both see the same input. A drag that starts and ends on the same adapter
 * is a rearrange and reorders in place. Any other drop inserts into, or merges over, the target's
 * expressions. SetOperationCompleted then decides whether the source adapter loses what was
 * dragged, based on the drag effect that QueryDrop set earlier.
 */
namespace Elteno.Dxp.Forms.Visuals
{
	using System;
	using System.Data;
	using System.Linq;
	using System.Windows.Forms;
	using log4net;
	using Elteno.Dxp.Application.ExpressionAdapter;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Forms.Components;
	using Elteno.Dxp.Framework.Services;
	using DataTable = Elteno.Dxp.Data.DataTable;

	/// <summary>
	/// Helper methods for drag drop scenarios involving an axis or similar expression adapter. Contains
	/// methods for performing drop.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class DataDragDropHelper
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(DataDragDropHelper));

		/// <summary>
		/// Perform drop remove operation.
		/// </summary>
		public static void PerformDropRemove(DropAction dropAction, DragEventArgs drgevent)
		{
			// Passing false means that when the drag effect is Move, the dragged expression, or
			// all of them for index -2, is removed from the source adapter.
			SetOperationCompleted(drgevent, false);
		}
		
		//// NOTE: Heuristic for allowing removal of colname levels only when there are other axes
		//// with multiple choice expression lists in the visualization.
		private static bool ValidateTypes(IExpressionAdapter adapter, PlotExpressionParsed expressions)
		{
			// Adapters whose node is not a data axis are not type-checked at all.
			IDataAxis targetAxis = adapter.Node as IDataAxis;
			if (targetAxis == null)
			{
				return true;
			}

			// Checks run only when the plot data model has a view; otherwise every expression is
			// accepted.
			if (targetAxis.GetService<PlotDataModel>().View != null)
			{
				foreach (var expression in expressions.AxisExpressions)
				{
					// An axis with no categorical part is treated as continuous and rejects
					// expressions flagged as not allowed there.
					if (targetAxis.Categorical == null)
					{
						if (expression.IsSimpleExpressionNotAllowedOnContinuousAxis)
						{
							return false;
						}
					}
					else
					{
						// The first column-names level found decides the result for the whole
						// drop, because each branch below returns.
						if (expression.IsColumnNamesLevel)
						{
							if (targetAxis.GetAncestor<CrossTablePlot>() != null)
							{ 
								////colname levels allowed when dropping on x- or y-axis in CrossTablePlot
								return true; 
							}

							//// Colname levels will only be allowed if other continuous
							//// axes have select-multiple expression lists
							var visualization = targetAxis.GetAncestor<Visualization>();
							// Looks for a different continuous axis in the same visualization that
							// accepts multiple expressions; one is enough to allow the level.
							foreach (var axis in visualization.GetAxes())
							{
								if (axis.Continuous != null && axis.Configuration.SupportsMultipleExpressions && axis != targetAxis)
								{
									return true;
								}
							}

							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Query if drop is allowed.
		/// </summary>
		public static bool QueryDrop(IDataAxis dropAxis, int dropIndex, DropAction dropAction, DragEventArgs drgevent)
		{
			return QueryDrop(WrapAxis(dropAxis), dropIndex, dropAction, drgevent);
		}

		/// <summary>
		/// Query if drop is allowed.
		/// </summary>
		public static bool QueryDrop(IExpressionAdapter adapter, int dropIndex, DropAction dropAction, DragEventArgs drgevent)
		{
			try
			{
				// Resetting the effect first leaves every early false return showing no drop.
				drgevent.Effect = DragDropEffects.None;
				// May throw for a null adapter, an out-of-range index or an unknown action; the
				// catch below logs the error and rethrows it.
				ValidateArgs(adapter, ref dropIndex, ref dropAction);
			
				DataTable dataTable = adapter.DataTable;
				if (dataTable == null || !ValidateDragData(drgevent))
				{
					return false;
				}

				// An invalid dragged expression list comes back empty, so the drop is refused
				// below.
				var dragExpression = GetDragExpressions(drgevent, dataTable);

				if (dragExpression.IsEmpty)
				{
					return false;
				}

				// Adapters that disallow categorical content refuse column-names or subset
				// expressions.
				if (!adapter.AllowCategorical)
				{
					if (dragExpression.AxisExpressions.Any(expression => expression.IsColumnNamesOrSubsets))
					{
						return false;
					}
				}

				if (adapter.ProhibitEditing)
				{
					return false;
				}

				var dataColumns = DragDropHelper.GetDataColumns(drgevent.Data);
				if (dataColumns != null)
				{
					if (dataColumns.Any(c => !adapter.SupportsDataType(c.DataType)))
					{
						// Ignore drops if any of the columns has a datatype not supported by the adapter
						return false;
					}
					// A column whose ancestor table differs from the adapter's table is accepted
					// only if the adapter allows continuous expressions and supports aggregation.
					if (dataColumns.Any(c => ((DataTable)dataTable != (DataTable)c.GetAncestor<DataTable>())))
					{
						// Ignore drops from other data tables if categorical only
						if (!adapter.AllowContinuous || !adapter.SupportsAggregation())
						{
							return false;
						}
					}
				}

				bool dragAllowed = false;
				// For a rearrange, only a single-expression Insert can be allowed; Merge or
				// multi-part drags stay refused.
				if (IsRearranging(drgevent, adapter))
				{
					if (dropAction == DropAction.Insert && dragExpression.IsSingle)
					{
						var singlePartDragExpression = dragExpression.GetPartAsPlotExpression(0);
						// Ends at the position of the matching expression in the adapter's current
						// list, counted from 0.
						int rearrangeIndex = -1;
						foreach (var axisExpression in adapter.InternalExpressions.AxisExpressions)
						{
							rearrangeIndex++;
							var singlePartRearrangeExpression = axisExpression.AsPlotExpressionWithoutPreprocessor();
							if (singlePartRearrangeExpression.IsEqualTo(singlePartDragExpression, true, false))
							{
								break;
							}
						}

						// The two insert slots around the dragged expression's own position would
						// leave the order unchanged. For example, with the expression at 2,
						// indexes 2 and 3 are refused and 0, 1 or 4 are allowed.
						dragAllowed = dropIndex < rearrangeIndex || dropIndex > rearrangeIndex + 1;
					}
				}
				else if (dropIndex < 0)
				{
					dragAllowed = ValidateTypes(adapter, dragExpression);
				}
				else
				{
					dragAllowed = ValidateTypes(adapter, dragExpression);
				}

				return UpdateDragEffect(drgevent, adapter, dragAllowed);
			}
			catch (Exception ex)
			{
				// Errors are logged before rethrowing so a failing drag leaves a trace even if the
				// caller swallows it.
				log.Error("Drag failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Perform drop operation.
		/// </summary>
		public static void PerformDrop(IDataAxis dropAxis, int dropIndex, DropAction dropAction, DragEventArgs drgevent)
		{
			PerformDrop(WrapAxis(dropAxis), dropIndex, dropAction, drgevent);
		}

		/// <summary>
		/// Perform drop operation.
		/// </summary>
		public static void PerformDrop(IExpressionAdapter dropAxis, int dropIndex, DropAction dropAction, DragEventArgs drgevent)
		{
			// ValidateArgs may turn an Insert on an empty adapter into a Merge at -1, which the
			// Merge branch below handles.
			ValidateArgs(dropAxis, ref dropIndex, ref dropAction);

			var dragExpression = GetDragExpressions(drgevent, dropAxis.DataTable);
			if (dragExpression.IsEmpty)
			{
				return;
			}

			PlotExpressionParsed newExpressions = null;
			// A rearrange removes and reinserts within the same adapter, so no heuristics run and
			// nothing is removed from a source.
			if (IsRearranging(drgevent, dropAxis) && dropAction == DropAction.Insert)
			{
				int rearrangeIndex = 0;
				foreach (AxisExpressionParsed expression in dropAxis.InternalExpressions.AxisExpressions)
				{
					if (expression.IsEqualTo(dragExpression.AxisExpressions[0],
					                         true,
					                         false))
					{
						break;
					}
					rearrangeIndex++;
				}

				// After removing the dragged expression, later slots shift left by one. For
				// example, [A,B,C] with A at 0 dropped at 2 becomes index 1: removing gives [B,C],
				// inserting gives [B,A,C].
				if (dropIndex > rearrangeIndex)
				{
					dropIndex--;
				}

				newExpressions = dropAxis
					.InternalExpressions.RemoveAt(rearrangeIndex)
					.Insert(dropIndex, dragExpression);

				// True is passed because the removal above already happened; false would remove
				// the expression from the source a second time.
				SetOperationCompleted(drgevent, true);
				dropAxis.SetExpressionsWithoutHeuristics(newExpressions);
				return;
			}
			
			PlotExpressionParsed targetExpression = dropAxis.InternalExpressions;
			// Merge replaces rather than adds. A negative index discards all current expressions
			// but keeps their continuous or categorical kind, while a valid index removes only
			// that one expression.
			if (dropAction == DropAction.Merge)
			{
				if (dropIndex < 0)
				{
					targetExpression = targetExpression.IsContinuous ? PlotExpressionParsed.EmptyContinuous : PlotExpressionParsed.EmptyCategorical;
					dropIndex = 0;
				}
				else
				{
					// The dragged expression is then inserted at the same index, so [A,B,C] merged
					// at 1 with D becomes [A,D,C].
					targetExpression = targetExpression.RemoveAt(dropIndex);
				}
			}

			// Indexes -1 and -2 are turned into 0, so a negative index inserts at the front.
			var safeIndex = dropIndex;
			if (safeIndex == -1 || safeIndex == -2)
			{
				safeIndex = 0;
			}

			// An empty target takes the dragged expression unchanged, keeping its own continuous
			// or categorical kind.
			if (targetExpression.IsEmpty)
			{
				newExpressions = dragExpression;
			}
			else
			{
				// Otherwise the dragged expression is converted to the target's kind before
				// insertion.
				dragExpression = targetExpression.IsContinuous ? dragExpression.MakeContinuous() : dragExpression.MakeCategorical();
				newExpressions = targetExpression.Insert(safeIndex, dragExpression);
			}

			// Within one plot the source is told the operation is not complete, so a Move effect
			// removes the dragged expression from its source adapter. Across plots nothing is
			// removed.
			SetOperationCompleted(drgevent, !IsMoveWithinPlot(drgevent, dropAxis));
			// Passes the range of newly inserted positions. For example, two expressions inserted
			// at 1 give start 1 and end 3.
			dropAxis.SetExpressionsWithHeuristics(newExpressions, safeIndex, safeIndex + dragExpression.AxisExpressions.Count);
		}

		/// <summary>
		/// Check if dragging data within a plot. <paramref name="dropVisual"/> can not
		/// be null.
		/// </summary>
		public static bool IsMoveWithinPlot(DragEventArgs drgevent, VisualContent dropVisual)
		{
			// KeyState bit value 8 is the Ctrl key in WinForms drag events; holding it forces a
			// copy.
			if ((drgevent.KeyState & (1 << 3)) != 0)
			{
				//// Ctrl key is pressed -> never move within plot
				return false;
			}

			VisualContent dragVisual = null;
			// Only axis drag data records a source adapter, so columns or expressions dragged from
			// elsewhere never count as a move.
			if (drgevent.Data.SafeGetDataPresent(typeof(AxisDragDropData)))
			{
				var adapter = ((AxisDragDropData)drgevent.Data.GetData(typeof(AxisDragDropData))).ExpressionAdapter;
				if (adapter != null)
				{
					dragVisual = adapter.Node.Context.GetService<VisualContent>();
				}
			}

			// Both visuals must be found and be the same instance.
			return dragVisual != null && dragVisual == dropVisual;
		}

		/// <summary>
		/// Check if dragging data within a plot. <paramref name="dropTarget"/> can not
		/// be null.
		/// </summary>
		public static bool IsMoveWithinPlot(DragEventArgs drgevent, IExpressionAdapter dropTarget)
		{
			VisualContent dropVisual = dropTarget.GetService<VisualContent>();
			return IsMoveWithinPlot(drgevent, dropVisual);
		}

		/// <summary>
		/// Set drag completed for <paramref name="drgevent"/> to <paramref name="value"/>
		/// </summary>
		public static void SetOperationCompleted(DragEventArgs drgevent, bool value)
		{
			// Does nothing unless the drag came from an axis and the effect is Move with value
			// false.
			if (drgevent.Data.SafeGetDataPresent(typeof(AxisDragDropData)))
			{
				var dragDropData = (AxisDragDropData)drgevent.Data.GetData(typeof(AxisDragDropData));
				if (drgevent.Effect == DragDropEffects.Move && !value)
				{
					// Index -2 means the whole expression list was dragged.
					if (dragDropData.Index == -2)
					{
						// The count is read once, and index 0 is removed that many times, because
						// each removal shifts the remaining expressions down.
						int expressionCount = dragDropData.ExpressionAdapter.InternalExpressions.AxisExpressions.Count;
						for (int i = 0; i < expressionCount; i++)
						{
							dragDropData.ExpressionAdapter.RemoveExpression(0);
						}
					}
					else
					{
						dragDropData.ExpressionAdapter.RemoveExpression(dragDropData.Index);
					}
				}
			}
		}

		private static IExpressionAdapter WrapAxis(IDataAxis axis)
		{
			// A null axis yields a null adapter, which ValidateArgs then rejects.
			return axis != null ? new PlotAxisExpressionAdapter(axis) : null;
		}

		private static void ValidateArgs(IExpressionAdapter adapter, ref int dropIndex, ref DropAction dropAction)
		{
			Robustness.ValidateArgumentNotNull("adapter", adapter);

			// The valid index range depends on the action and on this count.
			int axisCount = adapter.InternalExpressions.AxisExpressions.Count;
			switch (dropAction)
			{
				case DropAction.Insert:
					// Insert accepts -2 through the count, where the count itself means after the
					// last expression.
					Robustness.ValidateArgumentRange("dropIndex", -2, axisCount, dropIndex);
					// An empty adapter has nothing to insert between, so the drop becomes a merge
					// at the dynamic end.
					if (axisCount == 0)
					{
						dropAction = DropAction.Merge;
						dropIndex = -1;
					}
					break;

				case DropAction.Merge:
					// Merge must name an existing expression, so the upper bound is the count
					// minus one.
					Robustness.ValidateArgumentRange("dropIndex", -2, axisCount - 1, dropIndex);
					// With a single expression, -1 makes PerformDrop replace the whole list with
					// an empty one of the same kind before inserting.
					if (axisCount == 1)
					{
						// Translate drop index to drop at the dynamic end.
						dropIndex = -1;
					}
					break;

				default:
					Robustness.ValidateEnum("dropAction", typeof(DropAction), dropAction);
					break;
			}
		}

		private static bool UpdateDragEffect(DragEventArgs drgevent, IExpressionAdapter dropTarget, bool dragAllowed)
		{
			if (dragAllowed)
			{
				// Move is chosen only within the same plot, which SetOperationCompleted later uses
				// to remove the source expression.
				if (IsMoveWithinPlot(drgevent, dropTarget))
				{
					drgevent.Effect = DragDropEffects.Move;
				}
				else
				{
					drgevent.Effect = DragDropEffects.Copy;
				}
			}

			return dragAllowed;
		}

		private static bool IsRearranging(DragEventArgs drgevent, IExpressionAdapter adapter)
		{
			IExpressionAdapter dragSource = null;
			if (drgevent.Data.SafeGetDataPresent(typeof(AxisDragDropData)))
			{
				dragSource = ((AxisDragDropData)drgevent.Data.GetData(typeof(AxisDragDropData))).ExpressionAdapter;
			}
			// Reference comparison; true only when the drag started on this very adapter instance.
			return dragSource == adapter;
		}

		private static bool ValidateDragData(DragEventArgs drgevent)
		{
			// Accepts axis drag data, expression lists or data columns; any other payload is
			// refused.
			if (drgevent.Data.SafeGetDataPresent(typeof(AxisDragDropData)) ||
					drgevent.Data.ContainsExpressions() ||
					drgevent.Data.ContainsDataColumns())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Get expressions in drag data. Expressions is returned qualified with <paramref name="targetDataTable"/> if dragging different data tables.
		/// </summary>
		public static PlotExpressionParsed GetDragExpressions(DragEventArgs drgevent, DataTable targetDataTable)
		{
			// The empty continuous default is returned when no supported payload is present.
			PlotExpressionParsed dragExpression = PlotExpressionParsed.EmptyContinuous;
			if (drgevent.Data.SafeGetDataPresent(typeof(AxisDragDropData)))
			{
				AxisDragDropData dragDropData = (AxisDragDropData)drgevent.Data.GetData(typeof(AxisDragDropData));
				if (dragDropData.ExpressionAdapter != null)
				{
					var dragDataTable = dragDropData.ExpressionAdapter.DataTable;
					if (dragDataTable != null)
					{
						// Names are qualified with the source table's name when the source and
						// target tables differ.
						bool qualify = !dragDataTable.Equals(targetDataTable);
						// Index -2 takes the source's whole expression list; otherwise only the
						// one part at that index is taken.
						if (dragDropData.Index == -2)
						{
							PlotExpressionParsed newDragExpression = dragDropData.ExpressionAdapter.InternalExpressions;
							dragExpression = qualify ? newDragExpression.QualifyNames(dragDataTable.Name) : newDragExpression;
						}
						else
						{
							PlotExpressionParsed newDragExpression = dragDropData.ExpressionAdapter.InternalExpressions.GetPartAsPlotExpression(dragDropData.Index);
							dragExpression = qualify ? newDragExpression.QualifyNames(dragDataTable.Name) : newDragExpression;
						}
					}
				}
			}
			else if (drgevent.Data.ContainsExpressions())
			{
				// Expressions are parsed against the target table and appended in drag order.
				foreach (var expression in drgevent.Data.GetExpressions())
				{
					var newDragExpression = PlotExpressionParsed.Create(expression, targetDataTable);
					// One invalid expression discards the whole drag, so the result is empty and
					// the drop is refused.
					if (!newDragExpression.IsValid)
					{
						dragExpression = PlotExpressionParsed.EmptyContinuous;
						break;
					}

					dragExpression = dragExpression.Add(newDragExpression);
				}
			}
			else if (drgevent.Data.ContainsDataColumns())
			{
				PlotExpressionParsed newDragExpression = PlotExpressionParsed.EmptyContinuous;
				foreach (var dataColumn in drgevent.Data.GetDataColumns())
				{
					// A hierarchy column switches everything gathered so far to categorical and
					// adds its level 0. Later plain columns then follow the categorical kind, so
					// [X, H, Y] yields categorical X, H level 0 and categorical Y.
					if (dataColumn.IsHierarchyColumn)
					{
						newDragExpression = newDragExpression.MakeCategorical();
						newDragExpression = newDragExpression.Add(PlotExpressionParsed.PrunedHierarchyLevelCategorical(dataColumn.Name, 0, null));
					}
					else
					{
						PlotExpressionParsed column = newDragExpression.IsContinuous ?
							PlotExpressionParsed.ColumnContinuous(dataColumn.QualifiedName) :
							PlotExpressionParsed.ColumnCategorical(dataColumn.QualifiedName);
						newDragExpression = newDragExpression.Add(column);
					}
				}

				dragExpression = newDragExpression;
			}

			return dragExpression;
		}

		/// <summary>
		/// Checks if dragged object is a column or data table
		/// </summary>
		public static bool IsDataColumnDragged(DragEventArgs dragEventArgs)
		{
			// True for axis drag data or data columns; a drag carrying only expressions does not
			// count.
			return dragEventArgs.Data.SafeGetDataPresent(typeof(AxisDragDropData)) ||
				dragEventArgs.Data.ContainsDataColumns();
		}
	}
}
