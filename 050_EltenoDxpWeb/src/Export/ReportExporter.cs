/*
 * Exports reports to PDF and renders visuals or pages to PNG through an ExportRenderingEngine. The
 * PNG paths snapshot the node under a document view. They then start a task that impersonates the
 * application thread settings, builds export sheets from the snapshot, has an
 * ExportRenderingPackage render them and reads each outcome from the package cache as a
 * RenderSheetResult. A continuation disposes the collected Disposables once the task ends, whether
 * it was cancelled or not. Cancellation is checked every 100 ms and surfaces as a "Render
 * canceled" result or an OperationCanceledException.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Export.Tools;

namespace Elteno.Dxp.Web.Export {
	[DoNotUseOutsideAssembly]
	sealed class ReportExporter : IReportExporter {
		readonly ExportRenderingEngine engine;

		public ReportExporter(ExportRenderingEngine engine) {
			this.engine = engine;
		}

		/// <summary>
		/// Runs a PdfExportDocumentTool titled after the report against the report's ancestor
		/// Document. Returns false when there is no IToolHandler service or the handler does not
		/// execute the tool.
		/// </summary>
		public bool ExecuteExportTool(PreparedExportReport report) {
			IToolHandler toolEngine = report.Context.GetService<IToolHandler>();
			if (toolEngine != null) {
				PdfExportDocumentTool tool = new PdfExportDocumentTool(report.Title);
				Document document = report.Context.GetAncestor<Document>();
				if (toolEngine.TryExecute(tool, document)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Follows the same pattern as the PDF overload, but runs an ExportPlotImageTool of the
		/// given size against the visual content itself.
		/// </summary>
		public bool ExecuteExportTool(VisualContent visualContent, Size imageSize) {
			IToolHandler toolEngine = visualContent.Context.GetService<IToolHandler>();
			if (toolEngine != null) {
				ExportPlotImageTool tool = new ExportPlotImageTool(imageSize);
				if (toolEngine.TryExecute(tool, visualContent)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Renders the prepared report to PDF on the calling thread into outputStream. A thrown
		/// exception is logged on the tracker and its message is returned with false. Otherwise
		/// both the success flag and the error text come from the tracker, so a run that does not
		/// throw can still return false.
		/// </summary>
		public bool Export(Report report, Stream outputStream, out string errorMessage) {
			PreparedExportReport preparedReport = report.PreparedExportReport;
			ApplicationThread thread = preparedReport.Context.GetService<ApplicationThread>();
			ProgressService progressService = preparedReport.Context.GetService<ProgressService>();
			ExportRenderContext context = new ExportRenderContext(thread, progressService, OutputFormat.Pdf);
			ExportProgressTracker validatorTracker = new ExportProgressTracker();

			// The built export report and the rendering package are both disposed on every return
			// path out of this method.
			using (ExportReport exportReport = PreparedExportReportBuilder.BuildForExport(preparedReport)) {
				using (ExportRenderingPackage package = new ExportRenderingPackage(context, engine)) {
					try {
						PdfExportTool<Document>.RenderSynchronously(exportReport, package, validatorTracker, outputStream);
					} catch (Exception e) {
						validatorTracker.LogExportFailed(e);
						errorMessage = e.Message;
						return false;
					}
					errorMessage = validatorTracker.ErrorMessage;
					return validatorTracker.PdfSaved;
				}
			}
		}

		/// <summary>
		/// Returns a started task that produces one PNG for the visual. The package and snapshot go
		/// into trash here so that the continuation in CreateRenderTask frees them, along with the
		/// sheet built later.
		/// </summary>
		public Task<RenderResult> Render(Visual visual, RenderResultSettings resultSettings, VisualRenderSettings visualSettings, CancellationToken token) {
			Disposables trash = new Disposables();
			ApplicationThreadSettings threadSettings = visual.Context.GetService<ApplicationThread>().ApplicationThreadSettings;
			ExportRenderingPackage package = ExportRenderingPackage.Create(visual, OutputFormat.Png, resultSettings.DevicePixelRatio, resultSettings.ExportRenderContext).DisposeUsing(trash);

			Snapshot<Visual> snapshot;
			// The snapshot is taken with a document view in use: the current one if set, otherwise
			// the manager's default view. The view is released right after the snapshot is
			// created.
			using (DocumentView.BeginUse(DocumentView.Current ?? visual.Context.GetService<DocumentViewManager>().GetDefaultDocumentView())) {
				// An attached visual is snapshotted directly, while a detached one is read as a
				// node that already belongs to a snapshot.
				snapshot = (visual.IsAttached ? Snapshot<Visual>.Create(visual) : Snapshot<Visual>.CreateFromSnapshotNode(visual)).DisposeUsing(trash);
			}
			return CreateRenderTask(threadSettings, package, trash, snapshot, snapshotVisualContent => {
				ExportSheet exportSheet = AdHocExportReportBuilder.Build(snapshotVisualContent, resultSettings, visualSettings);
				return exportSheet;
			}, token);
		}

		/// <summary>
		/// Page counterpart of the visual overload: it uses the same package, snapshot and task
		/// steps, but builds the sheet from the page and PageRenderSettings.
		/// </summary>
		public Task<RenderResult> Render(Page page, RenderResultSettings resultSettings, PageRenderSettings pageSettings, CancellationToken token) {
			Disposables trash = new Disposables();
			ApplicationThreadSettings threadSettings = page.Context.GetService<ApplicationThread>().ApplicationThreadSettings;
			ExportRenderingPackage package = ExportRenderingPackage.Create(page, OutputFormat.Png, resultSettings.DevicePixelRatio, resultSettings.ExportRenderContext).DisposeUsing(trash);

			Snapshot<Page> snapshot;
			using (DocumentView.BeginUse(DocumentView.Current ?? page.Context.GetService<DocumentViewManager>().GetDefaultDocumentView())) {
				snapshot = (page.IsAttached ? Snapshot<Page>.Create(page) : Snapshot<Page>.CreateFromSnapshotNode(page)).DisposeUsing(trash);
			}
			return CreateRenderTask(threadSettings, package, trash, snapshot, snapshotPage => {
				ExportSheet exportSheet = AdHocExportReportBuilder.Build(snapshotPage, resultSettings, pageSettings);
				return exportSheet;
			}, token);
		}

		/// <summary>
		/// Unlike Render, this puts the package into packageHandle instead of trash, so the caller
		/// must dispose it. Blocks until the sheets are built, then returns one started task per
		/// unfolded sheet, or an empty array when building is cancelled through progress.
		/// </summary>
		public Task<RenderResult>[] RenderWithUnfold(Visual visual, RenderResultSettings resultSettings, VisualRenderSettings visualSettings, out IDisposable packageHandle, CancellationToken token) {
			Disposables trash = new Disposables();
			ApplicationThreadSettings threadSettings = visual.Context.GetService<ApplicationThread>().ApplicationThreadSettings;
			ExportRenderingPackage package = ExportRenderingPackage.Create(visual, OutputFormat.Png, resultSettings.DevicePixelRatio, resultSettings.ExportRenderContext);
			// at this point package hasn't been disposed but we want to give it to the caller so it will be responsible for it's cleanup
			packageHandle = package;

			Snapshot<Visual> snapshot;
			using (DocumentView.BeginUse(DocumentView.Current ?? visual.Context.GetService<DocumentViewManager>().GetDefaultDocumentView())) {
				snapshot = (visual.IsAttached ? Snapshot<Visual>.Create(visual) : Snapshot<Visual>.CreateFromSnapshotNode(visual)).DisposeUsing(trash);
			}
			return CreateRenderTasksForUnfold(threadSettings, package, trash, snapshot, snapshotVisual => {
				ExportSheet[] exportSheets = AdHocExportReportBuilder.BuildWithUnfold(snapshotVisual, resultSettings, visualSettings);
				return exportSheets;
			}, token);
		}

		static Task<RenderResult> CreateRenderTask<T>(ApplicationThreadSettings threadSettings, ExportRenderingPackage package, Disposables trash, Snapshot<T> snapshot, Func<T, ExportSheet> buildSheet, CancellationToken token) where T : DocumentNode {
			// Passing the token to the Task constructor means a token cancelled before Start
			// leaves the task already cancelled, which SafeStart then handles.
			Task<RenderResult> task = new Task<RenderResult>(_ => threadSettings.ImpersonateWithNoCheck(() => {
				try {
					ExportSheet sheet = null;
					// snapshot.Read runs the builder on the snapshot node. Its Boolean result
					// becomes the node-validity flag of the RenderResult, and the built sheet
					// joins trash.
					Boolean isNodeValid = snapshot.Read(snapshotNode => sheet = buildSheet(snapshotNode).DisposeUsing(trash));

					WaitHandle waitHandle = package.RenderAsynchronously(new[] { sheet });
					// wait on the render process to finish
					while (!waitHandle.WaitOne(100)) {
						if (token.IsCancellationRequested) {
							return new RenderResult("Render canceled");
						}
					}

					// Once the handle signals, the result is read from the package cache by sheet
					// id, and a missing entry yields "Unknown error". The Pending marker also
					// counts as an error here, because its error text is not empty.
					RenderSheetResult result = package.GetResultFromCache(sheet.Id);
					if (result != null) {
						if (result.IsError) {
							return new RenderResult(result.Error);
						}
						return new RenderResult(result.Bytes, isNodeValid);
					}
					return new RenderResult("Unknown error");
				}
				catch (ProgressCanceledException) {
					return new RenderResult("Render canceled");
				}
				finally {
					// Runs on every exit, so a cancelled token turns even a finished result into
					// an OperationCanceledException for the task.
					token.ThrowIfCancellationRequested();
				}
			}), null, token);
			// The continuation is given CancellationToken.None so that it runs even when the
			// render task is cancelled; it disposes the snapshot, package and sheet.
			task.ContinueWith(_ => threadSettings.ImpersonateWithNoCheck(() => trash.Dispose()), CancellationToken.None);
			SafeStart(task, token);
			return task;
		}

		/// <summary>
		/// Uses two levels of tasks. The outer task builds all sheets and starts package rendering,
		/// then returns inner tasks, one per sheet, that each poll the cache for their own result.
		/// waitHandle is a captured local so that the continuation waits on the same handle.
		/// </summary>
		static Task<RenderResult>[] CreateRenderTasksForUnfold<T>(ApplicationThreadSettings threadSettings, ExportRenderingPackage package, Disposables trash, Snapshot<T> snapshot, Func<T, ExportSheet[]> buildSheet, CancellationToken token) where T : DocumentNode {
			WaitHandle waitHandle = null;
			Task <Task<RenderResult>[]> task = new Task<Task<RenderResult>[]>(_ => threadSettings.ImpersonateWithNoCheck(() => {
				try {
					// Gather and validate data in the internal thread environment
					ExportSheet[] sheets = null;
					// Every sheet from the builder is registered in trash before rendering begins,
					// so the continuation disposes all of them.
					Boolean isNodeValid = snapshot.Read(snapshotNode => sheets = buildSheet(snapshotNode).Select(s => s.DisposeUsing(trash)).ToArray());

					// Initiate the export process for multiple sheets
					waitHandle = package.RenderAsynchronously(sheets);

					// Prepare the tasks for each sheet
					return sheets.Select(sheet => {
						Task<RenderResult> sheetTask = new Task<RenderResult>(ignoredState => {
							try {
								// Repeaditly loop until we found a result or the user canceled the export process
								while (!token.IsCancellationRequested) {
									RenderSheetResult sheetResult = package.GetResultFromCache(sheet.Id);
									// Here the Pending marker is skipped explicitly, so a sheet
									// that is still rendering keeps the loop sleeping 100 ms
									// between checks.
									if (sheetResult != null && !sheetResult.IsPending) {
										// This is a result, either for a success or an error
										// End the task and return the result handler
										return sheetResult.IsError ? new RenderResult(sheetResult.Error) : new RenderResult(sheetResult.Bytes, isNodeValid);
									}
									// sleep while waiting for the result
									Thread.Sleep(100);
								}
								return new RenderResult("Render canceled");
							}
							finally {
								token.ThrowIfCancellationRequested();
							}
						}, null, token);
						SafeStart(sheetTask, token);
						return sheetTask;
					}).ToArray();
				}
				catch (ProgressCanceledException) {
					// A progress cancellation during sheet building or render start yields no
					// sheet tasks at all.
					return new Task<RenderResult>[0];
				}
				finally {
					token.ThrowIfCancellationRequested();
				}
			}), null, token);
			// Disposal has to wait for the whole batch, because inner tasks may still read the
			// package cache after the outer task ends. The wait stops when the handle signals,
			// when the token is cancelled, or at once if no handle was ever set.
			task.ContinueWith(_ => threadSettings.ImpersonateWithNoCheck(() => {
				// wait until all sheets has been rendered
				while (waitHandle != null && !waitHandle.WaitOne(100) && !token.IsCancellationRequested) ;
				
				// Clean up the ExportRenderingPackage
				trash.Dispose();
			}), CancellationToken.None);
			SafeStart(task, token);

			// The caller blocks here until the outer task has produced its sheet tasks.
			try {
				task.Wait(token);
			} catch (OperationCanceledException) {
				// On token cancellation, control passes to the current Progress object's
				// CheckCancel instead of rethrowing the OperationCanceledException.
				Progress progressService = ProgressService.CurrentProgress;
				progressService.CheckCancel();
			}
			return task.Result;
		}


		/// <summary>
		/// Starts a task and makes sure that it wasn't started already. 
		/// If already started, it's probably because the operation was canceled
		/// </summary>
		static void SafeStart(Task task, CancellationToken token) {
			// Task.Start throws InvalidOperationException for a task that has left its created
			// state. This happens when the task's cancellation token was cancelled before the task
			// started.
			try {
				task.Start();
			} catch (InvalidOperationException) {
				// A cancelled token is reported as OperationCanceledException; otherwise the
				// original InvalidOperationException is rethrown.
				token.ThrowIfCancellationRequested();
				throw;
			}
		}
	}
}
