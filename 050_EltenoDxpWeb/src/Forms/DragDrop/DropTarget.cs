/*
 * Represents one icon in a drag-and-drop target area and also holds shared drop logic. An instance
 * keeps an icon path, a description and its callbacks. Layout fixes the bounds, ToBundle
 * serializes the target with the current Enabled result, and PerformDrop runs the drop callback.
 * The static GetDragExpressions merges the dragged expressions into one plot expression.
 * ExecuteDropExpressionTransaction applies that expression to a target axis, first removing the
 * item from its source tray when it was moved, not copied, within the same visual content.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Services;
using Elteno.Dxp.Web.Forms.DragDrop;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
	[DoNotUseOutsideAssembly]
	internal class DropTarget
	{
		public DropTarget(
			string imagePath,
			string description,
			Action<JsonBundle> onDropCallback,
			Func<bool> enabledCallback = null,
			Action<JsonBundle> onMouseOverCallback = null)
		{
			this.description = description;
			this.imagePath = imagePath;
			this.onDropCallback = onDropCallback;
			this.enabledCallback = enabledCallback;
			this.onMouseOverCallback = onMouseOverCallback;
		}

		public Rectangle Bounds { get; set; }

		public string Description => this.description;

		/// <summary>
		/// A target without an enabled callback is always enabled. Otherwise the callback runs on
		/// every read, including each ToBundle call.
		/// </summary>
		public bool Enabled => this.enabledCallback == null || this.enabledCallback();

		public int Id { get; set; }

		public string ImagePath => this.imagePath;

		public Action<JsonBundle> OnMouseOverCallback => this.onMouseOverCallback;

		/// <summary>
		/// Returns the empty continuous expression when there is no table or no data manager. It
		/// does the same when any dragged expression fails to parse, so one bad item rejects the
		/// whole drag.
		/// </summary>
		public static PlotExpressionParsed GetDragExpressions(JsonBundle dragData, DataTable targetDataTable)
		{
			var manager = targetDataTable?.Context.GetService<Dxp.Data.DataManager>();
			if (manager == null)
			{
				return PlotExpressionParsed.EmptyContinuous;
			}

			var retVal = PlotExpressionParsed.EmptyContinuous;

			var expressions = DropTargetArea.GetExpressions(dragData);
			if (expressions.Count > 0)
			{
				foreach (var expression in expressions)
				{
					var exp = PlotExpressionParsed.Create(expression, targetDataTable);

					if (!exp.IsValid)
					{
						// If we can't make a drag string out of all nodes, we can't make an expression.
						retVal = PlotExpressionParsed.EmptyContinuous;
						break;
					}

					var ce = ColumnExpressionParsed.Create(expression);
					if (ce.IsValid)
					{
						if (ce.IsSimpleColumn)
						{
							// A plain hierarchy column is replaced by its level-0 pruned hierarchy
							// expression, which forces the result to be categorical.
							if (manager.TryGetDataColumnFromColumnName(expression, out var column) && column.IsHierarchyColumn)
							{
								retVal = retVal.MakeCategorical();
								retVal = retVal.Add(PlotExpressionParsed.PrunedHierarchyLevelCategorical(column.Name, 0, null));
								continue;
							}
						}
						else if (ce.IsSimplePrunedHierarchyLevel)
						{
							// Pruned hierarchy levels also force the result categorical; any other
							// expression is added as parsed.
							retVal = retVal.MakeCategorical();
							retVal = retVal.Add(exp);
							continue;
						}
					}

					retVal = retVal.Add(exp);
				}
			}

			return retVal;
		}

		public static void PerformDrop(Visualization visualization, IExpressionAdapter dropAxis, JsonBundle dragData)
		{
			var droppedExpression = GetDragExpressions(dragData, visualization.Data.DataTableReference);

			if (droppedExpression.IsEmpty)
			{
				return;
			}

			ExecuteDropExpressionTransaction(dropAxis, dragData, droppedExpression, -1, -1);
		}

		public static void ExecuteDropExpressionTransaction(IExpressionAdapter targetAxis, JsonBundle data, PlotExpressionParsed expression, int firstIndex, int lastIndex)
		{
			targetAxis.Node.Transactions.ExecuteTransaction(() =>
			{
				// The item is taken out of its source first only when it is moved from an axis
				// tray in the same visual content and that tray's adapter supports removal.
				if (IsMoveWithinVisualContent(targetAxis.Node, data, out var sourceAxisTrayWebView, out var draggedItemIndex) &&
					sourceAxisTrayWebView.LiveAdapter.SupportsRemove)
				{
					var liveAdapter = sourceAxisTrayWebView.LiveAdapter;
					// When source and target are the same node, setting the expressions handles
					// the reorder on its own.
					if (targetAxis.Node.DocumentNodeId == liveAdapter.Node.DocumentNodeId)
					{
						// No need to remove it from the same axis tray - just use SetExpressionsWithHeuristics with the new expression.
						targetAxis.SetExpressionsWithHeuristics(expression, firstIndex, lastIndex);
						return;
					}

					// A collapsed drag clears the whole source axis: empty for continuous, "<>"
					// for categorical. Otherwise only the dragged item is removed.
					if (data.GetBool("isCollapsed", false))
					{
						liveAdapter.Expression = liveAdapter.InternalExpressions.IsContinuous
							? string.Empty
							: "<>";
					}
					else
					{
						liveAdapter.RemoveExpression(draggedItemIndex);
					}
				}

				targetAxis.SetExpressionsWithHeuristics(expression, firstIndex, lastIndex);
			});
		}

		public void Layout(Point targetLocation)
		{
			// A 40×40 icon plus 4 px of width and 16 px of height gives a 44×56 rectangle anchored
			// at the location.
			var imageSize = new Size(40, 40);
			this.Bounds = new Rectangle(targetLocation, imageSize + new Size(4, 16));
		}

		public void PerformDrop(JsonBundle dragEventArgs)
		{
			this.onDropCallback(dragEventArgs);
		}

		public JsonBundle ToBundle()
		{
			var jsonBundle = new JsonBundle
			{
				["bounds"] = this.Bounds.ToBundle(),
				["description"] = this.Description,
				["enabled"] = this.Enabled,
				["imagePath"] = this.ImagePath,
				["id"] = this.Id
			};
			return jsonBundle;
		}

		private static bool IsMoveWithinVisualContent(DocumentNode node, JsonBundle droppedData, out AxisTrayWebView sourceAxisTrayWebView, out int draggedItemIndex)
		{
			sourceAxisTrayWebView = null;
			draggedItemIndex = -1;

			// Control modifies an operation to copy.
			bool copy = droppedData.GetBundle("modifierKeys")?.GetBool("control", false) == true;

			if (copy)
			{
				return false;
			}

			// Without a viewId, or if the view is not an axis tray, the drop is not treated as a
			// move.
			if (droppedData.TryGetGuid("viewId", out Guid viewId))
			{
				var sourceVisualContent = node.Context.GetAncestor<VisualContent>();
				if (node.GetService<WebViewRegistry>().TryGetView(viewId, out IWebView view))
				{
					sourceAxisTrayWebView = view as AxisTrayWebView;
					if (sourceAxisTrayWebView != null)
					{
						// Both views should be part of the same visual content.
						var sourceAxisTrayVisualContent = sourceAxisTrayWebView.Model.Context.GetAncestor<VisualContent>();
						if (sourceVisualContent == sourceAxisTrayVisualContent)
						{
							// Index 0 is used when the drag data carries no dragged item index.
							draggedItemIndex = droppedData.GetInt("draggedItemIndex", 0);
							return true;
						}
					}
				}
			}

			return false;
		}

		private readonly string description;

		private readonly Func<bool> enabledCallback;

		private readonly string imagePath;

		private readonly Action<JsonBundle> onDropCallback;

		private readonly Action<JsonBundle> onMouseOverCallback;
	}
}
