/*
 * Base for PDF export tools: a subclass chooses what to export in CreateSettings, and ExecuteCore
 * runs the export as an iterator that yields prompt models (preview, save-as, error dialogs) and
 * resumes once each has been answered. Output goes either to a result part the framework delivers,
 * or to a file on disk that is opened after success and deleted after failure. TryExport builds an
 * export report in a progress subtask, and RenderSynchronously renders each sheet, parses it as a
 * PdfDocument and merges its first page into a single PDF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Export;

namespace Elteno.Dxp.Web.Export.Tools {
	internal abstract class PdfExportTool<T> : ExportTool<T> where T : DocumentNode {
		private readonly Func<string> getLocalizedMenuText;
		private readonly SfImage menuImage = WebControlResources.ExportToPDF.ToImage(true);

		protected abstract ExportSettings CreateSettings(T context);

        protected PdfExportTool(Func<string> getLocalizedMenuText) : base(LicensedFeatures.ExportToPdf) {
	        this.getLocalizedMenuText = getLocalizedMenuText;
		}

		protected virtual bool ShowPreview => true;

        internal override SfImage MenuImage => menuImage;

        internal override ushort MenuPriority => 1;

		/// <summary>
		/// The delegate is called on each read, so the text is looked up each time instead of being
		/// stored.
		/// </summary>
		internal override string MenuText => getLocalizedMenuText();
        internal override string MenuTooltipText => WebControlResources.PdfExportToolMenuTooltipText;

        internal override bool SupportsProgress => false;

        internal override bool UseLightTheme => false;

        internal override bool GetAllowsDocumentModificationCore() => true;

        protected override IEnumerable<object> ExecuteCore(T node, ExportResult result) {
            var settings = CreateSettings(node);
            var document = node.Context.GetService<Document>();
            // Fit-to-window uses the area the layout service reports as available; otherwise the
            // page set's fixed size is used.
            if (document.PageManager.Pages.VisualizationAreaSize.FitToWindow) {
				var layoutService = document.Context.GetService<VisualizationAreaLayoutService>();
				settings = settings.Resize(layoutService.AvailableVisualizationAreaSize);
            }
            else {
				settings = settings.Resize(document.PageManager.Pages.VisualizationAreaSize.Size);
            }
			using (var promptModel = new ExportPreviewPrompt(document, settings)) {
				Stream outputStream = null;
                string outputFilePath = null;
				ExportResultPart resultPart = null;
				// The loop repeats only when opening the file fails: an error dialog is yielded,
				// then the prompts run again.
				while (outputStream == null) {
					if (ShowPreview) {
						yield return promptModel;
					}
					// Settings are read back from the prompt because the preview may change them.
					settings = promptModel.Settings;
					if (promptModel.ExportCancelled) {
						yield break;
					}
					var filePathPrompt = new SaveAsDialogPromptModel {
						FileName = promptModel.OutputFilePath ?? promptModel.GetSuggestedFileName(settings),
						Filter = "Portable Document Format (*.pdf)|*.pdf"
					};
					// The save-as dialog is shown only without a preview and only when the
					// framework cannot deliver the result; otherwise the preview's path or the
					// suggested name is used.
					if (!ShowPreview && !result.CanFrameworkHandleResult) {
						yield return filePathPrompt;
					}
					if (filePathPrompt.Cancelled) {
						yield break;
					}
					outputFilePath = filePathPrompt.FileName;
					if (result.CanFrameworkHandleResult) {
						// Only the sanitized file name, at most 100 characters, goes into the
						// result URI; any directory part is dropped.
						outputFilePath = InternalIOUtilities.SanitizeFileName(outputFilePath, 100);
						var exportFilename = Path.GetFileName(outputFilePath);
						resultPart = new ExportResultPart(ExportResult.CreateUriFromPath(exportFilename), new ContentType("application/pdf"), exportFilename);
						outputStream = resultPart.GetStream();
					}
					else {
						// Only IO and access errors are caught; any other exception propagates out
						// of the iterator.
						Exception exception = null;
						try {
							outputStream = File.Open(outputFilePath, FileMode.Create, FileAccess.ReadWrite);
						}
						catch (IOException exc) {
							exception = exc;
						}
						catch (UnauthorizedAccessException exc) {
							exception = exc;
						}
						if (exception != null) {
							yield return new ErrorDialogPromptModel(
								WebControlResources.CouldNotSaveFile,
								ExceptionHelper.GetUserMessage(exception), exception,
								ErrorDialogPromptModel.Severity.Warning);
						}
					}
				}
				var success = false;
				Exception exportException = null;

				// The lambda writes success and exportException through the closure, so both are
				// read after it has run.
				ProgressOperation progressOperation = () => {
					success = TryExport(document, settings, outputStream, out exportException);
				};
				var progressService = document.Context.GetService<ProgressService>();
				// The output stream is disposed before the result part is added or the file is
				// opened.
				using (outputStream) {
					// When a progress operation is already running, the export runs inline in it
					// instead of starting another one.
					if (progressService.InProgress) {
						progressOperation();
					}
					else {
						progressService.ExecuteWithProgress(
							WebControlResources.ExportPreviewDialogTitle,
							WebControlResources.ExportPreviewProgressDescription,
							progressOperation );
					}
				}
				if (exportException != null) {
					yield return new ErrorDialogPromptModel(WebControlResources.ExportPreviewDialogTitle,
						ExceptionHelper.GetUserMessage(exportException), exportException,
						ErrorDialogPromptModel.Severity.Error);
				}
                // The action is logged whether the export succeeded or failed.
                AnalysisApplication.LogAction(AnalysisAction.Export, success, "pdf", settings.Exported.ToString(), null);
				if (resultPart != null) {
					if (success) {
						result.AddPart(resultPart);
					}
					else {
						resultPart.Dispose();
					}
				}
				else {
					// The file exists only if File.Open created it; after a failure it is deleted,
					// after success it is opened with the system's default handler.
					if (File.Exists(outputFilePath)) {
						if (success) {
							System.Diagnostics.Process.Start(outputFilePath);
						}
						else {
							InternalIOUtilities.TryDeleteFile(outputFilePath);
						}
					}
				}
			}
		}

		/// <summary>
		/// The subtask counts one step per report sheet. Pages are merged into a temporary stream
		/// and copied to the output only if no render error occurred, progress was not canceled and
		/// at least one page was merged; the first error result ends rendering and leaves the
		/// output untouched.
		/// </summary>
		public static void RenderSynchronously(ExportReport report, ExportRenderingPackage package, ExportProgressTracker progressTracker, Stream outputStream) {
			ProgressService.CurrentProgress.ExecuteSubtask(WebControlResources.ExportPreviewProgressSubtaskTitle, report.Count,
				new SimpleDeterminateProgressFormatter(WebControlResources.ExportPreviewProgressMessageFormat), () => {
					using (var stream = new ChunkedMemoryStream()) {
						var merger = new PdfMerger();
						foreach (var renderSheetResult in package.RenderSynchronously(report)) {
							ProgressService.CurrentProgress.TryReportProgress();
							progressTracker.OnRenderResult(renderSheetResult);
							if (renderSheetResult.IsError) {
								return;
							}
							using (var streamPage = new ChunkedMemoryStream(renderSheetResult.Bytes)) {
								var pdfDocument = new PdfDocument(streamPage);
								// Only page 0 of each rendered sheet is copied.
								merger.CopyPage(stream, pdfDocument, 0);
							}
						}
						if (!ProgressService.CurrentProgress.IsCanceled()) {
							if (merger.PageCount > 0) {
								stream.Position = 0;
								stream.CopyTo(outputStream);
								merger.WritePDf(outputStream);
								progressTracker.OnPdfSaved();
							}
						}
					}
				});
		}

		/// <summary>
		/// Returns true only when the tracker recorded a saved PDF. A cancellation is not treated
		/// as an error: exception stays null and the result is whatever PdfSaved holds.
		/// </summary>
		private static bool TryExport(Document document, ExportSettings settings, Stream outputStream, out Exception exception) {
			var progressTracker = new ExportProgressTracker();
			try {
				// The built report is registered with cleanup, so it is disposed when this block
				// ends, after rendering.
				using (var cleanup = new Disposables()) {
					ExportReport report = null;
					progressTracker.LogPreparing(settings.Exported);
					ProgressService.CurrentProgress.ExecuteSubtask(WebControlResources.ExportPreviewPreparingPagesSubtaskTitle,
						new SimpleIndeterminateProgressFormatter(WebControlResources.ExportPreviewPreparingPagesProgressMessageFormat), () => {
							if (settings.Exported == ExportSettings.WhatToExport.PreparedExportReport) {
								// If no prepared report matches the active id, report stays null
								// and the check below throws "nothing to export".
								if (document.PreparedExportReports.FirstOrDefault(c => c.DocumentNodeId == settings.ActivePreparedExportReportId) is PreparedExportReport r) {
									report = PreparedExportReportBuilder.BuildForExport(r).DisposeUsing(cleanup);
									return;
								}
							}
							else {
								// Ad hoc reports are built from a snapshot read of the document.
								using (var snapshot = Snapshot<Document>.Create(document)) {
									snapshot.Read(snapshotNode => {
										report = AdHocExportReportBuilder.Build(snapshotNode, settings).DisposeUsing(cleanup);
									});
								}
							}
						});
					if (report == null || report.Count == 0) {
						var exc = ExceptionHelper.InvalidOperation("Nothing to export");
						exc.SetUserMessage("There is nothing to export");
						throw exc;
					}
					progressTracker.LogFinishedPreparation(report.Count);
					using (var package = ExportRenderingPackage.Create(document, OutputFormat.Pdf )) {
						RenderSynchronously(report, package, progressTracker, outputStream);
					}
					// Render errors recorded by the tracker become an exception here, so the catch
					// logs them and returns false.
					if (!string.IsNullOrEmpty(progressTracker.ErrorMessage)) {
						var exc = ExceptionHelper.InvalidOperation(progressTracker.ErrorMessage);
						exc.SetUserMessage(progressTracker.ErrorMessage);
						throw exc;
					}
					progressTracker.LogExportCompleted();
				}
			}
			catch (ProgressCanceledException) {
				//Ignored
			}
			catch (Exception exc) {
				exception = exc;
				progressTracker.LogExportFailed(exc);
				return false;
			}
			exception = null;
			return progressTracker.PdfSaved;
		}
	}
}
