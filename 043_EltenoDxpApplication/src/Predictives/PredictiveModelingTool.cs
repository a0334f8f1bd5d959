/*
 * Fits, edits, refits, duplicates, evaluates, applies, imports, exports and deletes predictive
 * models. Each model is a hidden script data function: its table outputs become document data
 * tables, and its serialized model is kept in a binary document property. InternalExecuteCore maps
 * an operation mode to one handler. Most handlers prompt the user, open an aggregated transaction,
 * build or rewire a data function and execute it; the completion callback then posts a success or
 * failure invocation to the application thread, which renders panels, lays out the page and
 * commits or rolls back. Output table names and the model property name all derive from the model
 * name, so renames and deletes must move or remove them together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using log4net;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Predictives
{
	/// <summary>
	/// Abstract tool base for predictive models. Concrete tools only supply the icon path. Running
	/// the tool's own command starts a new regression model through the same static dispatcher that
	/// every other operation uses, so model operations can also be started without a tool instance
	/// by calling InternalExecuteCore.
	/// </summary>
	internal abstract class PredictiveModelingTool : Tool<Document>, IFxVisibleTool
	{
		/// <summary>
		/// Used only in ImportModel, to write a debug message when the probing run yields no usable
		/// summary table.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(PredictiveModelingTool));
		/// <summary>
		/// Goes into the import dialog's source table name, because an imported model has no source
		/// table in the document.
		/// </summary>
		private const string DefaultTableName = "<unknown>";

		/// <summary>
		/// Values of the fourth summary row, after its "Model Type:" prefix is stripped and
		/// trimmed, that ImportModel rejects: UNKNOWN with NotSupportedException and ERROR with
		/// ArgumentException. The test uses ==, which is ordinal and case-sensitive, so a
		/// lower-case "unknown" would go on to GetModelMethod.
		/// </summary>
		private const string Unknown = "UNKNOWN";
		private const string Error = "ERROR";

		/// <summary>
		/// Prefixes stripped from the fourth and fifth summary rows during import before Trim
		/// removes the surrounding spaces. For example, "Model: y ~ a + b" becomes "y ~ a + b".
		/// </summary>
		private const string ModelType = "Model Type:";
		private const string Model = "Model:";

		/// <summary>
		/// Supplies the icon path returned by the explicit IFxVisibleTool.SvgIconPath property;
		/// each concrete tool chooses its own icon.
		/// </summary>
		protected abstract string GetFxSvgIconPath();

		/// <summary>
		/// Passes the predictive modeling licensed feature to the base Tool constructor, which ties
		/// the tool to that license.
		/// </summary>
		protected PredictiveModelingTool() : base(LicensedFeatures.PredictiveModeling) { }

		string IFxVisibleTool.SvgIconPath => GetFxSvgIconPath();


		#region Public static methods

		/// <summary>
		/// Adds a diagnostic plot to a model or evaluation page. It takes the same document, page
		/// and parameter objects that the render methods store in each action link's
		/// PredictiveModelingDiagnosticPlotOperation. When the page has visual panels, the new plot
		/// is added with an existing visual as its master. When the page has no panels, no plot is
		/// added; the method only re-runs the page layout that matches IsEvaluationLayout.
		/// </summary>
		public static void DiagnosticPlotExecutor(Document document, Page modelPage, PredictiveModelingDiagnosticPlotParameters parameters)
		{
			var visualPanelCount = modelPage.VisualPanels.Count;
			if (visualPanelCount > 0)
			{
				// The candidate starts as the last panel in the collection and is replaced only by
				// a strictly larger RelativeWidth × RelativeHeight, so ties keep the later panel.
				// Example: with areas 0.25, 0.5 and 0.25, the candidate starts at the third panel
				// (0.25). The second panel (0.5) is larger and wins, and the first panel (0.25)
				// does not beat it.
				var mostRecentlyAddedPanel = modelPage.VisualPanels[visualPanelCount - 1];
				VisualPanel trellisVisualPanel = null;
				foreach (var panel in modelPage.VisualPanels)
				{
					// If several trellis panels exist, the last one enumerated is kept. Any
					// trellis panel takes priority over the largest panel.
					if (panel.Visual.InternalContent is TrellisVisualization)
					{
						trellisVisualPanel = panel;
					}

					if (mostRecentlyAddedPanel != null && panel.RelativeWidth * panel.RelativeHeight > mostRecentlyAddedPanel.RelativeWidth * mostRecentlyAddedPanel.RelativeHeight)
					{
						// use the largest panel in this page
						mostRecentlyAddedPanel = panel;
					}
				}
				// The trellis panel comes first, then the largest panel. Each branch returns, so
				// the layout calls below run only for a page without visual panels.
				if (trellisVisualPanel != null)
				{
					CreateDiagnosticPlot(document, modelPage, parameters, trellisVisualPanel.Visual);
					return;
				}
				if (mostRecentlyAddedPanel != null)
				{
					CreateDiagnosticPlot(document, modelPage, parameters, mostRecentlyAddedPanel.Visual);
					return;
				}
			}

			// RenderEvaluationOutputs builds its parameters with IsEvaluationLayout true and
			// RenderPredictiveModelOutputs with false. The flag therefore picks the layout that
			// matches the kind of page the link was made for.
			if (parameters.IsEvaluationLayout)
			{
				LayoutEvaluationPagePanels(modelPage);
			}
			else
			{
				LayoutPredictivePagePanels(modelPage);
			}
		}

		/// <summary>
		/// Cleans up after pages are added or removed. Any predictive data function that is not a
		/// fit model, such as an evaluation, and whose recorded page is gone gets removed. Whether
		/// its output tables go too depends on the user's answer. The work is posted to the
		/// application thread with InvokeAsynchronously, so it runs after the page change rather
		/// than inside it.
		/// </summary>
		public static void OnDocumentPagesAddedOrDeleted(Document document)
		{
			var applicationInvocation = new ApplicationInvocation(() =>
			{
				// The loop below walks a ToList copy of the data functions, because functions are
				// removed from the live collection inside it.
				if (document == null)
				{
					return;
				}

				// if we detect a predictive data function (other than a fit model) without an output page,
				// then we delete it, and optionally its underlying data tables
				foreach (var dataFunction in document.Data.DataFunctions.ToList())
				{
					// Functions that carry no page id come back as Guid.Empty and are left alone.
					// Only page-linked functions are checked against the document's pages.
					var pageGuid = PredictiveModelingUtilities.GetPageIdForDataFunction(dataFunction);
					if (!Equals(pageGuid, Guid.Empty))
					{
						// A linear scan over the pages comparing ids. found stays false when the
						// page with the recorded id no longer exists.
						var found = false;
						foreach (var page in document.Pages)
						{
							if (Equals(page.Id, pageGuid))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							// Fit models are kept even without their page. OpenModelPage can
							// rebuild a missing model page from the model's existing output
							// tables.
							if (!PredictiveModelingUtilities.IsFitModelDataFunction(dataFunction))
							{
								// The answer defaults to yes. Where the prompt service cannot
								// prompt, the function and its tables are deleted without asking.
								var result = true;
								var promptService = document.Context.GetService<PromptService>();
								if (promptService.IsPromptSupported())
								{
									// The second button of the Yes/No pair is made the default
									// button of the question.
									var messageBoxPromptModel = new MessageBoxPromptModel(
										Resources.PredictiveModelingTool_DeleteEvaluationDataTables_Prompt_Message,
										Resources.PredictiveModelingTool_DeleteEvaluationDataTables_Prompt_Title,
										MessageBoxPromptModel.MessageBoxButtons.YesNo,
										MessageBoxPromptModel.MessageBoxIcon.Question,
										MessageBoxPromptModel.MessageBoxDefaultButton.Button2);
									promptService.Prompt(messageBoxPromptModel);
									// Any result other than an explicit Yes counts as no and keeps
									// the data tables.
									result = messageBoxPromptModel.Result == MessageBoxPromptModel.DialogResult.Yes;
								}

								if (result)
								{
									// Each removal gets its own aggregated transaction named after
									// the function. Commit is called through ?. because the handle
									// can be null.
									var transactionHandle = document.BeginAggregatedTransaction(Localization.Format(Resources.PredictiveModelingTool_RemovingModelStatusMessage, dataFunction.Name));
									// With deleteTablesFirst false, the function is removed before
									// the tables it wrote.
									DeleteModelDataFunctionAndSupportingFiles(document, dataFunction, false);
									transactionHandle?.Commit();
								}
								else
								{
									// remove only the function, keeping its data tables
									var transactionHandle = document.BeginAggregatedTransaction(Localization.Format(Resources.PredictiveModelingTool_RemovingModelStatusMessage, dataFunction.Name));
									// Only the function goes. Its output tables stay in the
									// document as ordinary tables.
									document.Data.DataFunctions.Remove(dataFunction, DataFunctionActionLogContext.NoLog);
									transactionHandle?.Commit();
								}
							}
						}
					}
				}
			});

			// Queues the cleanup on the application thread; this method returns before the cleanup
			// runs.
			document.Context.GetService<ApplicationThread>().InvokeAsynchronously(applicationInvocation);

		}
		#endregion

		#region Tool operations


		/// <summary>
		/// Dispatches one model operation. The document gets a single PredictiveModelingToolState
		/// custom node the first time any operation runs. Opening, exporting, deleting and editing
		/// an imported model call the callback right after their work. Creating, editing,
		/// evaluating, predicting, refitting and duplicating pass it on, to be called after the
		/// asynchronous run or on cancel. ImportModel and unknown modes never call it, and a null
		/// document returns without calling it.
		/// </summary>
		internal static void InternalExecuteCore(Document document, DataFunction dataFunctionReference, ModelingType modelingType, ToolOperationMode operationMode, object additionalInfo, Action callback = null)
		{
			if (document == null)
			{
				return;
			}

			// Checking Contains before Add keeps the state node unique; later calls find and reuse
			// the existing node.
			if (!document.CustomNodes.Contains<PredictiveModelingToolState>())
			{
				var predictiveToolState = new PredictiveModelingToolState();
				document.CustomNodes.Add(predictiveToolState);
			}

			switch (operationMode)
			{
				case ToolOperationMode.CreateModel:
					CreateModel(document, modelingType, callback);
					break;
				case ToolOperationMode.EditModel:
					// Imported models take a separate edit path that changes only the name and
					// comment and runs nothing. The callback is therefore called here at once.
					if (PredictiveModelingUtilities.IsImportedModelDataFunction(dataFunctionReference))
					{
						EditImportedModel(document, dataFunctionReference);
						if (callback != null)
						{
							callback();
						}
					}
					else
					{
						EditModel(document, dataFunctionReference, callback);
					}
					break;
				case ToolOperationMode.EvalModel:
					EvalModel(document, dataFunctionReference, callback);
					break;
				case ToolOperationMode.PredictModel:
					PredictModel(document, dataFunctionReference, callback);
					break;
				case ToolOperationMode.RefitModel:
					RefitModel(document, dataFunctionReference, callback);
					break;
				case ToolOperationMode.DuplicateModel:
					DuplicateModel(document, dataFunctionReference, additionalInfo, callback);
					break;
				case ToolOperationMode.OpenModelPage:
					OpenModelPage(document, dataFunctionReference);
					if (callback != null)
					{
						callback();
					}
					break;
				case ToolOperationMode.ExportModel:
					// additionalInfo carries the target file path here and the source file path
					// for ImportModel. Calling ToString on a null additionalInfo throws
					// NullReferenceException.
					ExportModel(document, dataFunctionReference, additionalInfo.ToString());
					if (callback != null)
					{
						callback();
					}
					break;
				case ToolOperationMode.ImportModel:
					// The returned data function is discarded. ImportModel itself shows the dialog
					// and adds the function to the document.
					ImportModel(document, additionalInfo.ToString());
					break;
				case ToolOperationMode.DeleteModel:
					DeleteModel(document, dataFunctionReference);
					if (callback != null)
					{
						callback();
					}
					break;
				// Unknown modes do nothing, not even call the callback.
				default:
					break;
			}
		}

		/// <summary>
		/// Imports a model file in two passes. First, a throwaway data function runs
		/// modelProperties on the file's blob to get a one-column summary table, whose first five
		/// rows fill an ImportModelDialogModel. After the user confirms, ImportModelDataFunction
		/// adds the persistent function and model property. Returns null when the document or blob
		/// is null, when the summary is empty, or when the dialog is cancelled. Unsupported or
		/// failed model types throw instead.
		/// </summary>
		internal static DataFunction ImportModel(Document document, string fileName)
		{
			DataFunction dataFunction = null;
			var fileInfo = new FileInfo(fileName);
			// The function name is the file name with its extension removed. For example,
			// "sales.model" becomes "sales".
			var functionName = fileInfo.Name.ReplaceOrdinal(fileInfo.Extension, string.Empty);
			// The comment shown in the dialog and stored with the model names the file and its
			// last write date. The date uses the current culture's short date pattern.
			var comment = string.Format(CultureInfo.CurrentCulture, Properties.Resources.ImportedFrom_ImportModelDialog + " {0} " + Properties.Resources.Dated_ImportModelDialog + " {1}.", fileInfo.Name, fileInfo.LastWriteTime.ToShortDateString());

			// The file is read into a blob before the document is checked. A null blob ends the
			// import with null.
			var blob = PredictiveModelingUtilities.GetModelAsBlobFromFile(fileInfo);
			if (document == null || blob == null)
			{
				return null;
			}

			// This definition exists only for the probing run below. It has one binary input for
			// the model and one table output for its summary, and it is never added to the
			// document.
			var definitionBuilder = new DataFunctionDefinitionBuilder(functionName, DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);

			var modelInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				EvaluateInputParameterNames.LinearModelObject, DataType.Binary, false);
			definitionBuilder.InputParameters.Add(modelInputParameter);

			var modelSummaryOutputParameter = new OutputParameterBuilder(
				PredictiveModelingOutputParameterNames.ModelSummary, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(modelSummaryOutputParameter);

			var script = new StringBuilder();
			script.AppendLine("library(EltenoStats, quietly=TRUE)");
			script.AppendLine("library(EltenoUtils, quietly=TRUE)");
			// The script reads the model from modelObj, the same variable the evaluate and predict
			// scripts convert with BlobToSObject.
			script.AppendLine("fitSummaryTable <- modelProperties(modelObj)");
			definitionBuilder.Settings.Add("script", script.ToString());

			var definition = definitionBuilder.Build();

			var promptModel = new ImportModelDialogModel(document);

			// The blob goes in through a BlobDataRowReader rather than a document property, since
			// the model is not in the document yet.
			var invocationBuilder = new DataFunctionInvocationBuilder(definition, new ImportContext(document));
			invocationBuilder.AddInput(modelInputParameter.Name, new BlobDataRowReader(blob,ColumnOrigin.Temporary));
			var service = document.Context.GetService<DataFunctionExecutorService>();
			// The invocation is disposed at the end of the using block, and
			// MarkAllOutputsForDispose ties the output readers to that disposal. The summary must
			// therefore be read completely inside the block, which the loop below does.
			using (var invocation = invocationBuilder.Build())
			{
				service.Execute(invocation);

				invocation.MarkAllOutputsForDispose();
				// A missing summary output, or one without columns, counts as invalid data. It is
				// logged at debug level, and the import ends with null before any dialog is shown.
				if (!invocation.TryGetOutput(PredictiveModelingOutputParameterNames.ModelSummary, out var data) || data.Columns.Count == 0)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.CurrentCulture,
										   Properties.Resources.ErrorMessage_InvalidData);
					}
					return null;
				}
				// The import dialog starts in create mode, with the placeholder table name and the
				// file comment.
				promptModel.SourceTableName = DefaultTableName;
				promptModel.ModelingComment = comment;
				promptModel.IsEditingModel = false;

				// Rows are matched by position. Row 0 is the response column name, row 1 the
				// tab-delimited predictor names, row 2 is ignored in favor of the file-derived
				// name, row 3 is the model type line and row 4 the formula line. Later rows are
				// ignored. Example: rows "y", "a\tb", "-", "Model Type: X", "Model: y ~ a + b"
				// give response y, predictors [a, b], the file name, the method for "X" and
				// formula "y ~ a + b".
				var index = 0;
				// The first summary column is read through a string cursor. This reference cast
				// throws InvalidCastException if the column's cursor is not a string cursor.
				var dataRow0 = (DataValueCursor<string>)data.Columns[0].Cursor;
				while (data.MoveNext())
				{
					var row = dataRow0.CurrentValue;

					switch (index)
					{
						case 0:
							promptModel.ResponseColumnName = row;
							break;
						case 1:
							promptModel.OriginalPredictorColumnNames = PredictiveModelingUtilities.ArrayFromDelimitedString(row, "\t");
							break;
						case 2:
							promptModel.ModelingName = functionName;
							break;
						case 3:
							{
								// These throws leave the using block, so the invocation is still
								// disposed. They propagate out of ImportModel and out of
								// InternalExecuteCore to whoever started the import.
								var modelType = row.ReplaceOrdinal(ModelType, string.Empty).Trim();
								if (modelType == Unknown)
								{
									throw new NotSupportedException(
										Properties.Resources.ErrorMessage_ModelTypeUnsupported);
								}
								if (modelType == Error)
								{
									throw new ArgumentException(Properties.Resources.ErrorMessage_InvalidData);
								}

								// The same stripped and trimmed text goes to GetModelMethod, which
								// turns it into the ModelingMethod that later picks the fit
								// script.
								promptModel.ModelingMethod = PredictiveModelingUtilities.GetModelMethod(row.ReplaceOrdinal(ModelType, string.Empty).Trim());
								break;
							}
						case 4:
							promptModel.ModelingFormula = row.ReplaceOrdinal(Model, string.Empty).Trim();
							break;
					}
					index++;
				}

				// The modeling type is derived from the method. A summary with fewer than four
				// rows leaves the method at the dialog model's initial value, and the type is
				// derived from that value.
				promptModel.ModelingType = PredictiveModelingUtilities.GetModelType(promptModel.ModelingMethod);
			}

			// The dialog is shown only after the probing invocation is disposed. On Cancel, the
			// still-null dataFunction is returned and nothing is added.
			if (document.Context.GetService<PromptService>().Prompt(promptModel) == PromptResult.Cancel)
			{
				return dataFunction;
			}

			// The blob read from the file, not the probe's output, becomes the stored model.
			dataFunction = ImportModelDataFunction(document, promptModel, blob);
			return dataFunction;
		}

		/// <summary>
		/// The tool's own command opens the create dialog preset to regression modeling, with no
		/// data function, extra info or callback.
		/// </summary>
		protected override void ExecuteCore(Document document)
		{
			InternalExecuteCore(document, null, ModelingType.RegressionModeling, ToolOperationMode.CreateModel, null, null);
		}

		/// <summary>
		/// The tool is enabled when at least one data table is not external. An empty document, or
		/// one with only external tables, disables it.
		/// </summary>
		protected override bool IsEnabledCore(Document document)
		{
			return document.Data.Tables.Any(t => !t.IsExternal);
		}

		/// <summary>
		/// Re-evaluates enablement when tables are added or removed, or when any table's IsExternal
		/// changes. These are the two things IsEnabledCore depends on.
		/// </summary>
		Trigger IFxVisibleTool.GetEnabledTrigger(Document document)
		{
			return Trigger.CreateCompositeTrigger(new Trigger[]
			{
				Trigger.CreatePropertyTrigger(document.Data.Tables, new PropertyName[] { DataTableCollection.PropertyNames.Items }),
				Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataTable), new PropertyName[] { DataTable.PropertyNames.IsExternal })
			});
		}

		/// <summary>
		/// Arranges a model page by panel titles. The top row puts the model summary beside the
		/// coefficients table, or beside the diagnostics list when there is no coefficients table.
		/// The second row holds the diagnostics list, only when coefficients took its top slot,
		/// beside a stacked column of all other visuals. Example: a tree model has no coefficients
		/// output, so summary and diagnostics share the top row and added plots fill the second
		/// row.
		/// </summary>
		private static void LayoutPredictivePagePanels(Page page)
		{
			if (page == null) { return; }
			if (page.Visuals.Count <= 0) { return; }

			Visual modelSummaryPanel = null;
			Visual tableOfCoefficientsPanel = null;
			Visual diagnosticPlotsPanel = null;
			var extraPanels = new List<Visual>();

			// Titles are compared culture-sensitively with the localized resource titles. A visual
			// matching none of the three goes to extraPanels. If two visuals share one of those
			// titles, only the last one fills that slot.
			foreach (var visual in page.Visuals)
			{
				if (string.Equals(visual.Title, Properties.Resources.PredictiveModelingTool_ModelSummaryPanelTitle, StringComparison.CurrentCulture))
				{
					modelSummaryPanel = visual;
				}
				else if (string.Equals(visual.Title, Properties.Resources.PredictiveModelingTool_TableOfCoefficientsPanelTitle, StringComparison.CurrentCulture))
				{
					tableOfCoefficientsPanel = visual;
				}
				else if (string.Equals(visual.Title, Properties.Resources.PredictiveModelingTool_DiagnosticPlotsPanelTitle, StringComparison.CurrentCulture))
				{
					diagnosticPlotsPanel = visual;
				}
				else
				{
					extraPanels.Add(visual);
				}
			}

			LayoutDefinition layout = new LayoutDefinition();
			layout.BeginStackedSection();

			// The top row is opened only when there is a summary or coefficients panel. Otherwise
			// the page starts with the second row.
			if (modelSummaryPanel != null || tableOfCoefficientsPanel != null)
			{
				layout.BeginSideBySideSection();

				if (modelSummaryPanel != null)
				{
					layout.Add(modelSummaryPanel);
				}

				if (tableOfCoefficientsPanel != null)
				{
					layout.Add(tableOfCoefficientsPanel);
				}
				else
				{
					if (diagnosticPlotsPanel != null)
					{
						layout.Add(diagnosticPlotsPanel);
					}
				}

				layout.EndSection();
			}

			// The second row is opened in every case, even when it ends up holding nothing.
			layout.BeginSideBySideSection();
			if (tableOfCoefficientsPanel != null)
			{
				if (diagnosticPlotsPanel != null)
				{
					layout.Add(diagnosticPlotsPanel);
				}
			}

			if (extraPanels.Count > 0)
			{
				layout.BeginStackedSection();
				foreach (var panel in extraPanels)
				{
					layout.Add(panel);
				}

				layout.EndSection();
			}



			// The first EndSection closes the second row and the next closes the outer stacked
			// section, so every Begin above has one matching End.
			layout.EndSection();
			layout.EndSection();
			// Replaces the page's panel arrangement with the definition built above.
			page.ApplyLayout(layout);
		}

		/// <summary>
		/// Arranges an evaluation page by panel titles, in one of two shapes. With a confusion
		/// matrix panel, which EvaluateModelDataFunction only provides for logistic regression and
		/// classification tree, the summary sits beside the confusion matrix on top. Diagnostics
		/// then sit beside a stacked column of the other visuals. Without it, the summary sits
		/// beside diagnostics on top, and each other visual becomes its own row below.
		/// </summary>
		private static void LayoutEvaluationPagePanels(Page page)
		{
			if (page == null) { return; }
			if (page.Visuals.Count <= 0) { return; }

			Visual summaryPanel = null;
			Visual diagnosticPlotsPanel = null;
			Visual confusionTablePanel = null;
			var extraPanels = new List<Visual>();

			foreach (var visual in page.Visuals)
			{
				if (string.Equals(visual.Title, Properties.Resources.PredictiveModelingTool_EvaluationSummaryPanelTitle, StringComparison.CurrentCulture))
				{
					summaryPanel = visual;
				}
				else if (string.Equals(visual.Title, Properties.Resources.PredictiveModelingTool_DiagnosticPlotsPanelTitle, StringComparison.CurrentCulture))
				{
					diagnosticPlotsPanel = visual;
				}
				else if (string.Equals(visual.Title, Properties.Resources.PredictiveModelingTool_ConfusionMatrixTable, StringComparison.CurrentCulture))
				{
					confusionTablePanel = visual;
				}
				else
				{
					extraPanels.Add(visual);
				}
			}

			LayoutDefinition layout = new LayoutDefinition();

			// The shape depends only on whether a visual carries the confusion matrix title.
			if (confusionTablePanel != null)
			{
				layout.BeginStackedSection();

				if (summaryPanel != null || confusionTablePanel != null)
				{
					layout.BeginSideBySideSection();
					if (summaryPanel != null)
					{
						layout.Add(summaryPanel);
					}

					if (confusionTablePanel != null)
					{
						layout.Add(confusionTablePanel);
					}
					layout.EndSection();
				}

				layout.BeginSideBySideSection();
				if (diagnosticPlotsPanel != null)
				{
					layout.Add(diagnosticPlotsPanel);
				}

				if (extraPanels.Count > 0)
				{
					layout.BeginStackedSection();
					foreach (var panel in extraPanels)
					{
						layout.Add(panel);
					}

					layout.EndSection();
				}

				layout.EndSection();
				layout.EndSection();
			}
			else
			{

				layout.BeginStackedSection();
				if (summaryPanel != null || diagnosticPlotsPanel != null)
				{
					layout.BeginSideBySideSection();
					if (summaryPanel != null)
					{
						layout.Add(summaryPanel);
					}
					if (diagnosticPlotsPanel != null)
					{
						layout.Add(diagnosticPlotsPanel);
					}
					layout.EndSection();
				}
				// Here the extra visuals go straight into the outer stacked section. Each one
				// becomes a full-width row rather than part of a side-by-side row.
				if (extraPanels.Count > 0)
				{
					foreach (var panel in extraPanels)
					{
						layout.Add(panel);
					}
				}
				layout.EndSection();
			}
			page.ApplyLayout(layout);
		}

		/// <summary>
		/// Adds one plot visual to the page from a plot description row. The plot type string,
		/// matched ignoring case, picks a scatter plot, line chart, index bar chart, histogram or
		/// horizontal bar chart; any other type adds nothing. Every plot uses the default marking
		/// and takes its data table from XTableName. It is added with masterVisual, which the
		/// render methods leave null.
		/// </summary>
		private static void CreateDiagnosticPlot(Document document, Page modelPage, PredictiveModelingDiagnosticPlotParameters parameters, Visual masterVisual = null)
		{
			if (modelPage == null || parameters == null || document == null || document.Data == null)
			{
				return;
			}
			var dataMgr = document.Data;

			if (string.Equals(parameters.PlotType, "Scatterplot", StringComparison.CurrentCultureIgnoreCase))
			{
				var scatterplot = modelPage.Visuals.AddNew<ScatterPlot>(VisualTypeIdentifiers.ScatterPlot, masterVisual);
				scatterplot.AutoConfigure();
				scatterplot.Data.MarkingReference = dataMgr.Markings.DefaultMarkingReference;

				scatterplot.Title = parameters.PlotTitle;
				// The X table is looked up by name. The axes reference columns as
				// "[table].[column]", so the Y column may come from a table other than the plot's
				// data table.
				scatterplot.Data.DataTableReference = document.Data.Tables[parameters.XTableName];
				// Example: table "T" and column "Fit" give "[T].[Fit]". FormatInvariant keeps the
				// text independent of the current culture.
				scatterplot.XAxis.Expression = Localization.FormatInvariant("[{0}].[{1}]", parameters.XTableName,
																			parameters.XColumnName);
				scatterplot.YAxis.Expression = Localization.FormatInvariant("[{0}].[{1}]", parameters.YTableName,
																			parameters.YColumnName);
				// Markers are split by row number, so each row is drawn as its own point instead
				// of being aggregated.
				scatterplot.MarkerByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;
				// Overrides whatever color expression AutoConfigure chose.
				scatterplot.ColorAxis.Expression = "<>";
			}
			else if (string.Equals(parameters.PlotType, "Lineplot", StringComparison.CurrentCultureIgnoreCase))
			{
				var lineplot = modelPage.Visuals.AddNew<LineChart>(VisualTypeIdentifiers.LineChart, masterVisual);
				lineplot.AutoConfigure();
				lineplot.Data.MarkingReference = dataMgr.Markings.DefaultMarkingReference;

				lineplot.Title = parameters.PlotTitle;
				lineplot.Data.DataTableReference = document.Data.Tables[parameters.XTableName];
				lineplot.XAxis.Expression = Localization.FormatInvariant("[{0}].[{1}]", parameters.XTableName,
																			parameters.XColumnName);
				lineplot.YAxis.Expression = Localization.FormatInvariant("[{0}].[{1}]", parameters.YTableName,
																			parameters.YColumnName);
				lineplot.ColorAxis.Expression = "<>";
			}
			else if (string.Equals(parameters.PlotType, "IndexPlot", StringComparison.CurrentCultureIgnoreCase))
			{
				// The index plot is a bar chart with a continuous X axis and the Y values summed
				// per X value, with stacking turned off.
				var barchart = modelPage.Visuals.AddNew<BarChart>(VisualTypeIdentifiers.BarChart, masterVisual);
				barchart.AutoConfigure();
				barchart.Data.MarkingReference = dataMgr.Markings.DefaultMarkingReference;

				barchart.Title = parameters.PlotTitle;
				barchart.StackMode = StackMode.None;
				barchart.Data.DataTableReference = document.Data.Tables[parameters.XTableName];
				barchart.XAxis.Expression = Localization.FormatInvariant("[{0}].[{1}]", parameters.XTableName, parameters.XColumnName);
				barchart.XAxis.AxisMode = AxisMode.Continuous;
				barchart.YAxis.Expression = Localization.FormatInvariant("sum([{0}].[{1}])", parameters.YTableName, parameters.YColumnName);
				barchart.ColorAxis.Expression = "<>";
			}
			else if (string.Equals(parameters.PlotType, "Histogram", StringComparison.CurrentCultureIgnoreCase))
			{
				var barchart = modelPage.Visuals.AddNew<BarChart>(VisualTypeIdentifiers.BarChart, masterVisual);
				barchart.AutoConfigure();
				barchart.Data.MarkingReference = dataMgr.Markings.DefaultMarkingReference;

				barchart.Title = parameters.PlotTitle;
				barchart.Data.DataTableReference = document.Data.Tables[parameters.XTableName];
				// X values are split into 25 even-width bins, and each bar counts the rows in its
				// bin.
				barchart.XAxis.Expression = Localization.FormatInvariant("BinByEvenIntervals([{0}].[{1}],25)", parameters.XTableName, parameters.XColumnName);
				barchart.YAxis.Expression = "count()";
				barchart.ColorAxis.Expression = "<>";
			}
			else if (string.Equals(parameters.PlotType, "Horizontal Barchart", StringComparison.CurrentCultureIgnoreCase))
			{
				// Example: Y table "T" and column "V" give "Sum([T].[V]) As [Variable
				// Importance]". The same string is set as the Y axis and used in the top-N rule
				// below, so the rule ranks exactly the plotted values.
				var yExpression = string.Format(CultureInfo.InvariantCulture, "{0}([{1}].[{2}]) As [{3}]", "Sum", parameters.YTableName, parameters.YColumnName, "Variable Importance");
				var barchart = modelPage.Visuals.AddNew<BarChart>(VisualTypeIdentifiers.BarChart, masterVisual);
				barchart.AutoConfigure();
				barchart.Data.MarkingReference = dataMgr.Markings.DefaultMarkingReference;

				barchart.Title = parameters.PlotTitle;
				barchart.Data.DataTableReference = document.Data.Tables[parameters.XTableName];
				barchart.XAxis.Expression = string.Format(CultureInfo.InvariantCulture, "[{0}].[{1}]", parameters.XTableName, parameters.XColumnName);
				barchart.YAxis.Expression = yExpression;
				// A categorical, reversed X axis with sorted horizontal bars lists the variables
				// as rows ordered by their summed value.
				barchart.XAxis.AxisMode = AxisMode.Categorical;
				barchart.XAxis.Reversed = true;
				barchart.SortedBars = true;
				barchart.Orientation = BarChartOrientation.Horizontal;
				barchart.ColorAxis.Expression = "<>";

				barchart.TryGetFilterRules(out var filterRules);
				// limit to the top 50 values by sum
				filterRules.AddTopNRule(yExpression, 50, false);
			}
		}

		/// <summary>
		/// Points a table output parameter at a new document table. The table name is normally
		/// built from the model name and the parameter name. With replaceExistingDataTable true,
		/// any table already holding that name is removed first, so recreating a model under an old
		/// name drops the old table. Automatic filter creation is turned off for the new table.
		/// </summary>
		private static void SetDataFunctionOutputParameterToTable(Document document, DataFunction dataFunction,
			OutputParameter outputParameter, bool replaceExistingDataTable = true, bool prefixModelNameToOutputParameterName = true)
		{
			var dataTableName = outputParameter.Name;
			if (prefixModelNameToOutputParameterName)
			{
				dataTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, outputParameter.Name);
			}
			if (replaceExistingDataTable && document.Data.Tables.Contains(dataTableName))
			{
				document.Data.Tables.Remove(dataTableName);
			}
			var outputTableBuilder = new TableOutputBuilder(dataTableName);
			outputTableBuilder.AutoCreateFilters = false;
			dataFunction.Outputs.SetTableOutput(outputParameter, outputTableBuilder, DataFunctionActionLogContext.NoLog);
		}

		/// <summary>
		/// Prepares an existing function for another run. Each table output whose table still
		/// exists is switched to a replace-data output on that same table, so visuals bound to it
		/// keep their table while its rows are replaced. Outputs whose table is gone keep their
		/// current setting. The value output is re-pointed at the model's document property under
		/// the current name. Both lookups use the current function name, so this must run after any
		/// rename.
		/// </summary>
		private static void SetDataFunctionOutputsToReplaceTables(Document document, DataFunction dataFunction)
		{
			if (document == null || dataFunction == null)
			{
				return;
			}
			foreach (var outputParameter in dataFunction.DataFunctionDefinition.OutputParameters)
			{
				if (outputParameter.ParameterType == ParameterType.Table)
				{

					var tableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, outputParameter.Name);
					if (document.Data.Tables.Contains(tableName))
					{
						// The old binding is removed before the replace-data binding is set on the
						// same parameter.
						dataFunction.Outputs.Remove(outputParameter, DataFunctionActionLogContext.NoLog);

						var dataTable = document.Data.Tables[tableName];
						dataFunction.Outputs.SetReplaceDataOutput(outputParameter, new ReplaceDataOutputBuilder(dataTable),
							DataFunctionActionLogContext.NoLog);
					}
				}
				else if (outputParameter.ParameterType == ParameterType.Value)
				{
					// the value output holds the model, stored in a document property
					var propertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(dataFunction.Name);
					dataFunction.Outputs.Remove(outputParameter, DataFunctionActionLogContext.NoLog);
					dataFunction.Outputs.SetPropertyOutput(outputParameter,
						PropertyOutputBuilder.CreateDocumentPropertyOutput(propertyName, document.Data),
						DataFunctionActionLogContext.NoLog);
				}
			}
		}

		/// <summary>
		/// Copies prompt values into the function's inputs, matching by definition parameter name,
		/// so only declared inputs are set. Strings are wrapped by DoubleQuoteString into string
		/// literals. Enums and numbers become typed constants through FormatConstantVisitor, and
		/// unset numeric settings become 0. NameRowIndex depends on InDataTable being handled
		/// earlier in the definition's order; both fit builders in this class add InDataTable
		/// before NameRowIndex.
		/// </summary>
		private static void SetPredictiveModelInputValuesFromPromptModel(Document document, DataFunction dataFunction, PredictiveModelingToolPromptModel toolPromptModel)
		{
			if (document == null || dataFunction == null || toolPromptModel == null)
			{
				return;
			}

			string nameColumnRowIndex = null;
			foreach (var inputParameter in dataFunction.DataFunctionDefinition.InputParameters)
			{
				if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.InDataTable, StringComparison.Ordinal))
				{
					// When the source table name is empty or unknown, as with an imported model's
					// placeholder name, the table input stays unset, and so does NameRowIndex.
					if (!string.IsNullOrEmpty(toolPromptModel.SourceTableName) && document.Data.Tables.Contains(toolPromptModel.SourceTableName))
					{
						var dataTable = document.Data.Tables[toolPromptModel.SourceTableName];

						// GetOrAddIndexColumn may add an index column to the user's source table.
						// Its name is kept for the NameRowIndex input.
						var indexColumn = PredictiveModelingUtilities.GetOrAddIndexColumn(dataTable);
						if (indexColumn != null)
						{
							nameColumnRowIndex = indexColumn.Name;
						}

						// The column expression is built from the formula and the weights column.
						// When that yields an empty string, every column of the table is used
						// instead.
						var expressionString = PredictiveModelingUtilities.GetAllColumnsExpressionString(dataTable, null, toolPromptModel.ModelingFormula, toolPromptModel.WeightsColumnName, false);
						if (expressionString.Length == 0)
						{
							// generic null case of "all columns" for completeness...
							expressionString = PredictiveModelingUtilities.GetAllColumnsExpressionString(dataTable, null, null, null, false);
						}

						// The input is filtered by the active filtering selection, or by the
						// document's default filtering when there is none.
						dataFunction.Inputs.SetInput(inputParameter, expressionString, false, new DataSelection[] { document.ActiveFilteringSelectionReference ?? document.Data.Filterings.DefaultFilteringReference });
					}

				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ModelingType, StringComparison.Ordinal))
				{
					// The enum is cast to its int value and formatted as an Integer constant.
					// PopulateToolPromptModelFromDataFunction later unboxes the stored value back
					// into the enum.
					var formatConstantVisitor = new FormatConstantVisitor((int)toolPromptModel.ModelingType);
					dataFunction.Inputs.SetInput(inputParameter, DataType.Integer.Accept(formatConstantVisitor));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ModelingName, StringComparison.Ordinal))
				{
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.ModelingName));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ModelingMethod, StringComparison.Ordinal))
				{
					var formatConstantVisitor = new FormatConstantVisitor((int)toolPromptModel.ModelingMethod);
					dataFunction.Inputs.SetInput(inputParameter, DataType.Integer.Accept(formatConstantVisitor));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ModelingComment, StringComparison.Ordinal))
				{
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.ModelingComment));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ModelingFormula, StringComparison.Ordinal))
				{
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.ModelingFormula));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.WeightsColumnName, StringComparison.Ordinal))
				{
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.WeightsColumnName));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ResponseColumnName, StringComparison.Ordinal))
				{
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.ResponseColumnName));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ResponseLevel, StringComparison.Ordinal))
				{
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.ResponseLevel));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.MaximumIterations, StringComparison.Ordinal))
				{
					// A null setting is sent as 0 rather than left unset. The same holds for every
					// nullable numeric setting below.
					var formatConstantVisitor = new FormatConstantVisitor(toolPromptModel.MaximumIterations ?? default(int));
					dataFunction.Inputs.SetInput(inputParameter, DataType.Integer.Accept(formatConstantVisitor));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ConvergenceTolerance, StringComparison.Ordinal))
				{
					var formatConstantVisitor = new FormatConstantVisitor(toolPromptModel.ConvergenceTolerance ?? default(double));
					dataFunction.Inputs.SetInput(inputParameter, DataType.Real.Accept(formatConstantVisitor));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.MinimumSplit, StringComparison.Ordinal))
				{
					var formatConstantVisitor = new FormatConstantVisitor(toolPromptModel.MinimumSplit ?? default(int));
					dataFunction.Inputs.SetInput(inputParameter, DataType.Integer.Accept(formatConstantVisitor));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.MaximumDepth, StringComparison.Ordinal))
				{
					var formatConstantVisitor = new FormatConstantVisitor(toolPromptModel.MaximumDepth ?? default(int));
					dataFunction.Inputs.SetInput(inputParameter, DataType.Integer.Accept(formatConstantVisitor));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ComplexityParameter, StringComparison.Ordinal))
				{
					var formatConstantVisitor = new FormatConstantVisitor(toolPromptModel.ComplexityParameter ?? default(double));
					dataFunction.Inputs.SetInput(inputParameter, DataType.Real.Accept(formatConstantVisitor));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.CrossValidationGroupSize, StringComparison.Ordinal))
				{
					var formatConstantVisitor = new FormatConstantVisitor(toolPromptModel.CrossValidationGroupSize ?? default(int));
					dataFunction.Inputs.SetInput(inputParameter, DataType.Integer.Accept(formatConstantVisitor));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.NameRowIndex, StringComparison.Ordinal))
				{
					// Set only when an index column name was found for the source table above.
					if (!string.IsNullOrEmpty(nameColumnRowIndex))
					{
						dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(nameColumnRowIndex));
					}
				}

			}
		}

		/// <summary>
		/// Builds or refreshes a model page's panels from the function's table and replace-data
		/// outputs. The summary table becomes a model summary area, the coefficients table a table
		/// plot, and the plot description table a list of action links, one per row. Other outputs,
		/// such as plot data and variable importance, get no panel. Panels are found by title and
		/// reused. createFirstDiagnosticPlot false, as in refit and update-edit, skips creating
		/// plots.
		/// </summary>
		private static void RenderPredictiveModelOutputs(Document document, Page modelPage, DataFunction dataFunction, bool createFirstDiagnosticPlot = true)
		{
			if (document == null || modelPage == null || dataFunction == null)
			{
				return;
			}
			var dataFunctionName = dataFunction.Name;
			var modelSummaryTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, PredictiveModelingOutputParameterNames.ModelSummary);
			var coefficientsTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, PredictiveModelingOutputParameterNames.Coefficients);
			var plotDescriptionTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, PredictiveModelingOutputParameterNames.PlotDescription);
			foreach (var dataFunctionOutput in dataFunction.Outputs)
			{
				if (!(dataFunctionOutput.OutputType == DataFunctionOutputType.Table || dataFunctionOutput.OutputType == DataFunctionOutputType.ReplaceData))
				{
					continue;
				}
				DataTable dataTable = null;
				if (dataFunctionOutput.OutputType == DataFunctionOutputType.Table)
				{
					// Both output kinds carry a DataTableReference. Outputs without a table
					// reference are skipped below.
					dataTable = ((TableOutput)dataFunctionOutput).DataTableReference;
				}
				else if (dataFunctionOutput.OutputType == DataFunctionOutputType.ReplaceData)
				{
					dataTable = ((ReplaceDataOutput)dataFunctionOutput).DataTableReference;
				}

				if (dataTable == null)
				{
					continue;
				}

				// Names are compared culture-sensitively against names derived from the current
				// function name. After a rename, the tables must carry the new derived names to be
				// found.
				if (dataTable.Name.Equals(modelSummaryTableName, StringComparison.CurrentCulture))
				{
					var panel = PredictiveModelingUtilities.GetVisualPanelForPage(modelPage, Properties.Resources.PredictiveModelingTool_ModelSummaryPanelTitle);
					if (panel == null)
					{
						panel = modelPage.Visuals.AddNew(VisualTypeIdentifiers.PredictiveModelSummaryArea);
						panel.Title = Properties.Resources.PredictiveModelingTool_ModelSummaryPanelTitle;
						panel.ShowTitle = true;
					}
					var summaryArea = panel.As<PredictiveModelSummaryArea>();
					summaryArea.ModelDataFunctionReference = dataFunction;
					summaryArea.HelpContextId = "315020";
					var modelSummaryString = string.Empty;
					// Only the first column is read. Each value is HTML-encoded, and values are
					// joined with "<br />". The first two rows add nothing, so no separator is
					// written before the third. Example: rows "name", "OK", "R2 0.9", "n 100" give
					// "R2 0.9<br />n 100".
					var col0 = DataValueCursor.Create<string>(dataTable.Columns[0]);
					var columns = new DataValueCursor[] { col0 };
					var dataRowIndex = 0;
					foreach (var dataRow in dataTable.GetRows(columns))
					{
						if (modelSummaryString.Length > 0)
						{
							modelSummaryString += Localization.FormatInvariant("<br />");
						}
						if (dataRowIndex++ < 2)
						{
							// skip first 2 rows -- the model name and the predictive model OK indicator strings
						}
						else
						{
							if (dataRow != null)
							{
								modelSummaryString += HttpUtility.HtmlEncode(col0.CurrentValue);
							}
						}
					}
					summaryArea.HtmlContent = modelSummaryString;

					// verify we are showing the model input data table in the hyperlink
					var modelInputDataTable = (DataTable)PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.InDataTable);
					if (modelInputDataTable != null)
					{
						summaryArea.ModelInputDataTableReference = modelInputDataTable;
					}
					summaryArea.ModelSetupIsComplete = true;
				}
				else if (dataTable.Name.Equals(coefficientsTableName, StringComparison.CurrentCulture))
				{
					var panel = PredictiveModelingUtilities.GetVisualPanelForPage(modelPage,
						Properties.Resources.PredictiveModelingTool_TableOfCoefficientsPanelTitle);
					if (panel == null)
					{
						panel = modelPage.Visuals.AddNew(VisualTypeIdentifiers.Table);
						panel.Title = Properties.Resources.PredictiveModelingTool_TableOfCoefficientsPanelTitle;
						panel.ShowTitle = true;
					}
					// The table plot is auto-configured with its legend hidden, and its columns
					// are rebuilt in the table's own column order. A refit that changes the
					// coefficient columns therefore shows the new set.
					var tablePlot = panel.As<TablePlot>();
					tablePlot.AutoConfigure();
					tablePlot.Legend.Visible = false;
					tablePlot.TableColumns.Clear();
					tablePlot.Data.DataTableReference = dataTable;
					foreach (var column in dataTable.Columns)
					{
						tablePlot.TableColumns.Add(column);
					}
				}
				else if (dataTable.Name.Equals(plotDescriptionTableName, StringComparison.CurrentCulture))
				{
					var panel = PredictiveModelingUtilities.GetVisualPanelForPage(modelPage,
						Properties.Resources.PredictiveModelingTool_DiagnosticPlotsPanelTitle);
					if (panel == null)
					{
						panel = modelPage.Visuals.AddNew(VisualTypeIdentifiers.DiagnosticVisualizationsListArea);
						panel.Title = Properties.Resources.PredictiveModelingTool_DiagnosticPlotsPanelTitle;
						panel.ShowTitle = true;
					}
					var htmlArea = panel.As<DiagnosticVisualizationsListArea>();
					htmlArea.ModelDataFunctionName = dataFunctionName;
					htmlArea.HelpContextId = "315013";
					// Old link controls are cleared, so a re-render lists only the current plot
					// description rows.
					htmlArea.Controls.Clear();

					// Each row's link control comes from the registered action control factory.
					var buttonFactory =
						(ActionControlFactory)
						document.Context.GetService<HtmlTextAreaControlRegistry>().FindFactory(
							HtmlTextAreaControlTypeIdentifiers.Action);
					var htmlStr = string.Empty;

					// Columns are looked up by name, so the plot description table must contain
					// all seven.
					var col0 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.MenuName]);
					var col1 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.PlotType]);
					var col2 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Title]);
					var col3 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Xdatatable]);
					var col4 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Xcolumn]);
					var col5 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Ydatatable]);
					var col6 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Ycolumn]);

					var columns = new DataValueCursor[] { col0, col1, col2, col3, col4, col5, col6 };
					var dataRowIndex = 0;
					foreach (var dataRow in dataTable.GetRows(columns))
					{
						var menuName = col0.CurrentValue;
						var plotType = col1.CurrentValue;
						var plotTitle = col2.CurrentValue;
						// Description rows name tables by output parameter name. These calls turn
						// them into the actual document table names for this function.
						var xDataTableName = PredictiveModelingUtilities.GetOutputTableNameFromParameterName(dataFunction, col3.CurrentValue);
						var xColumnName = col4.CurrentValue;
						var yDataTableName = PredictiveModelingUtilities.GetOutputTableNameFromParameterName(dataFunction, col5.CurrentValue);
						var yColumnName = col6.CurrentValue;

						// The control is created from the menu name and shown as a link rather
						// than a button.
						var buttonControl = (ActionControl)buttonFactory.Create(menuName);
						buttonControl.ViewMode = ActionControlViewMode.Link;

						var actionLink = htmlArea.ActionLinks.AddNew();
						// false marks a model page, so DiagnosticPlotExecutor falls back to the
						// model layout when the page has no panels.
						var parameters = new PredictiveModelingDiagnosticPlotParameters(plotType, plotTitle, xDataTableName, xColumnName, yDataTableName, yColumnName, false);
						var diagnosticPlotOperation = new PredictiveModelingDiagnosticPlotOperation(document, modelPage, parameters);
						actionLink.Actions.Add(diagnosticPlotOperation);

						buttonControl.ActionLinkReference = actionLink;

						htmlArea.Controls.Add(buttonControl);

						// Each control is placed in the HTML as its own paragraph that references
						// the control's FormattedId, in row order.
						htmlStr += Localization.FormatInvariant("<p><EltenoControl id=\"{0}\" /></p>",
																buttonControl.FormattedId);

						if (createFirstDiagnosticPlot)
						{
							// The first row, and every row whose menu name is "Variable
							// Importance" in any letter case, are plotted at once. If the first
							// row is that menu, it is plotted only once.
							if (dataRowIndex == 0 || string.Equals(menuName, "Variable Importance", StringComparison.OrdinalIgnoreCase))
							{
								CreateDiagnosticPlot(document, modelPage, parameters);
							}
						}
						dataRowIndex++;
					}

					htmlArea.HtmlContent = htmlStr;
				}
			}
		}

		/// <summary>
		/// Builds or refreshes an evaluation page's panels. The evaluation summary becomes a
		/// summary area with all model action buttons turned off, and the plot description becomes
		/// a list of action links. The confusion matrix is shown as HTML from its HTML output or,
		/// when no HTML output table turns up, as a table plot. Panels are matched by title and
		/// reused.
		/// </summary>
		private static void RenderEvaluationOutputs(Document document, Page page, DataFunction dataFunction, bool createFirstDiagnosticPlot = true)
		{
			if (document == null || page == null || dataFunction == null)
			{
				return;
			}
			var dataFunctionName = dataFunction.Name;
			var evaluationSummaryTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, EvaluateOutputParameterNames.EvaluationSummary);
			var plotDescriptionTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, EvaluateOutputParameterNames.PlotDescription);
			var confusionMatrixTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, EvaluateOutputParameterNames.ConfusionMatrix);
			var confusionMatrixHtmlTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunction, EvaluateOutputParameterNames.ConfusionMatrixHtml);

			// Tracks across the loop whether the HTML confusion matrix was seen and which table
			// holds the plain one. The choice is made after the loop, so the order of the two
			// outputs doesn't matter.
			var confusionTableVisualFound = false;
			DataTable confusionMatrixPlot = null;

			foreach (var dataFunctionOutput in dataFunction.Outputs)
			{
				if (!(dataFunctionOutput.OutputType == DataFunctionOutputType.Table ||
					  dataFunctionOutput.OutputType == DataFunctionOutputType.ReplaceData))
				{
					continue;
				}
				DataTable dataTable = null;
				if (dataFunctionOutput.OutputType == DataFunctionOutputType.Table)
				{
					dataTable = ((TableOutput)dataFunctionOutput).DataTableReference;
				}
				else if (dataFunctionOutput.OutputType == DataFunctionOutputType.ReplaceData)
				{
					dataTable = ((ReplaceDataOutput)dataFunctionOutput).DataTableReference;
				}
				if (dataTable == null)
				{
					continue;
				}
				if (dataTable.Name.Equals(evaluationSummaryTableName, StringComparison.CurrentCulture))
				{
					var panel = PredictiveModelingUtilities.GetVisualPanelForPage(page, Properties.Resources.PredictiveModelingTool_EvaluationSummaryPanelTitle);
					if (panel == null)
					{
						panel = page.Visuals.AddNew(VisualTypeIdentifiers.PredictiveModelSummaryArea);
						panel.Title = Properties.Resources.PredictiveModelingTool_EvaluationSummaryPanelTitle;
						panel.ShowTitle = true;
					}
					var summaryArea = panel.As<PredictiveModelSummaryArea>();
					summaryArea.ModelDataFunctionReference = dataFunction;
					summaryArea.HelpContextId = "315021";

					var modelSummaryString = string.Empty;
					var col0 = DataValueCursor.Create<string>(dataTable.Columns[0]);
					var columns = new DataValueCursor[] { col0 };
					// Unlike the model summary, no rows are skipped. Every first-column value is
					// HTML-encoded and joined with "<br />".
					foreach (var dataRow in dataTable.GetRows(columns))
					{
						if (modelSummaryString.Length > 0)
						{
							modelSummaryString += Localization.FormatInvariant("<br />");
						}
						if (dataRow != null)
						{
							modelSummaryString += HttpUtility.HtmlEncode(col0.CurrentValue);
						}
					}

					summaryArea.HtmlContent = modelSummaryString;
					// The evaluation page is not itself a model, so the refit, edit, evaluate,
					// predict, export and duplicate buttons are hidden.
					summaryArea.HasRefitButton = false;
					summaryArea.HasEditButton = false;
					summaryArea.HasEvalButton = false;
					summaryArea.HasPredictButton = false;
					summaryArea.HasExportButton = false;
					summaryArea.HasDuplicateButton = false;

					// verify we are showing the model input data table in the hyperlink
					var matchedDataTable = (DataTable)PredictiveModelingUtilities.GetInputValueByName(dataFunction, EvaluateInputParameterNames.MatchedDataTable);
					// The summary area's table link points at the table the model was evaluated
					// against.
					if (matchedDataTable != null)
					{
						summaryArea.ModelInputDataTableReference = matchedDataTable;
					}
					summaryArea.ModelSetupIsComplete = true;
				}
				else if (dataTable.Name.Equals(plotDescriptionTableName, StringComparison.CurrentCulture))
				{
					var panel = PredictiveModelingUtilities.GetVisualPanelForPage(page, Properties.Resources.PredictiveModelingTool_DiagnosticPlotsPanelTitle);
					if (panel == null)
					{
						panel = page.Visuals.AddNew(VisualTypeIdentifiers.DiagnosticVisualizationsListArea);
						panel.Title = Properties.Resources.PredictiveModelingTool_DiagnosticPlotsPanelTitle;
						panel.ShowTitle = true;
					}
					var htmlArea = panel.As<DiagnosticVisualizationsListArea>();
					htmlArea.ModelDataFunctionName = dataFunctionName;
					htmlArea.HelpContextId = "315021";
					htmlArea.Controls.Clear();

					var buttonFactory = (ActionControlFactory)document.Context.GetService<HtmlTextAreaControlRegistry>().FindFactory(HtmlTextAreaControlTypeIdentifiers.Action);
					var htmlStr = string.Empty;

					var col0 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.MenuName]);
					var col1 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.PlotType]);
					var col2 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Title]);
					var col3 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Xdatatable]);
					var col4 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Xcolumn]);
					var col5 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Ydatatable]);
					var col6 = DataValueCursor.Create<string>(dataTable.Columns[PredictiveModelingOutputPlotDescriptionColumnNames.Ycolumn]);

					var columns = new DataValueCursor[] { col0, col1, col2, col3, col4, col5, col6 };
					var dataRowIndex = 0;
					foreach (var dataRow in dataTable.GetRows(columns))
					{
						var menuName = col0.CurrentValue;
						var plotType = col1.CurrentValue;
						var plotTitle = col2.CurrentValue;
						var xDataTableName = PredictiveModelingUtilities.GetOutputTableNameFromParameterName(dataFunction, col3.CurrentValue);
						var xColumnName = col4.CurrentValue;
						var yDataTableName = PredictiveModelingUtilities.GetOutputTableNameFromParameterName(dataFunction, col5.CurrentValue);
						var yColumnName = col6.CurrentValue;

						var buttonControl = (ActionControl)buttonFactory.Create(menuName);
						buttonControl.ViewMode = ActionControlViewMode.Link;

						var actionLink = htmlArea.ActionLinks.AddNew();
						// true marks an evaluation page, so DiagnosticPlotExecutor falls back to
						// the evaluation layout.
						var parameters = new PredictiveModelingDiagnosticPlotParameters(plotType, plotTitle, xDataTableName, xColumnName, yDataTableName, yColumnName, true);
						var diagnosticPlotOperation = new PredictiveModelingDiagnosticPlotOperation(document, page, parameters);
						actionLink.Actions.Add(diagnosticPlotOperation);

						buttonControl.ActionLinkReference = actionLink;
						htmlArea.Controls.Add(buttonControl);

						htmlStr += Localization.FormatInvariant("<p><EltenoControl id=\"{0}\" /></p>",
																buttonControl.FormattedId);

						// create the first and the sixth plot initially
						if (createFirstDiagnosticPlot)
						{
							// Rows are counted from 0, so a description with fewer than six rows
							// gets only its first plot.
							if (dataRowIndex == 0 || dataRowIndex == 5)
							{
								CreateDiagnosticPlot(document, page, parameters);
							}
						}
						dataRowIndex++;
					}

					htmlArea.HtmlContent = htmlStr;
				}
				else if (dataTable.Name.Equals(confusionMatrixTableName, StringComparison.CurrentCulture))
				{
					// shown as a table only when there is no HTML version of the confusion matrix
					confusionMatrixPlot = dataTable;
				}
				else if (dataTable.Name.Equals(confusionMatrixHtmlTableName, StringComparison.CurrentCulture))
				{
					// The flag is set as soon as the HTML table exists, even if no string is found
					// in it. The table version is then not built.
					confusionTableVisualFound = true;
					var panel = PredictiveModelingUtilities.GetVisualPanelForPage(page, Properties.Resources.PredictiveModelingTool_ConfusionMatrixTable);
					if (panel == null)
					{
						panel = page.Visuals.AddNew(VisualTypeIdentifiers.HtmlTextArea);
						panel.Title = Properties.Resources.PredictiveModelingTool_ConfusionMatrixTable;
						panel.ShowTitle = true;
					}

					// Only the first value of the first column is read. A value that is not a
					// string leaves the panel content unchanged.
					if (dataTable.Columns != null && dataTable.Columns.Count > 0
						&& dataTable.Columns[0].RowValues != null && dataTable.Columns[0].RowValues.Count > 0)
					{
						var htmlString = dataTable.Columns[0].RowValues.GetValue_POOR_PERFORMANCE(0).ValidValue as string;
						if (htmlString != null)
						{
							var htmlArea = panel.As<HtmlTextArea>();
							htmlArea.HtmlContent = htmlString;
						}
					}
				}
			}

			// Runs once after all outputs are seen, so the table version is built only when
			// there is no HTML output.
			if (!confusionTableVisualFound && confusionMatrixPlot != null)
			{
				// The panel is found by the same confusion matrix title and shown as a table plot
				// with every column of the plain matrix.
				Visual panel = PredictiveModelingUtilities.GetVisualPanelForPage(page, Properties.Resources.PredictiveModelingTool_ConfusionMatrixTable);
				if (panel == null)
				{
					panel = page.Visuals.AddNew(VisualTypeIdentifiers.Table);
					panel.Title = Properties.Resources.PredictiveModelingTool_ConfusionMatrixTable;
					panel.ShowTitle = true;
				}

				var tablePlot = panel.As<TablePlot>();
				tablePlot.AutoConfigure();
				tablePlot.Legend.Visible = false;
				tablePlot.TableColumns.Clear();
				tablePlot.Data.DataTableReference = confusionMatrixPlot;
				foreach (DataColumn column in confusionMatrixPlot.Columns)
				{
					tablePlot.TableColumns.Add(column);
				}
			}

		}

		/// <summary>
		/// Copies a function's stored input values back into a prompt model for editing or
		/// duplicating. Absent or null inputs leave the prompt's own values. The enum inputs are
		/// unboxed directly, which works for a boxed int or the enum itself; a value boxed as
		/// another type throws InvalidCastException.
		/// </summary>
		private static void PopulateToolPromptModelFromDataFunction(ref PredictiveModelingToolPromptModel toolPromptModel, DataFunction dataFunctionReference)
		{
			if (toolPromptModel == null) { return; }

			if (dataFunctionReference == null) { return; }

			var inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.ModelingType);
			if (inputValueObject != null)
			{
				toolPromptModel.ModelingType = (ModelingType)inputValueObject;
			}

			// The name comes from the function itself rather than from the ModelingName input, so
			// a renamed function reports its current name.
			toolPromptModel.ModelingName = dataFunctionReference.Name;

			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.ModelingMethod);
			if (inputValueObject != null)
			{
				toolPromptModel.ModelingMethod = (ModelingMethod)inputValueObject;
			}

			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.ModelingComment);
			if (inputValueObject != null)
			{
				toolPromptModel.ModelingComment = inputValueObject as string;
			}

			// The source table comes from the input's table reference rather than its value, and
			// only the table's name goes into the prompt.
			var sourceInput = PredictiveModelingUtilities.GetInputByName(dataFunctionReference, PredictiveModelingInputParameterNames.InDataTable);
			if (sourceInput != null)
			{
				var inputTable = sourceInput.DataTableReference;
				if (inputTable != null)
				{
					toolPromptModel.SourceTableName = inputTable.Name;
				}
			}

			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.ModelingFormula);
			if (inputValueObject != null)
			{
				toolPromptModel.ModelingFormula = inputValueObject as string;
			}

			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.WeightsColumnName);
			if (inputValueObject != null)
			{
				toolPromptModel.WeightsColumnName = inputValueObject as string;
			}

			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.ResponseColumnName);
			if (inputValueObject != null)
			{
				toolPromptModel.ResponseColumnName = inputValueObject as string;
			}

			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.ResponseLevel);
			if (inputValueObject != null)
			{
				toolPromptModel.ResponseLevel = inputValueObject as string;
			}

			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.MaximumIterations);
			if (inputValueObject != null)
			{
				// Numeric settings are converted through helpers rather than unboxed like the
				// enums above.
				toolPromptModel.MaximumIterations = PredictiveModelingUtilities.ConvertObjectValueToInt(inputValueObject);
			}
			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.ConvergenceTolerance);
			if (inputValueObject != null)
			{
				toolPromptModel.ConvergenceTolerance = PredictiveModelingUtilities.ConvertObjectValueToDouble(inputValueObject);
			}

			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.MinimumSplit);
			if (inputValueObject != null)
			{
				toolPromptModel.MinimumSplit = PredictiveModelingUtilities.ConvertObjectValueToInt(inputValueObject);
			}
			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.MaximumDepth);
			if (inputValueObject != null)
			{
				toolPromptModel.MaximumDepth = PredictiveModelingUtilities.ConvertObjectValueToInt(inputValueObject);
			}
			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.ComplexityParameter);
			if (inputValueObject != null)
			{
				toolPromptModel.ComplexityParameter = PredictiveModelingUtilities.ConvertObjectValueToDouble(inputValueObject);
			}
			inputValueObject = PredictiveModelingUtilities.GetInputValueByName(dataFunctionReference, PredictiveModelingInputParameterNames.CrossValidationGroupSize);
			if (inputValueObject != null)
			{
				toolPromptModel.CrossValidationGroupSize = PredictiveModelingUtilities.ConvertObjectValueToInt(inputValueObject);
			}
		}

		/// <summary>
		/// Builds and adds the hidden fit function for a new model, tied to the given page, without
		/// running it. Every method gets the same inputs. Outputs are the model value, summary,
		/// plot description, plot data and variable importance, plus coefficients for linear and
		/// logistic regression only. The model value goes into a fresh persistent binary document
		/// property named after the model, replacing any property of that name; each table output
		/// gets a new table. Null arguments return null.
		/// </summary>
		private static DataFunction CreateModelDataFunction(Document document, Page page, PredictiveModelingToolPromptModel toolPromptModel)
		{
			DataFunction dataFunction = null;
			if (document == null || page == null || toolPromptModel == null)
			{
				return dataFunction;
			}

			var definitionBuilder = new DataFunctionDefinitionBuilder(toolPromptModel.ModelingName, DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);
			var formulaInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingFormula, DataType.String, false);
			definitionBuilder.InputParameters.Add(formulaInputParameter);

			var modelInputParameter = new InputParameterBuilder(PredictiveModelingInputParameterNames.InDataTable, ParameterType.Table).Build();
			definitionBuilder.InputParameters.Add(modelInputParameter);

			var weightsInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.WeightsColumnName, DataType.String, true);
			definitionBuilder.InputParameters.Add(weightsInputParameter);

			var modelingNameInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingName, DataType.String, false);
			definitionBuilder.InputParameters.Add(modelingNameInputParameter);

			var modelingTypeInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingType, DataType.Integer, true);
			definitionBuilder.InputParameters.Add(modelingTypeInputParameter);

			var modelingMethodInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingMethod, DataType.Integer, true);
			definitionBuilder.InputParameters.Add(modelingMethodInputParameter);

			var modelingCommentInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingComment, DataType.String, true);
			definitionBuilder.InputParameters.Add(modelingCommentInputParameter);

			var responseColumnNameInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ResponseColumnName, DataType.String, true);
			definitionBuilder.InputParameters.Add(responseColumnNameInputParameter);

			var responseLevelInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ResponseLevel, DataType.String, true);
			definitionBuilder.InputParameters.Add(responseLevelInputParameter);

			var maxIterInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.MaximumIterations, DataType.Integer, true);
			definitionBuilder.InputParameters.Add(maxIterInputParameter);

			var convTolInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ConvergenceTolerance, DataType.Real, true);
			definitionBuilder.InputParameters.Add(convTolInputParameter);

			var minSplitInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.MinimumSplit, DataType.Integer, true);
			definitionBuilder.InputParameters.Add(minSplitInputParameter);

			var maxDepthInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.MaximumDepth, DataType.Integer, true);
			definitionBuilder.InputParameters.Add(maxDepthInputParameter);

			var cpInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ComplexityParameter, DataType.Real, true);
			definitionBuilder.InputParameters.Add(cpInputParameter);

			var xValInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.CrossValidationGroupSize, DataType.Integer, true);
			definitionBuilder.InputParameters.Add(xValInputParameter);

			var nameRowInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.NameRowIndex, DataType.String, true);
			definitionBuilder.InputParameters.Add(nameRowInputParameter);

			var modelOuputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.LinearModelObject, ParameterType.Value).Build();
			definitionBuilder.OutputParameters.Add(modelOuputParameter);

			var summaryOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.ModelSummary, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(summaryOutputParameter);

			var plotDescOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.PlotDescription, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(plotDescOutputParameter);

			var plotDataOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.PlotData, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(plotDataOutputParameter);

			OutputParameter coefDataOutputParameter = null;
			// Comparing the int values is the same test as comparing the enum values, as in the
			// logistic test beside it.
			if ((int)toolPromptModel.ModelingMethod == (int)ModelingMethod.LinearRegression
				|| toolPromptModel.ModelingMethod == ModelingMethod.LogisticRegression)
			{
				coefDataOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.Coefficients, ParameterType.Table).Build();
				definitionBuilder.OutputParameters.Add(coefDataOutputParameter);
			}

			var varImpDataOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.VariableImportanceTable, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(varImpDataOutputParameter);

			var script = new StringBuilder();
			script.AppendLine("library(EltenoStats, quietly=TRUE)");
			script.AppendLine("library(EltenoUtils, quietly=TRUE)");
			// Each script calls one fit function with the input parameter names as arguments, then
			// copies each named element of the returned list into a variable of the same name.
			// Example: an output named O gets the line "O <- outputList$O".
			if ((int)toolPromptModel.ModelingMethod == (int)ModelingMethod.LinearRegression)
			{
				script.AppendLine(Localization.FormatInvariant(
					"outputList <- linearRegFit({0}, {1}, {2}, {3}, {4})",
					PredictiveModelingInputParameterNames.ModelingFormula, PredictiveModelingInputParameterNames.InDataTable,
					PredictiveModelingInputParameterNames.WeightsColumnName, PredictiveModelingInputParameterNames.ModelingName,
					PredictiveModelingInputParameterNames.NameRowIndex));
				foreach (var outputName in new string[]
											{
												PredictiveModelingOutputParameterNames.LinearModelObject,
												PredictiveModelingOutputParameterNames.Coefficients,
												PredictiveModelingOutputParameterNames.ModelSummary,
												PredictiveModelingOutputParameterNames.PlotData,
												PredictiveModelingOutputParameterNames.PlotDescription,
												PredictiveModelingOutputParameterNames.VariableImportanceTable
											})
				{
					script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
				}
			}
			else if (toolPromptModel.ModelingMethod == ModelingMethod.LogisticRegression)
			{
				script.AppendLine(Localization.FormatInvariant(
					"outputList <- logisticRegFit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
					PredictiveModelingInputParameterNames.ModelingFormula,
					PredictiveModelingInputParameterNames.InDataTable,
					PredictiveModelingInputParameterNames.WeightsColumnName,
					PredictiveModelingInputParameterNames.ModelingName,
					PredictiveModelingInputParameterNames.ResponseLevel,
					PredictiveModelingInputParameterNames.ConvergenceTolerance,
					PredictiveModelingInputParameterNames.MaximumIterations,
					PredictiveModelingInputParameterNames.NameRowIndex));
				foreach (var outputName in new string[]
											{
												PredictiveModelingOutputParameterNames.LinearModelObject,
												PredictiveModelingOutputParameterNames.Coefficients,
												PredictiveModelingOutputParameterNames.ModelSummary,
												PredictiveModelingOutputParameterNames.PlotData,
												PredictiveModelingOutputParameterNames.PlotDescription,
												PredictiveModelingOutputParameterNames.VariableImportanceTable
											})
				{
					script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
				}
			}
			else if (toolPromptModel.ModelingMethod == ModelingMethod.RegressionTree)
			{
				// The tree fits take no weights column and return no coefficients. This matches
				// the definition above, which has no coefficients output for them.
				script.AppendLine(Localization.FormatInvariant(
					"outputList <- treeRegFit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
					PredictiveModelingInputParameterNames.ModelingFormula,
					PredictiveModelingInputParameterNames.InDataTable,
					PredictiveModelingInputParameterNames.ModelingName,
					PredictiveModelingInputParameterNames.MinimumSplit,
					PredictiveModelingInputParameterNames.MaximumDepth,
					PredictiveModelingInputParameterNames.ComplexityParameter,
					PredictiveModelingInputParameterNames.CrossValidationGroupSize,
					PredictiveModelingInputParameterNames.NameRowIndex));
				foreach (var outputName in new string[]
											{
												PredictiveModelingOutputParameterNames.LinearModelObject,
												PredictiveModelingOutputParameterNames.ModelSummary,
												PredictiveModelingOutputParameterNames.PlotData,
												PredictiveModelingOutputParameterNames.PlotDescription,
												PredictiveModelingOutputParameterNames.VariableImportanceTable
											})
				{
					script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
				}
			}
			else if (toolPromptModel.ModelingMethod == ModelingMethod.ClassificationTree)
			{
				script.AppendLine(Localization.FormatInvariant(
					"outputList <- treeClassFit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
					PredictiveModelingInputParameterNames.ModelingFormula,
					PredictiveModelingInputParameterNames.InDataTable,
					PredictiveModelingInputParameterNames.ModelingName,
					PredictiveModelingInputParameterNames.MinimumSplit,
					PredictiveModelingInputParameterNames.MaximumDepth,
					PredictiveModelingInputParameterNames.ComplexityParameter,
					PredictiveModelingInputParameterNames.CrossValidationGroupSize,
					PredictiveModelingInputParameterNames.NameRowIndex));
				foreach (var outputName in new string[]
											{
												PredictiveModelingOutputParameterNames.LinearModelObject,
												PredictiveModelingOutputParameterNames.ModelSummary,
												PredictiveModelingOutputParameterNames.PlotData,
												PredictiveModelingOutputParameterNames.PlotDescription,
												PredictiveModelingOutputParameterNames.VariableImportanceTable
											})
				{
					script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
				}
			}
			// For a method outside these four, the script holds only the two library lines.
			definitionBuilder.Settings.Add("script", script.ToString());
			// Marks the definition as a fit model and adds the page id parameter that
			// SetPageForDataFunction fills in below.
			PredictiveModelingUtilities.SetFitModelDataFunction(definitionBuilder);
			PredictiveModelingUtilities.AddPageIdParameter(definitionBuilder);

			var modelFunctionDefinition = definitionBuilder.Build();
			// CreateNew builds the function without adding it. The page link and inputs are set
			// first, and AddFunction then puts the function in the document.
			dataFunction = document.Data.DataFunctions.CreateNew(modelFunctionDefinition.FunctionName, modelFunctionDefinition);
			PredictiveModelingUtilities.SetPageForDataFunction(dataFunction, page);
			SetPredictiveModelInputValuesFromPromptModel(document, dataFunction, toolPromptModel);
			document.Data.DataFunctions.AddFunction(dataFunction, DataFunctionActionLogContext.NoLog);
			dataFunction.Visible = false;

			var propertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(dataFunction.Name);
			// A property already under this name is removed first, so the new model gets a fresh
			// property whose description is the modeling comment.
			if (document.Data.Properties.TryGetProperty(DataPropertyClass.Document, propertyName, out var dataProperty))
			{
				document.Data.Properties.RemoveProperty(DataPropertyClass.Document, dataProperty);
			}
			var newDataProperty = new DataProperty(propertyName, toolPromptModel.ModelingComment,
				DataPropertyAttributes.IsPersistent,
				DataType.Binary);
			document.Data.Properties.AddProperty(DataPropertyClass.Document, newDataProperty);
			// The model value output writes into the property just added, which the evaluate,
			// predict and export paths look up by the same derived name.
			dataFunction.Outputs.SetPropertyOutput(modelOuputParameter, PropertyOutputBuilder.CreateDocumentPropertyOutput(propertyName, document.Data), DataFunctionActionLogContext.NoLog);

			// Each table output gets a new table named from the model and parameter names,
			// removing any existing table of that name.
			SetDataFunctionOutputParameterToTable(document, dataFunction, summaryOutputParameter);
			SetDataFunctionOutputParameterToTable(document, dataFunction, plotDescOutputParameter);
			SetDataFunctionOutputParameterToTable(document, dataFunction, plotDataOutputParameter);
			if (coefDataOutputParameter != null)
			{
				SetDataFunctionOutputParameterToTable(document, dataFunction, coefDataOutputParameter);
			}
			SetDataFunctionOutputParameterToTable(document, dataFunction, varImpDataOutputParameter);

			return dataFunction;
		}

		/// <summary>
		/// Removes a function, its model property if it is a fit model, and every table its table
		/// or replace-data outputs point at. deleteTablesFirst only decides whether those tables go
		/// before or after the function; both callers in this class use false.
		/// </summary>
		private static void DeleteModelDataFunctionAndSupportingFiles(Document document, DataFunction dataFunction, bool deleteTablesFirst = false)
		{
			if (document == null || dataFunction == null)
			{
				return;
			}

			// A set, so a table referenced by more than one output is removed only once.
			var tableReferences = new HashSet<DataTable>();
			foreach (var dataFunctionOutput in dataFunction.Outputs)
			{
				if (dataFunctionOutput.OutputType == DataFunctionOutputType.Table || dataFunctionOutput.OutputType == DataFunctionOutputType.ReplaceData)
				{
					DataTable dataTable = null;
					if (dataFunctionOutput.OutputType == DataFunctionOutputType.Table)
					{
						dataTable = ((TableOutput)dataFunctionOutput).DataTableReference;
					}
					else if (dataFunctionOutput.OutputType == DataFunctionOutputType.ReplaceData)
					{
						dataTable = ((ReplaceDataOutput)dataFunctionOutput).DataTableReference;
					}
					if (dataTable != null)
					{
						tableReferences.Add(dataTable);
					}
				}
			}

			// remove the document property holding the serialized model
			if (PredictiveModelingUtilities.IsFitModelDataFunction(dataFunction))
			{
				// Only fit models own a model property. Evaluation functions merely read the
				// model's property, so deleting them leaves it in place.
				var propertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(dataFunction.Name);
				DataProperty dataProperty = null;
				// The return value is ignored. A missing property leaves dataProperty null, and
				// nothing is removed.
				document.Data.Properties.TryGetProperty(DataPropertyClass.Document, propertyName, out dataProperty);
				if (dataProperty != null)
				{
					document.Data.Properties.RemoveProperty(DataPropertyClass.Document, dataProperty);
				}
			}

			if (deleteTablesFirst)
			{
				foreach (var dataTable in tableReferences)
				{
					document.Data.Tables.Remove(dataTable);
				}
			}
			document.Data.DataFunctions.Remove(dataFunction, DataFunctionActionLogContext.NoLog);
			if (!deleteTablesFirst)
			{
				foreach (var dataTable in tableReferences)
				{
					document.Data.Tables.Remove(dataTable);
				}
			}
		}

		/// <summary>
		/// Deletes a model together with what was built from it. Its evaluation function, found by
		/// name, is removed before the model; then the evaluation page and the model page go. Both
		/// pages are looked up first, while the functions that record them still exist.
		/// </summary>
		private static void DeleteModelDataFunction(Document document, DataFunction dataFunction)
		{
			if (document == null || dataFunction == null)
			{
				return;
			}


			var modelPage = PredictiveModelingUtilities.GetPageForDataFunction(document, dataFunction);

			// the model may also have an evaluation data function with its own page
			Page evalPage = null;
			// Example: a model named "m1" looks for a function named "evaluatem1". Prediction
			// functions, named "predict" plus the model name, are not looked up here.
			var dataFunctionEval = PredictiveModelingUtilities.GetDataFunctionInDocumentByName(document, Localization.FormatInvariant("evaluate{0}", dataFunction.Name));
			if (dataFunctionEval != null)
			{
				evalPage = PredictiveModelingUtilities.GetPageForDataFunction(document, dataFunctionEval);
				DeleteModelDataFunctionAndSupportingFiles(document, dataFunctionEval);
			}

			DeleteModelDataFunctionAndSupportingFiles(document, dataFunction);

			if (evalPage != null)
			{
				document.Pages.Remove(evalPage);
			}
			if (modelPage != null)
			{
				document.Pages.Remove(modelPage);
			}
		}

		/// <summary>
		/// Builds and adds the hidden evaluation function for a model against a matched data table,
		/// tied to the given page, without running it. The model is read through an expression
		/// input that names the model's document property. The matched table is passed with only
		/// the response and predictor columns. Original and matched column names go in as quoted,
		/// tab-joined strings. Classification methods also get confusion matrix outputs.
		/// </summary>
		private static DataFunction EvaluateModelDataFunction(Document document, Page page, EvaluateAnalyticModelPromptModel toolPromptModel)
		{
			DataFunction dataFunction = null;
			if (document == null || page == null || toolPromptModel == null)
			{
				return dataFunction;
			}

			// The model's stored ModelingMethod input is unboxed directly, so the model must have
			// that value; unboxing null throws NullReferenceException.
			var modelingMethod = (ModelingMethod)PredictiveModelingUtilities.GetInputValueByName(toolPromptModel.Model, PredictiveModelingInputParameterNames.ModelingMethod);

			// The function is named "evaluate" plus the model name, the name
			// DeleteModelDataFunction searches for when removing the model.
			var definitionBuilder = new DataFunctionDefinitionBuilder(Localization.FormatInvariant("evaluate{0}", toolPromptModel.Model.Name), DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);

			var modelInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				EvaluateInputParameterNames.LinearModelObject, DataType.Binary, false);
			definitionBuilder.InputParameters.Add(modelInputParameter);

			var datasetInputParameter = new InputParameterBuilder(
				EvaluateInputParameterNames.MatchedDataTable, ParameterType.Table).Build();
			definitionBuilder.InputParameters.Add(datasetInputParameter);

			var originalResponseColumnNameInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				EvaluateInputParameterNames.OriginalResponseColumnName, DataType.String, false);
			definitionBuilder.InputParameters.Add(originalResponseColumnNameInputParameter);

			var matchedResponseColumnNameInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				EvaluateInputParameterNames.MatchedResponseColumnName, DataType.String, false);
			definitionBuilder.InputParameters.Add(matchedResponseColumnNameInputParameter);

			var originalPredictorColumnNamesInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				EvaluateInputParameterNames.OriginalPredictorColumnNames, DataType.String, false);
			definitionBuilder.InputParameters.Add(originalPredictorColumnNamesInputParameter);

			var matchedPredictorColumnNamesInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				EvaluateInputParameterNames.MatchedPredictorColumnNames, DataType.String, false);
			definitionBuilder.InputParameters.Add(matchedPredictorColumnNamesInputParameter);

			var modelNameInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				EvaluateInputParameterNames.ModelingName, DataType.String, false);
			definitionBuilder.InputParameters.Add(modelNameInputParameter);

			var nameColumnRowIndexInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				EvaluateInputParameterNames.NameRowIndex, DataType.String, false);
			definitionBuilder.InputParameters.Add(nameColumnRowIndexInputParameter);

			var evaluationSummaryOutputParameter = new OutputParameterBuilder(EvaluateOutputParameterNames.EvaluationSummary, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(evaluationSummaryOutputParameter);

			var plotDescOutputParameter = new OutputParameterBuilder(EvaluateOutputParameterNames.PlotDescription, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(plotDescOutputParameter);

			var plotDataOutputParameter = new OutputParameterBuilder(EvaluateOutputParameterNames.PlotData, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(plotDataOutputParameter);

			OutputParameter confusionMatrixOutputParameter = null;
			OutputParameter confusionMatrixHtmlOutputParameter = null;
			// Only logistic regression and classification tree evaluations get the two confusion
			// matrix outputs, which RenderEvaluationOutputs and LayoutEvaluationPagePanels look
			// for by name and title.
			if (modelingMethod == ModelingMethod.LogisticRegression || modelingMethod == ModelingMethod.ClassificationTree)
			{
				confusionMatrixOutputParameter = new OutputParameterBuilder(EvaluateOutputParameterNames.ConfusionMatrix, ParameterType.Table).Build();
				definitionBuilder.OutputParameters.Add(confusionMatrixOutputParameter);

				confusionMatrixHtmlOutputParameter = new OutputParameterBuilder(EvaluateOutputParameterNames.ConfusionMatrixHtml, ParameterType.Table).Build();
				definitionBuilder.OutputParameters.Add(confusionMatrixHtmlOutputParameter);
			}

			var script = new StringBuilder();
			script.AppendLine("library(EltenoStats, quietly=TRUE)");
			script.AppendLine("library(EltenoUtils, quietly=TRUE)");
			script.AppendLine("modelObj <- BlobToSObject(modelObj)"); // the model is stored as a blob in a document property
			if ((int)modelingMethod == (int)ModelingMethod.LinearRegression)
			{
				script.AppendLine(Localization.FormatInvariant("outputList <- linearRegEvaluate({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})"
				, EvaluateInputParameterNames.LinearModelObject
				, EvaluateInputParameterNames.MatchedDataTable
				, EvaluateInputParameterNames.OriginalResponseColumnName
				, EvaluateInputParameterNames.MatchedResponseColumnName
				, EvaluateInputParameterNames.OriginalPredictorColumnNames
				, EvaluateInputParameterNames.MatchedPredictorColumnNames
				, EvaluateInputParameterNames.ModelingName
				, EvaluateInputParameterNames.NameRowIndex));

				foreach (var outputName in new string[]
										   {
											   EvaluateOutputParameterNames.EvaluationSummary,
											   EvaluateOutputParameterNames.PlotData,
											   EvaluateOutputParameterNames.PlotDescription
										   })
				{
					script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
				}
			}
			else if (modelingMethod == ModelingMethod.LogisticRegression)
			{
				script.AppendLine(Localization.FormatInvariant("outputList <- logisticRegEvaluate({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})"
				, EvaluateInputParameterNames.LinearModelObject
				, EvaluateInputParameterNames.MatchedDataTable
				, EvaluateInputParameterNames.OriginalResponseColumnName
				, EvaluateInputParameterNames.MatchedResponseColumnName
				, EvaluateInputParameterNames.OriginalPredictorColumnNames
				, EvaluateInputParameterNames.MatchedPredictorColumnNames
				, EvaluateInputParameterNames.ModelingName
				, EvaluateInputParameterNames.NameRowIndex));

				foreach (var outputName in new string[]
										   {
											   EvaluateOutputParameterNames.EvaluationSummary,
											   EvaluateOutputParameterNames.ConfusionMatrix,
											   EvaluateOutputParameterNames.ConfusionMatrixHtml,
											   EvaluateOutputParameterNames.PlotData,
											   EvaluateOutputParameterNames.PlotDescription
										   })
				{
					script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
				}
			}
			else if (modelingMethod == ModelingMethod.RegressionTree)
			{
				script.AppendLine(Localization.FormatInvariant("outputList <- treeRegEvaluate({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})"
				, EvaluateInputParameterNames.LinearModelObject
				, EvaluateInputParameterNames.MatchedDataTable
				, EvaluateInputParameterNames.OriginalResponseColumnName
				, EvaluateInputParameterNames.MatchedResponseColumnName
				, EvaluateInputParameterNames.OriginalPredictorColumnNames
				, EvaluateInputParameterNames.MatchedPredictorColumnNames
				, EvaluateInputParameterNames.ModelingName
				, EvaluateInputParameterNames.NameRowIndex));

				foreach (var outputName in new string[]
										   {
											   EvaluateOutputParameterNames.EvaluationSummary,
											   EvaluateOutputParameterNames.PlotData,
											   EvaluateOutputParameterNames.PlotDescription
										   })
				{
					script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
				}
			}
			else if (modelingMethod == ModelingMethod.ClassificationTree)
			{
				script.AppendLine(Localization.FormatInvariant("outputList <- treeClassEvaluate({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})"
				, EvaluateInputParameterNames.LinearModelObject
				, EvaluateInputParameterNames.MatchedDataTable
				, EvaluateInputParameterNames.OriginalResponseColumnName
				, EvaluateInputParameterNames.MatchedResponseColumnName
				, EvaluateInputParameterNames.OriginalPredictorColumnNames
				, EvaluateInputParameterNames.MatchedPredictorColumnNames
				, EvaluateInputParameterNames.ModelingName
				, EvaluateInputParameterNames.NameRowIndex));

				foreach (var outputName in new string[]
										   {
											   EvaluateOutputParameterNames.EvaluationSummary,
											   EvaluateOutputParameterNames.ConfusionMatrix,
											   EvaluateOutputParameterNames.ConfusionMatrixHtml,
											   EvaluateOutputParameterNames.PlotData,
											   EvaluateOutputParameterNames.PlotDescription
										   })
				{
					script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
				}
			}
			definitionBuilder.Settings.Add("script", script.ToString());
			PredictiveModelingUtilities.SetEvaluationDataFunction(definitionBuilder);
			PredictiveModelingUtilities.AddPageIdParameter(definitionBuilder);

			var evalFunctionDefinition = definitionBuilder.Build();

			// Unlike the fit function, this one is added to the document at once with AddNew, and
			// its page link and inputs are set afterwards.
			dataFunction = document.Data.DataFunctions.AddNew(evalFunctionDefinition.FunctionName, evalFunctionDefinition, DataFunctionActionLogContext.NoLog);
			dataFunction.Visible = false;
			PredictiveModelingUtilities.SetPageForDataFunction(dataFunction, page);

			var propertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(toolPromptModel.Model.Name);
			DataProperty modelDataProperty = null;
			document.Data.Properties.TryGetProperty(DataPropertyClass.Document, propertyName, out modelDataProperty);
			// The input is an expression naming the model's document property, so the evaluation
			// reads whatever model the property holds when it runs.
			dataFunction.Inputs.SetInput(modelInputParameter, ExpressionUtilities.CreateQualifiedDocumentPropertyExpression(modelDataProperty.Name));

			var matchedDataTable = document.Data.Tables[toolPromptModel.MatchedDataTableName];
			// May add an index column to the matched table. Its name becomes the NameRowIndex
			// input below.
			var nameColumnRowIndex = PredictiveModelingUtilities.GetOrAddIndexColumn(matchedDataTable);

			// The response column comes first, then the predictors. For example, response "y" with
			// predictors ["a","b"] gives ["y","a","b"].
			var columnsToMatch = new List<string>(toolPromptModel.MatchedPredictorColumnNames.Length + 1);
			columnsToMatch.Add(toolPromptModel.MatchedResponseColumnName);
			columnsToMatch.AddRange(toolPromptModel.MatchedPredictorColumnNames);
			var expressionString = PredictiveModelingUtilities.GetAllColumnsExpressionString(
				matchedDataTable, columnsToMatch, null, null, false);

			dataFunction.Inputs.SetInput(datasetInputParameter, expressionString, true);
			dataFunction.Inputs.SetInput(originalResponseColumnNameInputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.OriginalResponseColumnName));
			dataFunction.Inputs.SetInput(matchedResponseColumnNameInputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.MatchedResponseColumnName));
			// Names are joined with tabs and then double-quoted, so ["a","b"] becomes "a\tb" in
			// quotes. This is the same tab form ImportModel splits its predictor row with.
			dataFunction.Inputs.SetInput(originalPredictorColumnNamesInputParameter, PredictiveModelingUtilities.DoubleQuoteString(PredictiveModelingUtilities.DelimitedStringFromArray(toolPromptModel.OriginalPredictorColumnNames, "\t")));
			dataFunction.Inputs.SetInput(matchedPredictorColumnNamesInputParameter, PredictiveModelingUtilities.DoubleQuoteString(PredictiveModelingUtilities.DelimitedStringFromArray(toolPromptModel.MatchedPredictorColumnNames, "\t")));
			dataFunction.Inputs.SetInput(modelNameInputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.Model.Name));
			dataFunction.Inputs.SetInput(nameColumnRowIndexInputParameter, PredictiveModelingUtilities.DoubleQuoteString(nameColumnRowIndex.Name));

			// Evaluation outputs go to new tables named from the evaluation function's name.
			// Because replaceExistingDataTable defaults to true, tables of the same name from an
			// earlier evaluation of this model are removed first.
			SetDataFunctionOutputParameterToTable(document, dataFunction, evaluationSummaryOutputParameter);
			SetDataFunctionOutputParameterToTable(document, dataFunction, plotDescOutputParameter);
			SetDataFunctionOutputParameterToTable(document, dataFunction, plotDataOutputParameter);

			if (confusionMatrixOutputParameter != null)
			{
				SetDataFunctionOutputParameterToTable(document, dataFunction, confusionMatrixOutputParameter);
			}

			if (confusionMatrixHtmlOutputParameter != null)
			{
				SetDataFunctionOutputParameterToTable(document, dataFunction, confusionMatrixHtmlOutputParameter);
			}
			return dataFunction;
		}

		/// <summary>
		/// Builds and adds the hidden prediction function, named "predict" plus the model name,
		/// without running it and without a page. It reads the model from its document property and
		/// takes only the predictor columns of the matched table. Its single table output is
		/// written back into that same matched table as added columns. A null document, prompt or
		/// model returns null.
		/// </summary>
		private static DataFunction PredictModelDataFunction(Document document, InsertPredictedColumnPromptModel toolPromptModel)
		{
			DataFunction dataFunction = null;
			if (document == null || toolPromptModel == null)
			{
				return dataFunction;
			}


			if (toolPromptModel.Model == null)
			{
				return dataFunction;
			}
			// As in evaluation, the model's ModelingMethod input is unboxed directly and must be
			// present.
			var modelingMethod = (ModelingMethod)PredictiveModelingUtilities.GetInputValueByName(toolPromptModel.Model, PredictiveModelingInputParameterNames.ModelingMethod);

			var definitionBuilder = new DataFunctionDefinitionBuilder(Localization.FormatInvariant("predict{0}", toolPromptModel.Model.Name), DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);

			var modelInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				InsertPredictedInputParameterNames.LinearModelObject, DataType.Binary, false);
			definitionBuilder.InputParameters.Add(modelInputParameter);

			var datasetInputParameter = new InputParameterBuilder(
				InsertPredictedInputParameterNames.MatchedDataTable, ParameterType.Table).Build();
			definitionBuilder.InputParameters.Add(datasetInputParameter);

			var originalPredictorColumnNamesInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				InsertPredictedInputParameterNames.OriginalPredictorColumnNames, DataType.String, false);
			definitionBuilder.InputParameters.Add(originalPredictorColumnNamesInputParameter);

			var matchedPredictorColumnNamesInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(
				InsertPredictedInputParameterNames.MatchedPredictorColumnNames, DataType.String, false);
			definitionBuilder.InputParameters.Add(matchedPredictorColumnNamesInputParameter);

			var predictedOutputColumnOutputParameter = new OutputParameterBuilder(InsertPredictedOutputParameterNames.PredictionOutputData, ParameterType.Table).Build();
			definitionBuilder.OutputParameters.Add(predictedOutputColumnOutputParameter);

			var script = new StringBuilder();
			script.AppendLine("library(EltenoStats, quietly=TRUE)");
			script.AppendLine("library(EltenoUtils, quietly=TRUE)");
			script.AppendLine("modelObj <- BlobToSObject(modelObj)"); // the model is stored as a blob in a document property
			if ((int)modelingMethod == (int)ModelingMethod.LinearRegression)
			{
				script.AppendLine(Localization.FormatInvariant("{0} <- linearRegPredict({1}, {2}, {3}, {4})"
				, InsertPredictedOutputParameterNames.PredictionOutputData
				, InsertPredictedInputParameterNames.LinearModelObject
				, InsertPredictedInputParameterNames.MatchedDataTable
				, InsertPredictedInputParameterNames.OriginalPredictorColumnNames
				, InsertPredictedInputParameterNames.MatchedPredictorColumnNames));
			}
			else if (modelingMethod == ModelingMethod.LogisticRegression)
			{
				script.AppendLine(Localization.FormatInvariant("{0} <- logisticRegPredict({1}, {2}, {3}, {4})"
				, InsertPredictedOutputParameterNames.PredictionOutputData
				, InsertPredictedInputParameterNames.LinearModelObject
				, InsertPredictedInputParameterNames.MatchedDataTable
				, InsertPredictedInputParameterNames.OriginalPredictorColumnNames
				, InsertPredictedInputParameterNames.MatchedPredictorColumnNames));
			}
			else if (modelingMethod == ModelingMethod.RegressionTree)
			{
				script.AppendLine(Localization.FormatInvariant("{0} <- treeRegPredict({1}, {2}, {3}, {4})"
				, InsertPredictedOutputParameterNames.PredictionOutputData
				, InsertPredictedInputParameterNames.LinearModelObject
				, InsertPredictedInputParameterNames.MatchedDataTable
				, InsertPredictedInputParameterNames.OriginalPredictorColumnNames
				, InsertPredictedInputParameterNames.MatchedPredictorColumnNames));
			}
			else if (modelingMethod == ModelingMethod.ClassificationTree)
			{
				script.AppendLine(Localization.FormatInvariant("{0} <- treeClassPredict({1}, {2}, {3}, {4})"
				, InsertPredictedOutputParameterNames.PredictionOutputData
				, InsertPredictedInputParameterNames.LinearModelObject
				, InsertPredictedInputParameterNames.MatchedDataTable
				, InsertPredictedInputParameterNames.OriginalPredictorColumnNames
				, InsertPredictedInputParameterNames.MatchedPredictorColumnNames));
			}
			definitionBuilder.Settings.Add("script", script.ToString());
			PredictiveModelingUtilities.SetPredictionDataFunction(definitionBuilder);

			var predictFunctionDefinition = definitionBuilder.Build();
			dataFunction = document.Data.DataFunctions.AddNew(predictFunctionDefinition.FunctionName, predictFunctionDefinition, DataFunctionActionLogContext.NoLog);
			dataFunction.Visible = false;

			var propertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(toolPromptModel.Model.Name);
			DataProperty modelDataProperty = null;
			// The property is found by an ordinal name scan over the document properties. The name
			// is formed from the model name as everywhere else.
			foreach (var property in document.Data.Properties.DocumentProperties)
			{
				if (string.Equals(property.Name, propertyName, StringComparison.Ordinal))
				{
					modelDataProperty = property;
					break;
				}
			}

			dataFunction.Inputs.SetInput(modelInputParameter, ExpressionUtilities.CreateQualifiedDocumentPropertyExpression(modelDataProperty.Name));

			// Only predictor columns are passed; unlike evaluation, no response column is
			// included.
			var expressionString = PredictiveModelingUtilities.GetAllColumnsExpressionString(document.Data.Tables[toolPromptModel.MatchedDataTableName], toolPromptModel.MatchedPredictorColumnNames.ToList(), null, null, false);

			dataFunction.Inputs.SetInput(datasetInputParameter, expressionString, true);
			dataFunction.Inputs.SetInput(originalPredictorColumnNamesInputParameter, PredictiveModelingUtilities.DoubleQuoteString(PredictiveModelingUtilities.DelimitedStringFromArray(toolPromptModel.OriginalPredictorColumnNames, "\t")));
			dataFunction.Inputs.SetInput(matchedPredictorColumnNamesInputParameter, PredictiveModelingUtilities.DoubleQuoteString(PredictiveModelingUtilities.DelimitedStringFromArray(toolPromptModel.MatchedPredictorColumnNames, "\t")));

			// The columns output adds the predicted columns to the matched table and takes its
			// selections from the dataset input.
			var predictedOutputColumnOutputBuilder = new ColumnsOutputBuilder(document.Data.Tables[toolPromptModel.MatchedDataTableName]);
			predictedOutputColumnOutputBuilder.InputToAdaptSelectionsFrom = datasetInputParameter;
			dataFunction.Outputs.SetColumnsOutput(predictedOutputColumnOutputParameter, predictedOutputColumnOutputBuilder, DataFunctionActionLogContext.NoLog);

			return dataFunction;
		}

		/// <summary>
		/// Adds the persistent function for an imported model inside one document transaction,
		/// without running it. The definition mirrors the fit function, but adds an
		/// OriginalPredictorColumnNames input, has no variable importance output and no page id,
		/// and is flagged as imported as well as fit. The model property is created with the
		/// imported blob as its value, so the model is usable without fitting.
		/// </summary>
		private static DataFunction ImportModelDataFunction(Document document, ImportModelDialogModel toolPromptModel, BinaryLargeObject blob)
		{
			DataFunction dataFunction = null;
			if (document == null || toolPromptModel == null)
			{
				return null;
			}

			// Everything inside the delegate is applied as a single document transaction.
			document.Transactions.ExecuteTransaction(delegate
			{
				var definitionBuilder = new DataFunctionDefinitionBuilder(toolPromptModel.ModelingName, DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);

				var formulaInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingFormula, DataType.String, false);
				definitionBuilder.InputParameters.Add(formulaInputParameter);

				var modelInputParameter = new InputParameterBuilder(PredictiveModelingInputParameterNames.InDataTable, ParameterType.Table).Build();
				definitionBuilder.InputParameters.Add(modelInputParameter);

				var weightsInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.WeightsColumnName, DataType.String, true);
				definitionBuilder.InputParameters.Add(weightsInputParameter);

				var modelingNameInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingName, DataType.String, false);
				definitionBuilder.InputParameters.Add(modelingNameInputParameter);

				var modelingTypeInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingType, DataType.Integer, true);
				definitionBuilder.InputParameters.Add(modelingTypeInputParameter);

				var modelingMethodInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingMethod, DataType.Integer, true);
				definitionBuilder.InputParameters.Add(modelingMethodInputParameter);

				var modelingCommentInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ModelingComment, DataType.String, true);
				definitionBuilder.InputParameters.Add(modelingCommentInputParameter);

				var responseColumnNameInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ResponseColumnName, DataType.String, true);
				definitionBuilder.InputParameters.Add(responseColumnNameInputParameter);

				var responseLevelInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ResponseLevel, DataType.String, true);
				definitionBuilder.InputParameters.Add(responseLevelInputParameter);

				var maxIterInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.MaximumIterations, DataType.Integer, true);
				definitionBuilder.InputParameters.Add(maxIterInputParameter);

				var convTolInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ConvergenceTolerance, DataType.Real, true);
				definitionBuilder.InputParameters.Add(convTolInputParameter);

				var minSplitInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.MinimumSplit, DataType.Integer, true);
				definitionBuilder.InputParameters.Add(minSplitInputParameter);

				var maxDepthInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.MaximumDepth, DataType.Integer, true);
				definitionBuilder.InputParameters.Add(maxDepthInputParameter);

				var cpInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.ComplexityParameter, DataType.Real, true);
				definitionBuilder.InputParameters.Add(cpInputParameter);

				var xValInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.CrossValidationGroupSize, DataType.Integer, true);
				definitionBuilder.InputParameters.Add(xValInputParameter);

				var nameRowInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.NameRowIndex, DataType.String, true);
				definitionBuilder.InputParameters.Add(nameRowInputParameter);

				var originalPredictorColumnNamesInputParameter = PredictiveModelingUtilities.BuildInputScalarParameter(PredictiveModelingInputParameterNames.OriginalPredictorColumnNames, DataType.String, false);
				definitionBuilder.InputParameters.Add(originalPredictorColumnNamesInputParameter);

				var modelOuputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.LinearModelObject, ParameterType.Value).Build();
				definitionBuilder.OutputParameters.Add(modelOuputParameter);

				var summaryOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.ModelSummary, ParameterType.Table).Build();
				definitionBuilder.OutputParameters.Add(summaryOutputParameter);

				var plotDescOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.PlotDescription, ParameterType.Table).Build();
				definitionBuilder.OutputParameters.Add(plotDescOutputParameter);

				var plotDataOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.PlotData, ParameterType.Table).Build();
				definitionBuilder.OutputParameters.Add(plotDataOutputParameter);

				OutputParameter coefDataOutputParameter = null;
				if ((int)toolPromptModel.ModelingMethod == (int)ModelingMethod.LinearRegression
					|| toolPromptModel.ModelingMethod == ModelingMethod.LogisticRegression)
				{
					coefDataOutputParameter = new OutputParameterBuilder(PredictiveModelingOutputParameterNames.Coefficients, ParameterType.Table).Build();
					definitionBuilder.OutputParameters.Add(coefDataOutputParameter);
				}

				var script = new StringBuilder();
				script.AppendLine("library(EltenoStats, quietly=TRUE)");
				script.AppendLine("library(EltenoUtils, quietly=TRUE)");
				if ((int)toolPromptModel.ModelingMethod == (int)ModelingMethod.LinearRegression)
				{
					script.AppendLine(Localization.FormatInvariant(
						"outputList <- linearRegFit({0}, {1}, {2}, {3}, {4})",
						PredictiveModelingInputParameterNames.ModelingFormula, PredictiveModelingInputParameterNames.InDataTable,
						PredictiveModelingInputParameterNames.WeightsColumnName, PredictiveModelingInputParameterNames.ModelingName,
						PredictiveModelingInputParameterNames.NameRowIndex));
					foreach (var outputName in new string[]
											   {
												   PredictiveModelingOutputParameterNames.LinearModelObject,
												   PredictiveModelingOutputParameterNames.Coefficients,
												   PredictiveModelingOutputParameterNames.ModelSummary,
												   PredictiveModelingOutputParameterNames.PlotData,
												   PredictiveModelingOutputParameterNames.PlotDescription
											   })
					{
						script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
					}
				}
				else if (toolPromptModel.ModelingMethod == ModelingMethod.LogisticRegression)
				{
					script.AppendLine(Localization.FormatInvariant(
						"outputList <- logisticRegFit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
						PredictiveModelingInputParameterNames.ModelingFormula,
						PredictiveModelingInputParameterNames.InDataTable,
						PredictiveModelingInputParameterNames.WeightsColumnName,
						PredictiveModelingInputParameterNames.ModelingName,
						PredictiveModelingInputParameterNames.ResponseLevel,
						PredictiveModelingInputParameterNames.ConvergenceTolerance,
						PredictiveModelingInputParameterNames.MaximumIterations,
						PredictiveModelingInputParameterNames.NameRowIndex));
					foreach (var outputName in new string[]
											   {
												   PredictiveModelingOutputParameterNames.LinearModelObject,
												   PredictiveModelingOutputParameterNames.Coefficients,
												   PredictiveModelingOutputParameterNames.ModelSummary,
												   PredictiveModelingOutputParameterNames.PlotData,
												   PredictiveModelingOutputParameterNames.PlotDescription
											   })
					{
						script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
					}
				}
				else if (toolPromptModel.ModelingMethod == ModelingMethod.RegressionTree)
				{
					script.AppendLine(Localization.FormatInvariant(
						"outputList <- treeRegFit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
						PredictiveModelingInputParameterNames.ModelingFormula,
						PredictiveModelingInputParameterNames.InDataTable,
						PredictiveModelingInputParameterNames.ModelingName,
						PredictiveModelingInputParameterNames.MinimumSplit,
						PredictiveModelingInputParameterNames.MaximumDepth,
						PredictiveModelingInputParameterNames.ComplexityParameter,
						PredictiveModelingInputParameterNames.CrossValidationGroupSize,
						PredictiveModelingInputParameterNames.NameRowIndex));
					foreach (var outputName in new string[]
											   {
												   PredictiveModelingOutputParameterNames.LinearModelObject,
												   PredictiveModelingOutputParameterNames.ModelSummary,
												   PredictiveModelingOutputParameterNames.PlotData,
												   PredictiveModelingOutputParameterNames.PlotDescription
											   })
					{
						script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
					}
				}
				else if (toolPromptModel.ModelingMethod == ModelingMethod.ClassificationTree)
				{
					script.AppendLine(Localization.FormatInvariant(
						"outputList <- treeClassFit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
						PredictiveModelingInputParameterNames.ModelingFormula,
						PredictiveModelingInputParameterNames.InDataTable,
						PredictiveModelingInputParameterNames.ModelingName,
						PredictiveModelingInputParameterNames.MinimumSplit,
						PredictiveModelingInputParameterNames.MaximumDepth,
						PredictiveModelingInputParameterNames.ComplexityParameter,
						PredictiveModelingInputParameterNames.CrossValidationGroupSize,
						PredictiveModelingInputParameterNames.NameRowIndex));
					foreach (var outputName in new string[]
											   {
												   PredictiveModelingOutputParameterNames.LinearModelObject,
												   PredictiveModelingOutputParameterNames.ModelSummary,
												   PredictiveModelingOutputParameterNames.PlotData,
												   PredictiveModelingOutputParameterNames.PlotDescription
											   })
					{
						script.AppendLine(Localization.FormatInvariant("{0} <- outputList${1}", outputName, outputName));
					}
				}
				definitionBuilder.Settings.Add("script", script.ToString());
				PredictiveModelingUtilities.SetFitModelDataFunction(definitionBuilder);
				PredictiveModelingUtilities.SetImportedModelDataFunction(definitionBuilder);

				var modelFunctionDefinition = definitionBuilder.Build();
				// Created first without being added, so the inputs below are set before
				// AddFunction puts the function in the document.
				dataFunction = document.Data.DataFunctions.CreateNew(modelFunctionDefinition.FunctionName, modelFunctionDefinition);

				// definition inputs
				SetPredictiveModelInputValuesFromPromptModel(document, dataFunction, toolPromptModel);

				// and the one input we haven't covered in this method...
				dataFunction.Inputs.SetInput(originalPredictorColumnNamesInputParameter, PredictiveModelingUtilities.DoubleQuoteString(PredictiveModelingUtilities.DelimitedStringFromArray(toolPromptModel.OriginalPredictorColumnNames, "\t")));
				document.Data.DataFunctions.AddFunction(dataFunction, DataFunctionActionLogContext.NoLog);

				// definition outputs
				var propertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(dataFunction.Name);
				// The value output is bound to the model property by name before that property is
				// added at the end of the delegate.
				dataFunction.Outputs.SetPropertyOutput(modelOuputParameter, PropertyOutputBuilder.CreateDocumentPropertyOutput(propertyName, document.Data), DataFunctionActionLogContext.NoLog);

				SetDataFunctionOutputParameterToTable(document, dataFunction, summaryOutputParameter);
				SetDataFunctionOutputParameterToTable(document, dataFunction, plotDescOutputParameter);
				SetDataFunctionOutputParameterToTable(document, dataFunction, plotDataOutputParameter);
				if (coefDataOutputParameter != null)
				{
					SetDataFunctionOutputParameterToTable(document, dataFunction, coefDataOutputParameter);
				}

				// store the imported model blob as a document property
				var newDataProperty = new DataProperty(propertyName, toolPromptModel.ModelingComment,
					DataPropertyAttributes.IsPersistent, DataType.Binary, blob);
				// The property holds the imported blob, with the import comment as its
				// description. It uses the derived name that the evaluate, predict and export
				// paths look up.
				document.Data.Properties.AddProperty(DataPropertyClass.Document, newDataProperty);
			});


			return dataFunction;
		}

		/// <summary>
		/// Writes a model's stored blob to a file as raw bytes. Nothing is written when the
		/// property is missing, has no value, is not binary, or does not hold a BinaryLargeObject.
		/// </summary>
		private static void ExportModel(Document document, DataFunction dataFunctionReference, string path)
		{
			if (document == null || dataFunctionReference == null)
			{
				return;
			}

			var propertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(dataFunctionReference.Name);
			if (document.Data.Properties.TryGetProperty(DataPropertyClass.Document, propertyName, out var value) && value.Value != null && value.DataType == DataType.Binary)
			{
				if (value.Value is BinaryLargeObject blob)
				{
					// FileMode.Create truncates an existing file, and FileShare.None blocks other
					// access while the bytes are copied.
					using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						using (var myBinaryStream = blob.GetByteStream())
						{
							myBinaryStream.CopyTo(fileStream);
						}
					}
				}
			}
		}

		/// <summary>
		/// The model's functions, tables, property and pages are all removed inside one aggregated
		/// transaction named after the model.
		/// </summary>
		private static void DeleteModel(Document document, DataFunction dataFunctionReference)
		{
			var transactionHandle = document.BeginAggregatedTransaction(Localization.Format(Properties.Resources.PredictivesAnalyticModelsPanel_DeleteModel_TaskDescription, dataFunctionReference.Name));
			DeleteModelDataFunction(document, dataFunctionReference);
			transactionHandle?.Commit();
		}

		/// <summary>
		/// Shows a model's page, rebuilding it if it was deleted. A rebuilt page is linked to the
		/// function and filled from the output tables already in the document, without running the
		/// model again, and the first diagnostic plots are recreated.
		/// </summary>
		private static void OpenModelPage(Document document, DataFunction dataFunctionReference)
		{
			var modelPage = PredictiveModelingUtilities.GetPageForDataFunction(document, dataFunctionReference);
			if (modelPage != null)
			{
				document.ActivePageReference = modelPage;
			}
			else
			{
				var transactionHandle = document.BeginAggregatedTransaction(Localization.Format(Properties.Resources.PredictiveModelingTool_ExecutionDescription_CreateModel, dataFunctionReference.Name));
				var page = document.Pages.AddNew(dataFunctionReference.Name);
				page.AutoConfigure();
				page.FilterPanel.Visible = false;
				page.DetailsOnDemandPanel.Visible = false;
				PredictiveModelingUtilities.SetPageForDataFunction(dataFunctionReference, page);
				RenderPredictiveModelOutputs(document, page, dataFunctionReference);
				LayoutPredictivePagePanels(page);
				transactionHandle?.Commit();
			}
		}

		/// <summary>
		/// Duplicates a predictive model - model always builds asynchronously.
		/// </summary>
		private static void DuplicateModel(Document document, DataFunction dataFunctionReference, object additionalInfo, Action callback)
		{
			// additionalInfo must be the new model name. A missing or empty name ends the
			// duplication after only calling the callback.
			var modelingName = additionalInfo as string;
			if (string.IsNullOrEmpty(modelingName))
			{
				callback?.Invoke();
				return;
			}

			var toolPromptModel = new PredictiveModelingToolPromptModel(document);
			// The copy takes every stored setting of the source model, including its source table
			// and formula; only the name is replaced.
			PopulateToolPromptModelFromDataFunction(ref toolPromptModel, dataFunctionReference);
			toolPromptModel.ModelingName = modelingName;

			// The transaction stays open across the asynchronous fit and is committed or rolled
			// back later on the application thread. The new page, function, property and tables
			// are therefore undone together on failure.
			var toolTransaction = document.BeginAggregatedTransaction(Localization.Format(Properties.Resources.PredictiveModelingTool_ExecutionDescription_CreateModel, toolPromptModel.ModelingName));
			var page = document.Pages.AddNew(toolPromptModel.ModelingName);
			page.AutoConfigure();
			page.FilterPanel.Visible = false;
			page.DetailsOnDemandPanel.Visible = false;

			var dataFunction = CreateModelDataFunction(document, page, toolPromptModel);
			if (dataFunction == null)
			{
				// A null function rolls back the page created above before the callback is called.
				toolTransaction?.Rollback();
				callback?.Invoke();
				return;
			}

			var applicationInvocationSuccess = new ApplicationInvocation(() =>
			{
				// Runs on the application thread after a successful fit. The duplicate gets fresh
				// panels, first plots and the model layout, but no index relation like the one
				// CreateModel sets up.
				RenderPredictiveModelOutputs(document, page, dataFunction);
				LayoutPredictivePagePanels(page);
				toolTransaction?.Commit();
				callback?.Invoke();
			});

			var applicationInvocationFailure = new ApplicationInvocation(() =>
			{
				toolTransaction?.Rollback();
				callback?.Invoke();
			});

			var applicationThread = dataFunction.Context.GetService<ApplicationThread>();
			// The completion delegate only posts one of the two invocations to the application
			// thread. Rendering, committing or rolling back, and the callback all happen there.
			dataFunction.Execute(delegate (bool completedSuccessfully)
			{
				if (completedSuccessfully)
				{
					applicationThread.InvokeAsynchronously(applicationInvocationSuccess);
				}
				else
				{
					applicationThread.InvokeAsynchronously(applicationInvocationFailure);
				}
			});
		}

		/// <summary>
		/// Refits a predictive model - model always builds asynchronously.
		/// </summary>
		private static void RefitModel(Document document, DataFunction dataFunctionReference, Action callback)
		{
			var modelName = dataFunctionReference.Name;
			var toolTransaction = document.BeginAggregatedTransaction(Localization.Format(Properties.Resources.PredictiveModelingTool_ExecutionDescription_RefitModel, modelName));
			// Rewired inside the transaction, so a failed run also undoes the switch of outputs to
			// replace-data.
			SetDataFunctionOutputsToReplaceTables(document, dataFunctionReference);

			var applicationInvocationSuccess = new ApplicationInvocation(() =>
			{
				var page = PredictiveModelingUtilities.GetPageForDataFunction(document, dataFunctionReference);
				if (page == null)
				{
					toolTransaction?.Rollback();
					callback?.Invoke();
					return;
				}
				// false skips new diagnostic plots, and no layout is applied, so the user's
				// arrangement of the page stays. A missing page rolls the refit back instead.
				RenderPredictiveModelOutputs(document, page, dataFunctionReference, false);
				toolTransaction?.Commit();
				callback?.Invoke();
			});

			var applicationInvocationFailure = new ApplicationInvocation(() =>
			{
				toolTransaction?.Rollback();
				callback?.Invoke();
			});

			var applicationThread = dataFunctionReference.Context.GetService<ApplicationThread>();
			dataFunctionReference.Execute(delegate (bool completedSuccessfully)
			{
				if (completedSuccessfully)
				{
					applicationThread.InvokeAsynchronously(applicationInvocationSuccess);
				}
				else
				{
					applicationThread.InvokeAsynchronously(applicationInvocationFailure);
				}
			});
		}

		/// <summary>
		/// Edits an imported model.
		/// </summary>
		private static void EditImportedModel(Document document, DataFunction dataFunction)
		{
			// Only the name and comment of an imported model change; its stored blob is kept, and
			// nothing is run. The dialog starts from the function's stored name, comment, method,
			// type and formula inputs.
			var toolPromptModel = new ImportModelDialogModel(document);
			toolPromptModel.IsEditingModel = true;

			var inputObject = PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ModelingName);
			if (inputObject != null)
			{
				toolPromptModel.ModelingName = inputObject as string;
			}

			inputObject = PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ModelingComment);
			if (inputObject != null)
			{
				toolPromptModel.ModelingComment = inputObject as string;
			}

			inputObject = PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ModelingMethod);
			if (inputObject != null)
			{
				toolPromptModel.ModelingMethod = (ModelingMethod)inputObject;
			}

			inputObject = PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ModelingType);
			if (inputObject != null)
			{
				toolPromptModel.ModelingType = (ModelingType)inputObject;
			}

			inputObject = PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ModelingFormula);
			if (inputObject != null)
			{
				toolPromptModel.ModelingFormula = inputObject as string;
			}

			var promptService = document.Context.GetService<PromptService>();
			// Cancel leaves the function untouched.
			if (promptService.Prompt(toolPromptModel) == PromptResult.Cancel)
			{
				return;
			}

			// Only the name and comment inputs are rewritten. The method, type and formula shown
			// in the dialog are not written back.
			foreach (var inputParameter in dataFunction.DataFunctionDefinition.InputParameters)
			{
				if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ModelingName, StringComparison.Ordinal))
				{
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.ModelingName));
				}
				else if (string.Equals(inputParameter.Name, PredictiveModelingInputParameterNames.ModelingComment, StringComparison.Ordinal))
				{
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(toolPromptModel.ModelingComment));
				}
			}

			// silently update the model name and document property names with the new model name
			var existingModelName = dataFunction.Name;
			// The property lookup below uses the old name saved just above, because the function
			// already carries the new name.
			dataFunction.Name = toolPromptModel.ModelingName;
			if (PredictiveModelingUtilities.IsFitModelDataFunction(dataFunction))
			{
				var existingPropertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(existingModelName);
				DataProperty existingDataProperty = null;
				document.Data.Properties.TryGetProperty(DataPropertyClass.Document, existingPropertyName, out existingDataProperty);
				if (existingDataProperty != null)
				{
					// The new property copies the old one's description, attributes, value type,
					// value and data type, so only its name changes.
					var newDataProperty = new DataProperty(PredictiveModelingUtilities.FormLinearObjectModelPropertyName(dataFunction.Name),
						existingDataProperty.Description,
						existingDataProperty.Attributes,
						existingDataProperty.ValueType,
						existingDataProperty.Value,
						existingDataProperty.DataType);

					document.Data.Properties.RemoveProperty(DataPropertyClass.Document, existingDataProperty);
					document.Data.Properties.AddProperty(DataPropertyClass.Document, newDataProperty);
				}
			}
		}

		/// <summary>
		/// Edits a fitted model. The dialog starts from the function's stored settings and returns
		/// a DialogAction. ReplaceExistingModel deletes the model with its evaluation and pages,
		/// then fits a new one on a fresh page. Any other action updates in place: property,
		/// tables, function and page take the new name, outputs switch to replacing those tables,
		/// and the existing function is re-run. Success renders and lays out the page; failure
		/// rolls back.
		/// </summary>
		private static void EditModel(Document document, DataFunction dataFunctionReference, Action callback)
		{
			var oldToolPromptModel = new PredictiveModelingToolPromptModel(document);
			oldToolPromptModel.IsEditingModel = true;
			PopulateToolPromptModelFromDataFunction(ref oldToolPromptModel, dataFunctionReference);

			var promptService = document.Context.GetService<PromptService>();
			if (promptService.Prompt(oldToolPromptModel) == PromptResult.Cancel)
			{
				callback?.Invoke();
				return;
			}

			// The dialog edited the same prompt object in place, so its values are now the user's
			// answers.
			var toolPromptModel = oldToolPromptModel;
			var transactionDescription = Localization.Format(Properties.Resources.PredictiveModelingTool_CreatingModelStatusMessage, toolPromptModel.ModelingName);
			// The transaction description follows the dialog action; any other action keeps the
			// creating description.
			if (toolPromptModel.DialogAction == PredictiveModelingDialogAction.ReplaceExistingModel)
			{
				transactionDescription = Localization.Format(Properties.Resources.PredictiveModelingTool_ReplacingModelStatusMessage, toolPromptModel.ModelingName);
			}
			else if (toolPromptModel.DialogAction == PredictiveModelingDialogAction.UpdateExistingModel)
			{
				transactionDescription = Localization.Format(Properties.Resources.PredictiveModelingTool_UpdatingModelStatusMessage, toolPromptModel.ModelingName);
			}

			var toolTransaction = document.BeginAggregatedTransaction(transactionDescription);

			// setup common inputs for replace and update cases
			SetPredictiveModelInputValuesFromPromptModel(document, dataFunctionReference, toolPromptModel);

			// do the replace...
			var replaceDataFunction = toolPromptModel.DialogAction == PredictiveModelingDialogAction.ReplaceExistingModel;
			// In the replace case, dataFunctionReference is pointed at the newly created function.
			// The run below therefore fits the new model, not the deleted one.
			if (replaceDataFunction)
			{
				// delete the model and evaluation outputs, and then rebuild the model in their place
				DeleteModelDataFunction(document, dataFunctionReference);
				var page = document.Pages.AddNew(toolPromptModel.ModelingName);
				page.AutoConfigure();
				page.FilterPanel.Visible = false;
				page.DetailsOnDemandPanel.Visible = false;
				dataFunctionReference = CreateModelDataFunction(document, page, toolPromptModel);
			}
			else
			{
				// rename the document property holding the model
				if (PredictiveModelingUtilities.IsFitModelDataFunction(dataFunctionReference))
				{
					// The function still has its old name here. The property and tables must be
					// renamed before the function is renamed below, because their current names
					// are formed from the old name.
					var existingPropertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(dataFunctionReference.Name);
					DataProperty existingDataProperty = null;
					document.Data.Properties.TryGetProperty(DataPropertyClass.Document, existingPropertyName, out existingDataProperty);
					if (existingDataProperty != null)
					{
						var newPropertyName = PredictiveModelingUtilities.FormLinearObjectModelPropertyName(toolPromptModel.ModelingName);
						document.Data.Properties.RemoveProperty(DataPropertyClass.Document, existingDataProperty);
						var newDataProperty = new DataProperty(newPropertyName, existingDataProperty.Description,
							existingDataProperty.Attributes, existingDataProperty.DataType, existingDataProperty.Value);

						// Clears the target name before the renamed property is added.
						try
						{
							document.Data.Properties.RemoveProperty(DataPropertyClass.Document, newDataProperty.Name);
						}
						catch (KeyNotFoundException)
						{
							// no property with the new name
						}

						document.Data.Properties.AddProperty(DataPropertyClass.Document, newDataProperty);
					}
				}

				// Each table output's table is renamed from the name formed with the old model
				// name to the one formed with the new name. Tables that no longer exist are
				// skipped.
				foreach (var outputParameter in dataFunctionReference.DataFunctionDefinition.OutputParameters)
				{
					if (outputParameter.ParameterType == ParameterType.Table)
					{
						var existingDataTableName = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(dataFunctionReference, outputParameter.Name);
						if (document.Data.Tables.Contains(existingDataTableName))
						{
							document.Data.Tables[existingDataTableName].Name = PredictiveModelingUtilities.FormOutputTableNameFromOutputParameterName(toolPromptModel.ModelingName, outputParameter.Name);
						}
					}
				}

				// Update also the output page name
				dataFunctionReference.Name = toolPromptModel.ModelingName;
				// The page is found through the function's page link, so its title can follow the
				// new name.
				var page = PredictiveModelingUtilities.GetPageForDataFunction(document, dataFunctionReference);
				if (page != null)
				{
					page.Title = toolPromptModel.ModelingName;
				}

				// Runs after the renames because it looks up tables and the property by the
				// function's new name.
				SetDataFunctionOutputsToReplaceTables(document, dataFunctionReference);
			}


			var applicationInvocationSuccess = new ApplicationInvocation(() =>
			{
				var page = PredictiveModelingUtilities.GetPageForDataFunction(document, dataFunctionReference);
				if (page != null)
				{
					// New diagnostic plots are created only in the replace case, where the page is
					// new; an update keeps the plots already on the page. The layout is applied
					// either way.
					RenderPredictiveModelOutputs(document, page, dataFunctionReference, replaceDataFunction);
					LayoutPredictivePagePanels(page);
				}
				toolTransaction?.Commit();
				callback?.Invoke();
			});

			var applicationInvocationFailure = new ApplicationInvocation(() =>
			{
				toolTransaction?.Rollback();
				callback?.Invoke();
			});

			var applicationThread = dataFunctionReference.Context.GetService<ApplicationThread>();
			dataFunctionReference.Execute(delegate (bool completedSuccessfully)
			{
				if (completedSuccessfully)
				{
					applicationThread.InvokeAsynchronously(applicationInvocationSuccess);
				}
				else
				{
					applicationThread.InvokeAsynchronously(applicationInvocationFailure);
				}
			});
		}

		/// <summary>
		/// Creates a new predictive model, always asynchronously computes the model.
		/// </summary>
		private static void CreateModel(Document document, ModelingType modelingType, Action callback)
		{
			// Creates and fits a new model. After the dialog, a new page and the fit function are
			// created inside one transaction. On success, the handler relates the source table's
			// index column to the plot data, renders and lays out the page, hides description
			// tables and commits. Failure rolls the whole creation back.
			var toolPromptModel = new PredictiveModelingToolPromptModel(document);
			toolPromptModel.ModelingType = modelingType;

			if (document.Context.GetService<PromptService>().Prompt(toolPromptModel) == PromptResult.Cancel)
			{
				callback?.Invoke();
				return;
			}

			var toolTransaction = document.BeginAggregatedTransaction(Localization.Format(Properties.Resources.PredictiveModelingTool_ExecutionDescription_CreateModel, toolPromptModel.ModelingName));
			var page = document.Pages.AddNew(toolPromptModel.ModelingName);
			page.AutoConfigure();
			page.FilterPanel.Visible = false;
			page.DetailsOnDemandPanel.Visible = false;

			var dataFunction = CreateModelDataFunction(document, page, toolPromptModel);
			if (dataFunction == null)
			{
				toolTransaction?.Rollback();
				callback?.Invoke();
				return;
			}

			var applicationInvocationSuccess = new ApplicationInvocation(() =>
			{
				// Relates the source table's index column to the plot data table's index column.
				// This is skipped when either table is missing or the plot data lacks that column.
				var dataTable1 = (DataTable)PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.InDataTable);
				var dataTable2 = PredictiveModelingUtilities.GetOutputTableByOutputParameterName(dataFunction, PredictiveModelingOutputParameterNames.PlotData, true);
				if (dataTable1 != null && dataTable2 != null)
				{
					var dataColumn1 = PredictiveModelingUtilities.GetOrAddIndexColumn(dataTable1);
					if (dataTable2.ContainsColumn(Properties.Resources.PredictiveIndexColumnName))
					{
						var dataColumn2 = dataTable2.Columns[Elteno.Dxp.Application.Properties.Resources.PredictiveIndexColumnName];
						PredictiveModelingUtilities.SetupRelation(dataColumn1, dataColumn2);
					}
				}
				RenderPredictiveModelOutputs(document, page, dataFunction);
				LayoutPredictivePagePanels(page);
				// Called after rendering, once the description tables have been read to build the
				// panels.
				PredictiveModelingUtilities.HideDescTablesInVisualization(document);
				toolTransaction?.Commit();
				callback?.Invoke();
			});

			var applicationInvocationFailure = new ApplicationInvocation(() =>
			{
				toolTransaction?.Rollback();
				callback?.Invoke();
			});

			var applicationThread = dataFunction.Context.GetService<ApplicationThread>();
			dataFunction.Execute(delegate (bool completedSuccessfully)
			{
				if (completedSuccessfully)
				{
					applicationThread.InvokeAsynchronously(applicationInvocationSuccess);
				}
				else
				{
					applicationThread.InvokeAsynchronously(applicationInvocationFailure);
				}
			});
		}

		/// <summary>
		/// Evaluate an existing predictive model against a new dataset,
		/// compute the evaluations always asynchronously,
		/// and generate the evalation data and visual panels.
		/// </summary>
		private static void EvalModel(Document document, DataFunction dataFunctionReference, Action callback)
		{
			// Evaluates a model against a table the user picks. A new page titled from the model
			// name and the hidden evaluation function are created inside one transaction, and the
			// function runs. On success, the matched table's index column is related to the
			// evaluation plot data, the outputs are rendered and the evaluation layout is applied
			// before committing.
			var promptModel = new EvaluateAnalyticModelPromptModel(document);
			promptModel.Model = dataFunctionReference;
			
			if (document.Context.GetService<PromptService>().Prompt(promptModel) == PromptResult.Cancel)
			{
				callback?.Invoke();
				return;
			}

			var toolTransaction = document.BeginAggregatedTransaction(Localization.Format(Properties.Resources.PredictiveModelingTool_ExecutionDescription_EvaluateModel, dataFunctionReference.Name));
			var page = document.Pages.AddNew(Localization.Format(Properties.Resources.PredictiveModelingTool_EvaluationPage_Title, dataFunctionReference.Name));
			page.AutoConfigure();
			page.FilterPanel.Visible = false;
			page.DetailsOnDemandPanel.Visible = false;

			// The evaluation function is tied to the new page, so deleting that page later makes
			// OnDocumentPagesAddedOrDeleted offer to remove the function.
			var dataFunction = EvaluateModelDataFunction(document, page, promptModel);

			var applicationInvocationSuccess = new ApplicationInvocation(() =>
			{
				// relate the index column of the matched data table to the evaluation plot data
				var dataTable1 = (DataTable)PredictiveModelingUtilities.GetInputValueByName(dataFunction, EvaluateInputParameterNames.MatchedDataTable);
				var dataTable2 = PredictiveModelingUtilities.GetOutputTableByOutputParameterName(dataFunction, EvaluateOutputParameterNames.PlotData, true);
				if (dataTable1 != null && dataTable2 != null)
				{
					var dataColumn1 = PredictiveModelingUtilities.GetOrAddIndexColumn(dataTable1);
					if (dataTable2.ContainsColumn(Properties.Resources.PredictiveIndexColumnName))
					{
						var dataColumn2 = dataTable2.Columns[Elteno.Dxp.Application.Properties.Resources.PredictiveIndexColumnName];
						PredictiveModelingUtilities.SetupRelation(dataColumn1, dataColumn2);
					}
				}
				RenderEvaluationOutputs(document, page, dataFunction);
				LayoutEvaluationPagePanels(page);
				toolTransaction?.Commit();
				callback?.Invoke();
			});

			var applicationInvocationFailure = new ApplicationInvocation(() =>
			{
				toolTransaction?.Rollback();
				callback?.Invoke();
			});

			var applicationThread = dataFunction.Context.GetService<ApplicationThread>();
			dataFunction.Execute(delegate (bool completedSuccessfully)
			{
				if (completedSuccessfully)
				{
					applicationThread.InvokeAsynchronously(applicationInvocationSuccess);
				}
				else
				{
					applicationThread.InvokeAsynchronously(applicationInvocationFailure);
				}
			});
		}

		/// <summary>
		/// Predict on a new dataset for an existing predictive model,
		/// without output panels, adding the predicted columns to that data table.
		/// </summary>
		private static void PredictModel(Document document, DataFunction dataFunctionReference, Action callback)
		{
			// Applies a model to a table the user picks, adding predicted columns to it. No page
			// or panels are made. Success only commits and failure rolls back, so the added
			// function and columns are kept or undone together.
			var promptModel = new InsertPredictedColumnPromptModel(document);
			promptModel.Model = dataFunctionReference;
			
			if (document.Context.GetService<PromptService>().Prompt(promptModel) == PromptResult.Cancel)
			{
				callback?.Invoke();
				return;
			}

			var toolTransaction = document.BeginAggregatedTransaction(Localization.Format(Properties.Resources.PredictiveModelingTool_ExecutionDescription_PredictingFromModel, promptModel.Model.Name));
			var dataFunction = PredictModelDataFunction(document, promptModel);

			// The predicted columns are already in the matched table when this runs; committing
			// keeps them.
			var applicationInvocationSuccess = new ApplicationInvocation(() =>
			{
				toolTransaction?.Commit();
				callback?.Invoke();
			});

			var applicationInvocationFailure = new ApplicationInvocation(() =>
			{
				toolTransaction?.Rollback();
				callback?.Invoke();
			});

			var applicationThread = dataFunction.Context.GetService<ApplicationThread>();
			dataFunction.Execute(delegate (bool completedSuccessfully)
			{
				if (completedSuccessfully)
				{
					applicationThread.InvokeAsynchronously(applicationInvocationSuccess);
				}
				else
				{
					applicationThread.InvokeAsynchronously(applicationInvocationFailure);
				}
			});
		}
		#endregion
	}
}
