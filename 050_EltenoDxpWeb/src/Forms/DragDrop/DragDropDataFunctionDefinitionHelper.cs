/*
 * Offers drop targets that apply a pinned data function definition, dragged onto a scatter plot,
 * to columns already placed on the plot's axes. HandleScatterPlotPlotDragAndDrop first filters the
 * definition: feature toggle, data table, pinned lookup, executor, column-only required inputs and
 * exactly one column output. It then adds targets chosen by the number of required inputs. Each
 * target's enabled check and drop callback gather input columns through GetColumnNamesUsedOnAxis.
 * On drop, ApplyDataFunctionDefinition adds and runs the function inside one document transaction
 * under progress, then points the target axis at the first column it created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using ProgressService = Elteno.Dxp.Framework.ApplicationModel.ProgressService;
using Properties = Elteno.Dxp.Data.Properties;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Web.Forms.DragDrop
{
	internal class DragDropDataFunctionDefinitionHelper
	{
		/// <summary>
		/// Appends the axis column only when the axis holds exactly one expression that is a plain
		/// column reference. If that fails, or if the table or column can't be resolved, the list
		/// is left unchanged, so callers detect failure from the list count.
		/// </summary>
		private static void GetColumnNamesUsedOnAxis(DataTable mainDataTable, Axis axis, IList<DataColumn> columns)
		{
			if (axis.PlotExpression.AxisExpressions.Count != 1)
			{
				return;
			}

			if (!axis.PlotExpression.AxisExpressions[0].IsSimpleColumn)
			{
				return;
			}

			var columnNamesQualified = axis.PlotExpression.ColumnNamesQualified;
			if (columnNamesQualified.Count != 1)
			{
				return;
			}

			var qualifiedName = columnNamesQualified.First();
			if (!qualifiedName.HasTableName)
			{
				// An unqualified column name is resolved against the plot's main table.
				qualifiedName = new QualifiedName(qualifiedName.Name, mainDataTable.Name);
			}

			if (!axis.Context.GetAncestor<Document>().Data.Tables.TryGetValue(qualifiedName.TableName, out var dataTable))
			{
				return;
			}

			if (!dataTable.Columns.TryGetValue(qualifiedName.Name, out var column))
			{
				return;
			}

			columns.Add(column);
		}

		/// <summary>
		/// Required inputs are matched by position: the n-th non-optional parameter receives
		/// inputColumns[n]. The list must therefore hold at least as many columns as there are
		/// required inputs.
		/// </summary>
		private static void ApplyDataFunctionDefinition(TrellisVisualization plot, DataTable dataTable, DataFunctionDefinition dfd, IList<DataColumn> inputColumns, Axis axis)
		{
			DataFunctionActionLogContext logContext;
			var document = dataTable.Context.GetAncestor<Document>();
			var progressService = document.Context.GetService<ProgressService>();
			// A CanceledException raised inside this block is swallowed, so the drop ends without
			// an error.
			try
			{
				var applicationThread = plot.Context.GetService<ApplicationThread>();
				logContext = new DataFunctionActionLogContext(plot.Context.GetService<Dxp.Framework.Utilities.ServerLoggerManager>(), "Drag and drop to visualization", applicationThread.SessionId, applicationThread.AnalysisInstanceId);

				progressService.ExecuteWithProgress(Localization.Format(Properties::Resources.DataFunction_ExecutingDataFunctionProgress, dfd.DisplayName), string.Empty, () =>
				{
					document.InternalTransaction(() =>
					{
						var function = document.Data.DataFunctions.AddNew(dfd.DisplayName, dfd, logContext);

						var inputColumnCount = 0;
						foreach (var input in dfd.InputParameters.Where((input) => !input.IsOptional))
						{
							function.Inputs.SetInput(input, inputColumns[inputColumnCount].EscapedQualifiedName);
							inputColumnCount++;
						}

						foreach (var output in dfd.OutputParameters)
						{
							function.Outputs.SetColumnsOutput(output, new ColumnsOutputBuilder(dataTable), logContext);
						}

						// Output columns are appended, so the count before execution is the index
						// of the first created column. For example, 5 columns before and 6 after
						// makes index 5 the new one.
						var columnCountBefore = dataTable.Columns.Count;

						function.ExecuteSynchronously();

						if (dataTable.Columns.Count > columnCountBefore)
						{
							var firstCreatedColumn = dataTable.Columns[columnCountBefore];
							var firstCreatedColumnCategory = ColumnCategories.GetCategory(firstCreatedColumn);

							// Numeric output on an axis that has a continuous side is plotted
							// continuously. Otherwise it is plotted categorically, and because
							// that expression ends with '>', the alias is inserted before it.
							if (ColumnCategories.CategoryImpliesNumericData(firstCreatedColumnCategory) && axis.GetContinuousAxis() != null)
							{
								axis.PlotExpression = PlotExpressionParsed.ColumnContinuousUnqualified(firstCreatedColumn.Name);
								axis.Expression += " as " + ExpressionUtilities.EscapeIdentifier(dfd.OutputParameters.First().DisplayName);
							}
							else
							{
								axis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(firstCreatedColumn);
								axis.Expression = axis.Expression.Substring(0, axis.Expression.Length - 1) + " as " + ExpressionUtilities.EscapeIdentifier(dfd.OutputParameters.First().DisplayName) + ">";
							}

							// Dropping onto a trellis axis also switches the trellis into the mode
							// that matches that axis.
							if (axis == plot.Trellis.PanelAxis)
							{
								plot.Trellis.TrellisMode = TrellisMode.Panels;
							}

							if (axis == plot.Trellis.RowAxis || axis == plot.Trellis.ColumnAxis)
							{
								plot.Trellis.TrellisMode = TrellisMode.RowsColumns;
							}
						}

						// The function is set to manual update after its first run, without
						// executing it again.
						function.SetUpdateBehaviorWithoutExecution(DataFunctionUpdateBehavior.Manual);
					}, true);
				});
			}
			catch (CanceledException)
			{
			}
		}

		internal static void HandleScatterPlotPlotDragAndDrop(ScatterPlot plot, JsonBundle dragEventArgs, DropTargetArea area, IWebAnalysis webAnalysis)
		{
			if (!FeatureToggles.AllowDragAndDropDfd)
			{
				return;
			}

			var dataTable = plot.Data.DataTableReference;
			if (dataTable == null)
			{
				return;
			}

			if (!DropTargetArea.TryGetDataFunctionDefinition(dragEventArgs, out var dfdId))
			{
				return;
			}

			var service = plot.Context.GetService<PinnedFunctionDefinitions>();

			if (!service.TryGet(dfdId, out var pinnedDfd))
			{
				return;
			}

			var dfd = pinnedDfd.FunctionDefinition;

			if (dfd == null)
			{
				return;
			}

			if (!plot.Context.GetService<DataFunctionExecutorService>().HasFunctionExecutor(dfd.ServiceType))
			{
				return;
			}

			// Optional inputs may have any type, but every required input must take a column.
			if (dfd.InputParameters.Any((input) => (!input.IsOptional) && (input.ParameterType != ParameterType.Column)))
			{
				return;
			}

			// There must be exactly one output, and it must be a column.
			if (dfd.OutputParameters.Any((output) => output.ParameterType != ParameterType.Column) || dfd.OutputParameters.Count != 1)
			{
				return;
			}

			var count = dfd.InputParameters.Count((input) => !input.IsOptional);

			// With one required input, each target feeds the column already on that same axis into
			// the function and replaces it with the result.
			if (count == 1)
			{
				addTarget(plot.XAxis, @"Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg");
				addTarget(plot.YAxis, @"Images/DropTargets/YAxis.svg");
				addTarget(plot.ColorAxis, @"Images/DropTargets/ColorBy.svg");
				// Size and shape targets are skipped while tiled markers are on.
				if (!plot.ScatterLayer.IsTiledMarkersOn)
				{
					addTarget(plot.SizeAxis, @"Images/DropTargets/SizeBy.svg");
					addTarget(plot.ShapeAxis, @"Images/DropTargets/ShapeBy.svg");
				}

				void addTarget(Axis axis, string png)
				{
					area
						.AddColumn()
						.AddRow()
						.AddTarget(
							imagePath: png,
							description: dfd.DisplayName,
							onDropCallback: (bundle) =>
							{
								var inputColumns = new List<DataColumn>();
								GetColumnNamesUsedOnAxis(dataTable, axis, inputColumns);

								ApplyDataFunctionDefinition(plot, dataTable, dfd, inputColumns, axis);
							},
							enabledCallback: () =>
							{
								var inputColumns = new List<DataColumn>();
								GetColumnNamesUsedOnAxis(dataTable, axis, inputColumns);

								// The target is enabled only when the axis holds one plain column
								// and the definition accepts it as its single input.
								if (inputColumns.Count != 1)
								{
									return false;
								}

								return dfd.CanBeAppliedToNInputColumnsWithOneColumn(inputColumns).Count == 1;
							});
				}
			}
			else if (count == 2)
			{
				// With two required inputs, the X and Y axis columns feed the function, and the
				// result goes to color or to a trellis axis.
				addTarget(plot.ColorAxis, @"Images/DropTargets/ColorBy.svg");
				addTarget(plot.Trellis.RowAxis, @"Images/DropTargets/Trellis-Vertical.svg");
				addTarget(plot.Trellis.ColumnAxis, @"Images/DropTargets/Trellis-Horizontal.svg");
				addTarget(plot.Trellis.PanelAxis, @"Images/DropTargets/Trellis-Pannels.svg");

				void addTarget(Axis axis, string png)
				{
					// Unlike the one-input case, inputs are collected when the target is built,
					// not when it is dropped on. X is added before Y, so X feeds the first
					// required input.
					var inputColumns = new List<DataColumn>();
					GetColumnNamesUsedOnAxis(dataTable, plot.XAxis, inputColumns);
					GetColumnNamesUsedOnAxis(dataTable, plot.YAxis, inputColumns);

					area
						.AddColumn()
						.AddRow()
						.AddTarget(
							imagePath: png,
							description: dfd.DisplayName,
							onDropCallback: (bundle) =>
							{
								ApplyDataFunctionDefinition(plot, dataTable, dfd, inputColumns, axis);
							},
							enabledCallback: () => dfd.CanBeAppliedToNInputColumnsWithOneColumn(inputColumns).Count == 2);
				}
			}
		}
	}
}
