/*
 * Adds a licensed PDF export command whose ExecuteCore runs as a generator. It first yields a
 * settings object as a prompt, and the caller fills it in before resuming. Then it builds the
 * export workflow from the document, runs it under a progress subtask, and writes the PDF either
 * into the ExportResult or straight to a file. The static Export method drives the same generator
 * without a user: it copies the caller's settings into the yielded prompt and turns a yielded
 * error prompt back into an exception. Menu visibility depends on a PDF preference flag, and the
 * command is enabled only when the document has pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Mime;
using Elteno.Dxp.Application.Export.Pdf.ExportLogic;
using Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.Pdf {
    internal sealed class PdfSyncfusionExportTool : ExportTool {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("PdfSyncfusionExportTool");

        private readonly Func<string> getLocalizedMenuText;
        private readonly Func<string> getLocalizedMenuToolTipText;

        /// <summary>
        /// The menu text delegates are called on every read of the menu properties, so the text is
        /// produced fresh each time; the wrappers are given five visual and two filter type
        /// identifiers before any export runs.
        /// </summary>
        public PdfSyncfusionExportTool(Func<string> getLocalizedMenuText, Func<string> getLocalizedMenuToolTipText)
            : base(LicensedFeatures.ExportToPdf) {
            this.getLocalizedMenuToolTipText = getLocalizedMenuToolTipText;
            this.getLocalizedMenuText = getLocalizedMenuText;

            EltenoVisualTypeIdentifiersWrapper.InitializeIdentifiers(
                new EltenoTypeIdentifierWrapper(VisualTypeIdentifiers.Table),
                new EltenoTypeIdentifierWrapper(VisualTypeIdentifiers.CrossTable),
                new EltenoTypeIdentifierWrapper(VisualTypeIdentifiers.GraphicalTable),
                new EltenoTypeIdentifierWrapper(VisualTypeIdentifiers.SummaryTable),
                new EltenoTypeIdentifierWrapper(VisualTypeIdentifiers.ScatterPlot3D));

            EltenoFilterTypeIdentifiersWrapper.InitializeIdentifiers(
                new EltenoTypeIdentifierWrapper(FilterTypeIdentifiers.ItemFilter),
                new EltenoTypeIdentifierWrapper(FilterTypeIdentifiers.CheckBoxHierarchyFilter));
        }

        internal override string MenuText { get { return getLocalizedMenuText(); } }
        internal override string MenuTooltipText { get { return getLocalizedMenuToolTipText(); } }
        internal override ushort MenuPriority { get { return 2; } }
        internal override string ProgressTitle { get { return Resources.ExportToPDF; } }

        public static void Export(Document document, PdfExportSettings2 settings) {
            // Resolves the instance registered with the tool registry rather than constructing
            // one, and fails if none is registered.
            IExportTool tool = document.Context.GetService<ToolRegistry>().Lookup<PdfSyncfusionExportTool>();
            if (tool == null) {
                throw ExceptionHelper.InvalidOperation("The tool could not be found.");
            }

            using (ExportResult result = new ExportResult()) {
                string dir = Path.GetDirectoryName(settings.PdfFileName);

                // Set before iterating so that ExecuteCore writes the PDF as a part of result
                // instead of to a file; result.Save then receives the directory of the requested
                // file name.
                result.CanFrameworkHandleResult = true;
                // Each yielded object is either the settings prompt, which gets the caller's
                // settings copied in before the generator resumes, or an error prompt, whose
                // exception is rethrown; any other object is rejected.
                foreach (object obj in tool.ExecuteInsideTransaction(document, result)) {
                    ErrorDialogPromptModel promptError = obj as ErrorDialogPromptModel;
                    if (promptError != null) {
                        throw promptError.Exception;
                    }

                    PdfExportSettings2 s = obj as PdfExportSettings2;
                    if (s == null) {
                        throw ExceptionHelper.InvalidOperation("Unknown prompt model.");
                    }

                    s.ApplySettings(settings);
                }

                result.Save(dir);
            }
        }

        protected override IEnumerable<object> ExecuteCore(Document document, ExportResult result) {
            Exception exception = null;
            // Every successful path leaves with yield break, and the non-interactive failure
            // throws into the catch below, so the loop condition is reached only after an
            // exception was stored; that ends the loop and yields the error prompt.
            do {
                log.Info("Initializing PDF export");

                PdfExportSettings2 settings = new PdfExportSettings2();

                string footerText = document.Context.GetService<Framework.Preferences.PreferenceManager>().GetPreference<ApplicationPreferences>().PageFooterForExports;
                // An empty footer preference leaves the default settings untouched; any other text
                // becomes the middle section of a footer.
                if (footerText.Length > 0) {
                    settings.UseFooter = true;
                    settings.Footer = new PdfHeaderFooter {
                        Middle = new HeaderFooterSection(footerText),
                    };
                }

                // Iteration pauses here, and the consumer edits this same instance, so everything
                // below reads the settings as the consumer left them.
                yield return settings;

                try {
                    if (log.IsDebugEnabled) {
                        log.Debug($"PDF export settings -->\r\n{settings}\r\n<--");
                    }

                    Pdf.IPdfDocument pdfDocument = null;  // We declare this here - otherwise it is not visible after the using-statements.

                    // Force Framework to use CPU GDI+ implementation for rendering the charts group.
                    using (GraphicsFactory.UseImplementation(GraphicsBackend.SystemDrawing)) {
                        using (PdfExportWorkflow exportWorkflow = PdfExportWorkflowBuilder.CreatePdfExportWorkflow(new EltenoDocumentWrapper(document), settings)) {
                            int totalOperationPages = 0;
                            // The page counts are summed into the step total for the progress
                            // subtask; for example, operations of 3 and 2 pages give 5 steps.
                            foreach (Operation operation in exportWorkflow.Operations) {
                                totalOperationPages += operation.PdfPageCount;

                                if (!string.IsNullOrEmpty(operation.OperationDescription)) {
                                    log.Info($"Operation: '{operation.OperationDescription}'");
                                } else {
                                    log.Warn($"Operation description is empty for '{operation.GetType()}'.");
                                }
                            }

                            var sw = new Stopwatch();
                            sw.Start();
                            log.Info("PDF export workflow started.");

                            // The callback assigns pdfDocument, which the save steps below use
                            // after the using blocks have ended.
                            ProgressService.CurrentProgress.ExecuteSubtask(
                                Resources.PdfExportToolProgressTitle,
                                totalOperationPages,
                                Resources.PdfExportToolExportingProgress,
                                () => { pdfDocument = exportWorkflow.Execute(); });

                            sw.Stop();
                            // Milliseconds become seconds rounded to two places; for example, 1234
                            // ms logs as 1.23s.
                            log.Info($"PDF export workflow finished. Duration: {Math.Round(((double)sw.ElapsedMilliseconds) / 1000, 2)}s");
                        }
                    }

                    if (result.CanFrameworkHandleResult) {
                        // Apparently the user did not specify a PDF filename. Therefore we use the filename of the loaded analysis or library path.
                        if (settings.PdfFileName == null) {
                            string pdfFileName = string.Empty;
                            var application = document.Context.GetService<AnalysisApplication>();
                            // A file name loses its folder and extension, so Sales.dxp becomes
                            // Sales, and .pdf is appended below; a library item's title is used as
                            // it is.
                            if (application.DocumentMetadata.LoadedFromFileName != null) {
                                pdfFileName = Path.GetFileNameWithoutExtension(application.DocumentMetadata.LoadedFromFileName);
                            } else if (application.DocumentMetadata.LoadedFromLibraryItem != null) {
                                // Note: Not using code like LibraryItemExt.Name, X.Queries checking, because it's only good if item checked out already.
                                pdfFileName = application.DocumentMetadata.LoadedFromLibraryItem.Title;
                            }

                            if (string.IsNullOrEmpty(pdfFileName)) {
                                // Setting a fallback value, should not happen though.
                                pdfFileName = "ExportedEltenoAnalysis";
                            }

                            settings.PdfFileName = pdfFileName + ".pdf";
                        }

                        // Only the file-name portion of PdfFileName names the part, and the stream
                        // is closed before the generator ends.
                        using (Stream stream = result.AddPart(Path.GetFileName(settings.PdfFileName), new ContentType("application/pdf")).GetStream()) {
                            pdfDocument.Save(stream);
                        }

                        log.Info("Document saved successfully.");
                        yield break;
                    } else if (Environment.UserInteractive) { // Workaround, ignoring the result parameter to export and runtime is not headless
                        ProgressService.CurrentProgress.ExecuteSubtask(
                            Resources.PdfExportToolSavingProgressTitle,
                            () => {
                                // File.Create overwrites any existing file at the chosen path.
                                using (FileStream stream = File.Create(settings.PdfFileName)) {
                                    pdfDocument.Save(stream);
                                }
                            });

                        log.Info("Document saved successfully.");

                        if (settings.OpenPdfAfterExport) {
                            // Opens the file through the shell's default handler for its type.
                            Process.Start(settings.PdfFileName);
                        }

                        yield break;
                    } else {
                        log.Error("Unable to handle the output PDF stream.");
                        // This throw is caught by the general handler below, so it also ends in
                        // the error prompt.
                        throw new Exception("Unable to handle the output PDF stream.");
                    }
                } catch (ProgressCanceledException) {
                    // Cancellation is rethrown unchanged so it is not reported through the error
                    // dialog.
                    throw;
                } catch (Exception e) {
                    exception = e;
                    log.Error("An error occured in the export process.", e);
                }
            } while (exception == null);

            // Reached only after a failure; Export rethrows the exception this prompt carries.
            yield return new ErrorDialogPromptModel(Resources.PdfExportErrorDialogTitle, Resources.PdfExportErrorDialogMessage, exception, ErrorDialogPromptModel.Severity.Error, null, null);
        }

        protected override bool IsEnabledCore(Document context) {
            // Prevent export tool from being applicable when Document has no pages. 
            if (context.Pages.Count == 0) {
                return false;
            }

            return base.IsEnabledCore(context);
        }

        protected override bool IsVisibleCore(Document context) {
            PdfPreferences pdfPreferences;
            if (TryGetPdfPreferences(context, out pdfPreferences)) {
                // When PDF preferences are available, their flag alone decides visibility; the
                // base rule applies only when they are not.
                return pdfPreferences.EnableSyncfusionPdf;
            }

            return base.IsVisibleCore(context);
        }

        private static bool TryGetPdfPreferences(Document context, out PdfPreferences pdfPreferences) {
            // With no document, the preference manager comes from the global service lookup
            // instead of the document's context.
            Framework.Preferences.PreferenceManager manager = context == null ? AnalysisServices.GetService<Framework.Preferences.PreferenceManager>() : context.Context.GetService<Framework.Preferences.PreferenceManager>();
            pdfPreferences = manager == null ? null : manager.GetPreference<PdfPreferences>();
            return pdfPreferences != null;
        }
    }
}
