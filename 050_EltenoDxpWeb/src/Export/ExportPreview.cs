/*
 * Runs the web-side export preview dialog for a document. It keeps the current export settings,
 * builds an export report from a document snapshot on request, renders the report's sheets to PNG
 * images through a rendering package, and hands JSON bundles and images to client script. Client
 * calls arrive as named read methods (InvokeReadImpl) and modify methods (InvokeModifyImpl). Most
 * modify methods end in RebuildPages, which drops the current report and tells the client to
 * invalidate; the client then reads "getReport" and "renderPreviews" again. For prepared export
 * reports, a repeater result cache must exist before getReport can build pages, and triggers on
 * the active prepared report rebuild the preview or clear that cache. The report, settings,
 * quality flag, cache and running progress are shared across threads and guarded by syncObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export.Tools;
using WebControlResources = Elteno.Dxp.Web.WebControlResources;

namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// Nested web view over the Document model. Reads run against a snapshot passed in as
    /// snapshotNode, while edits and cache building use the live Model.
    /// </summary>
    internal sealed class ExportPreview : NestingWebView<Document>
    {
        /// <summary>
        /// Declares a composite trigger on one prepared report. It fires when a layout property of
        /// the report changes (paper, orientation, proportion, raster quality, visualization area
        /// aspect or scale, annotations, sheet margin), when a margin text decoration's text or
        /// style overrides change, or when a visual node's export settings change.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<PreparedExportReport> DeclarePreparedExportReportChangedTrigger
            = preparedExportReport =>
            {
                var propertyReadTrigger = Trigger.CreatePropertyTrigger(preparedExportReport, PreparedExportReport.PropertyNames.Paper, PreparedExportReport.PropertyNames.IsLandscape,
                    PreparedExportReport.PropertyNames.Proportion, PreparedExportReport.PropertyNames.RasterQuality, PreparedExportReport.PropertyNames.VisualizationAreaAspectRatio,
                    PreparedExportReport.PropertyNames.VisualizationAreaScale, PreparedExportReport.PropertyNames.ShowAnnotations, PreparedExportReport.PropertyNames.SheetMargin);

                var subTreeTrigger = Trigger.CreateSubTreeTrigger(preparedExportReport,
                    typeof(MarginTextDecorationArea),
                    MarginTextDecorationArea.PropertyNames.Text,
                    MarginTextDecorationArea.PropertyNames.OverriddenStyleProperties);

                var visualReportTrigger = Trigger.CreateSubTreeTrigger(preparedExportReport,
                    typeof(PreparedExportReportVisualNode),
                    PreparedExportReportVisualNode.PropertyNames.ExportSettings);

                return Trigger.CreateCompositeTrigger(propertyReadTrigger, subTreeTrigger, visualReportTrigger);
            };
        /// <summary>
        /// Fires when the Items of any node collection inside the report change, that is, when
        /// nodes are added, removed or reordered. It is used to check whether the cache still
        /// matches the report's nodes.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<PreparedExportReport> DeclarePreparedExportReportStructureChangedTrigger
            = preparedExportReport => Trigger.CreateSubTreeTrigger(preparedExportReport, typeof(PreparedExportReportNodeCollection), PreparedExportReportNodeCollection.PropertyNames.Items);
        /// <summary>
        /// Fires when a section repeater reports an update, or when the report's ResetFiltering or
        /// ResetMarking properties change. Any of these makes cached repeater results unusable, so
        /// this trigger also clears the cache outright.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<PreparedExportReport> DeclarePreparedExportReportRepeaterChangedTrigger
            = preparedExportReport =>
            {
                var repeaterTrigger = Trigger.CreateSubTreeTrigger(preparedExportReport, typeof(PreparedExportReportSectionRepeaterBase), PreparedExportReportSectionRepeaterBase.PropertyNames.RepeaterUpdated);
                var resetRepeaterTrigger = Trigger.CreatePropertyTrigger(preparedExportReport, PreparedExportReport.PropertyNames.ResetFiltering, PreparedExportReport.PropertyNames.ResetMarking);
                return Trigger.CreateCompositeTrigger(repeaterTrigger, resetRepeaterTrigger);
            };
        /// <summary>
        /// Render context with PNG output. updatePreviewQuality sets its DevicePixelRatio to 2 for
        /// high quality and to 1 otherwise.
        /// </summary>
        private readonly Elteno.Dxp.Application.Export.ExportRenderContext context;
        /// <summary>
        /// Renders sheets and keeps the results by sheet id. RenderPreviews starts the work, and
        /// GetImageDataCore later reads the finished images back by id.
        /// </summary>
        private readonly ExportRenderingPackage package;
        /// <summary>
        /// Guards every shared field below. It is also the monitor for Monitor.Wait and PulseAll,
        /// which signal when a cache build starts and ends.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// The report built by the last successful getReport. It is null after DisposeReport until
        /// the next build, and other code only uses it while holding syncObject.
        /// </summary>
        private DisposeHandle<ExportReport> report;
        /// <summary>
        /// Replaced as a whole and never edited in place. getReport compares it by reference to
        /// detect that the settings changed while a report was being built.
        /// </summary>
        private ExportSettings settings;

        /// <summary>
        /// Selects Excellent over Low raster quality, and a pixel ratio of 2 over 1.
        /// </summary>
        private bool useHighQuality;

        private PreparedExportReportToolbar preparedExportReportToolbar;
        private readonly ExportPreviewPrompt exportPreviewPrompt;
        /// <summary>
        /// Non-null only while the createReport operation builds a new cache. getPreviewProgress
        /// waits on it and CancelCurrentCreateCacheProgress cancels it.
        /// </summary>
        private MonitorableProgress currentCreateCacheProgress;
        /// <summary>
        /// Owned handle to the repeater result cache. Readers take a Clone under the lock, so
        /// disposing this handle does not pull the cache out from under a build that is already
        /// running.
        /// </summary>
        private DisposeHandle<PreparedExportReportRepeaterResultCache> preparedExportReportRepeaterResultCache;

        public event EventHandler Closing;
        public event EventHandler<ExportSettings> Export;
        public event EventHandler Help;
        public event Action ShowScreenColorPicker;

        /// <summary>
        /// False when no prepared-report toolbar has been created.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get { return this.preparedExportReportToolbar != null && this.preparedExportReportToolbar.HasUnsavedChanges; }
        }

        /// <summary>
        /// Sets up the initial settings, the render context and package, and the triggers. It ends
        /// with one rebuild, so a prepared-report preview is ready before the first client read.
        /// </summary>
        public ExportPreview(ExportPreviewPrompt promptModel)
            : base(promptModel.Document)
        {
            Robustness.ValidateArgumentNotNull("promptModel", promptModel);

            this.exportPreviewPrompt = promptModel;

            // Pre-generate settings with correct active control (needed before the page loads)
            PreparedExportReport preparedExportReport = promptModel.Document.PreparedExportReports.ActivePreparedExportReport;
            if (preparedExportReport != null)
            {
                // The settings have to name the active report before the page loads, because the
                // initialization bundle is built from these settings.
                this.settings = promptModel.Settings.WithActivePreparedExportReport(preparedExportReport.DocumentNodeId);
            }
            else
            {
                // Guid.Empty stands for "no active prepared report" throughout this class.
                this.settings = promptModel.Settings.WithActivePreparedExportReport(Guid.Empty);
            }

            this.context = new Elteno.Dxp.Application.Export.ExportRenderContext(this.ApplicationThread.GetImpl(), Model.Context.GetService<ProgressService>(), Elteno.Dxp.Application.Export.OutputFormat.Png);

            var renderingEngine = Model.Context.GetService<ExportRenderingEngine>();
            this.package = new ExportRenderingPackage(this.context, renderingEngine);

            // Fires when reports are added or removed, or when the active one changes. The handler
            // only updates the report id held in the settings; it does not rebuild the preview.
            Trigger previousPreparedExportReportRemovedOrAdded = Trigger.CreateCompositeTrigger
                (Trigger.CreatePropertyTrigger(Model.PreparedExportReports, DocumentNodeListBase<PreparedExportReport>.PropertyNames.Items),
                    Trigger.CreatePropertyTrigger(Model.PreparedExportReports, PreparedExportReportCollection.PropertyNames.ActivePreparedExportReport));

            EventManager.AddEventHandler(UpdateActivePreparedExportReportDropdown, previousPreparedExportReportRemovedOrAdded);

            // Each of the three mutable triggers watches ActivePreparedExportReport and takes a
            // declarer, so the sub-trigger is declared for the report currently held in that
            // property.
            Trigger activePrepRepChanged = Trigger.CreateMutablePropertyTrigger(Model.PreparedExportReports, PreparedExportReportCollection.PropertyNames.ActivePreparedExportReport,
                    DeclarePreparedExportReportChangedTrigger);

            Trigger activePrepRepRepeaterChanged = Trigger.CreateMutablePropertyTrigger(Model.PreparedExportReports, PreparedExportReportCollection.PropertyNames.ActivePreparedExportReport,
                DeclarePreparedExportReportRepeaterChangedTrigger);

            Trigger activePrepRepStructureChanged = Trigger.CreateMutablePropertyTrigger(Model.PreparedExportReports, PreparedExportReportCollection.PropertyNames.ActivePreparedExportReport,
                DeclarePreparedExportReportStructureChangedTrigger);
            // Any layout, structure or repeater change on the active report rebuilds the preview.
            EventManager.AddEventHandler(RebuildPreparedExportReportPreview,
                Trigger.CreateCompositeTrigger(activePrepRepChanged, activePrepRepStructureChanged, activePrepRepRepeaterChanged));

            // A repeater change drops the cache unconditionally, so the next rebuild computes
            // fresh results.
            EventManager.AddEventHandler(ClearPreparedExportReportPreviewCache, activePrepRepRepeaterChanged);

            // A structure change drops the cache only when IsValid reports that it no longer fits
            // the report's nodes.
            EventManager.AddEventHandler(ClearPreparedExportReportPreviewCacheIfNotValid, activePrepRepStructureChanged);

            RebuildPreparedExportReportPreview();
        }

        /// <summary>
        /// Does nothing outside prepared-report mode. The rebuild is queued on the application
        /// thread, so the trigger handler returns without waiting for it.
        /// </summary>
        private void RebuildPreparedExportReportPreview()
        {
            // If in prepared export report mode, then rebuild page.
            if (this.settings.Exported == ExportSettings.WhatToExport.PreparedExportReport)
            {
                this.ApplicationThread.InvokeAsynchronously(RebuildPages);
            }
        }

        /// <summary>
        /// Detaches the cache under the lock and disposes it outside the lock on a worker thread.
        /// Callers therefore never wait for a possibly large cache to be released.
        /// </summary>
        private void ClearPreparedExportReportPreviewCache()
        {
            DisposeHandle<PreparedExportReportRepeaterResultCache> oldCache = null;
            lock (this.syncObject)
            {
                // Store old cache so it can be disposed, and clear current cache
                if (this.preparedExportReportRepeaterResultCache != null)
                {
                    oldCache = this.preparedExportReportRepeaterResultCache;
                    this.preparedExportReportRepeaterResultCache = null;
                }
            }
            // When there was no cache, nothing is queued.
            if (oldCache != null)
            {
                // Dispose of cache that might use lots of memory.
                this.ApplicationThread.ExecuteOnWorkerThread("Dispose export cache", () =>
                {
                    oldCache.Dispose();
                });
            }
        }

        /// <summary>
        /// Runs with syncObject held while it calls ClearPreparedExportReportPreviewCache, which
        /// takes the same lock again. This works because C# locks are re-entrant for the thread
        /// that holds them.
        /// </summary>
        private void ClearPreparedExportReportPreviewCacheIfNotValid()
        {
            lock (this.syncObject)
            {
                // When there is no cache or no active report, there is nothing to validate and the
                // cache is left as it is.
                if (this.preparedExportReportRepeaterResultCache != null && Model.PreparedExportReports.ActivePreparedExportReport != null &&
                    !this.preparedExportReportRepeaterResultCache.Value.IsValid(Model.PreparedExportReports.ActivePreparedExportReport.Nodes))
                {
                    // The cache is out of sync. We don't really know why, so just clear the cache and rely on update-required.
                    ClearPreparedExportReportPreviewCache();
                }
            }
        }

        /// <summary>
        /// Dispatches client reads by exact, case-sensitive method name. Unrecognized names, and a
        /// "renderPreviews" call without a "sheets" array, fall through to the base class.
        /// </summary>
        protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
        {
            if ("getInitializationBundle".Equals(method, StringComparison.Ordinal))
            {
                return GetInitializationBundle(snapshotNode).AsReadResult();
            }
            if ("renderPreviews".Equals(method, StringComparison.Ordinal))
            {
                var input = JsonBundle.Deserialize(args);
                // Each entry must be a GUID string, because Guid.Parse throws on a malformed id.
                // The "timeout" value is in milliseconds and bounds how long RenderPreviews waits.
                var sheets = input.GetStringArray("sheets", true);
                if (sheets != null)
                {
                    return RenderPreviews(sheets.Select(Guid.Parse).ToArray(), input.GetInt("timeout")).AsReadResult();
                }
            }
            else if ("getPreviewProgress".Equals(method, StringComparison.Ordinal))
            {
                // Long poll for the progress of a cache build.
                MonitorableProgress progress;
                lock (this.syncObject)
                {
                    // If no build is running, waits up to 10000 ms for a PulseAll from the
                    // createReport operation. Monitor.Wait releases the lock while it waits, and
                    // the field is read again after the wait returns.
                    if (currentCreateCacheProgress == null)
                    {
                        Monitor.Wait(syncObject, 10000);
                    }
                    progress = currentCreateCacheProgress;
                }
                JsonBundle bundle = new JsonBundle()
                    .Add("inProgress", progress != null);
                if (progress != null)
                {
                    // Uses the top-most long-lived operation's title and description when one is
                    // found, and otherwise the progress's own.
                    var topMostProgress = progress.TopMostLongLivedOperation(512);
                    bundle
                        .Add("Title", topMostProgress == null ? progress.Title : topMostProgress.Title)
                        .Add("Description", topMostProgress == null ? progress.Description : topMostProgress.ProgressDescription);
                }
                return bundle.AsReadResult();
            }
            else if ("cancelCurrentPreview".Equals(method, StringComparison.Ordinal))
            {
                // Only signals the running build; the build's finally block clears the progress
                // and installs whatever cache it produced.
                CancelCurrentCreateCacheProgress();
                return null;
            }
            else if ("getReport".Equals(method, StringComparison.Ordinal))
            {
                var input = JsonBundle.Deserialize(args);
                DisposeHandle<ExportReport> report;
                ExportSettings reportSettings;
                bool hasHighQuality;
                lock (this.syncObject)
                {
                    // An existing report is returned directly, with the client's "count" passed to
                    // ToBundle, and no rebuild happens.
                    report = this.report;
                    if (report != null)
                    {
                        return report.Value.ToBundle(input.GetInt("count")).AsReadResult();
                    }
                    // Takes settings and quality together under the lock, so the build outside the
                    // lock uses a consistent pair that can be compared again afterwards.
                    reportSettings = this.settings;
                    hasHighQuality = this.useHighQuality;
                }

                if (reportSettings.Exported == ExportSettings.WhatToExport.PreparedExportReport)
                {
                    // High quality renders at the Excellent raster DPI, otherwise at the Low
                    // DPI.
                    int rasterDpi = ExportSettings.GetRasterDpi(hasHighQuality ? RasterQuality.Excellent : RasterQuality.Low);
                    // Looks the report up in the snapshot, not the live model, by the id held in
                    // the settings.
                    PreparedExportReport preparedExportReport = snapshotNode.PreparedExportReports.FirstOrDefault(r => r.DocumentNodeId == reportSettings.ActivePreparedExportReportId);

                    if (preparedExportReport == null)
                    {
                        //This should not be able to happen
                        using (var exportReport = new ExportReport(new ExportSheet[0]))
                        {
                            // Answers with the bundle of an empty report, with count 1.
                            return exportReport.ToBundle(1).AsReadResult();
                        }
                    }

                    DisposeHandle<PreparedExportReportRepeaterResultCache> cloneOfCache;
                    lock (this.syncObject)
                    {
                        // While createReport is rebuilding the cache, or after it was cleared, the
                        // client gets "cancelled" instead of a report.
                        if (this.preparedExportReportRepeaterResultCache == null)
                        {
                            return new JsonBundle().Add("cancelled", true).AsReadResult();
                        }
                        // The clone keeps the cache alive for this build even if another thread
                        // clears and disposes the field in the meantime.
                        cloneOfCache = this.preparedExportReportRepeaterResultCache.Clone();
                    }

                    using (cloneOfCache)
                    {
                        // Lets a cancelled read stop before the potentially long build.
                        Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.CheckCancel();
                        report = Elteno.Dxp.Internal.Utilities.DisposeHandle.Create(PreparedExportReportBuilder.Build(preparedExportReport, cloneOfCache.Value, rasterDpi));
                    }
                }
                else
                {
                    // Ad hoc export builds straight from the snapshot, with the raster quality
                    // forced to Excellent or Low by the preview quality flag.
                    var exportSettings = reportSettings.WithRasterQuality(hasHighQuality ? RasterQuality.Excellent : RasterQuality.Low);
                    report = Elteno.Dxp.Internal.Utilities.DisposeHandle.Create(AdHocExportReportBuilder.Build(snapshotNode, exportSettings));
                }

                // The previous report goes into trashCan, which disposes it only after the lock
                // has been released, when this using block ends.
                using (Disposables trashCan = new Disposables())
                {
                    // Disposes this method's handle when the block ends; the field keeps its own
                    // clone.
                    using (report)
                    {
                        Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.CheckCancel();
                        lock (this.syncObject)
                        {
                            // A change of quality or settings during the build makes this report
                            // stale. It is discarded and "cancelled" is returned. The reference
                            // comparison treats any new assignment to settings as a change, even
                            // one with equal values.
                            if (this.useHighQuality != hasHighQuality || !ReferenceEquals(this.settings, reportSettings))
                            {
                                return new JsonBundle().Add("cancelled", true).AsReadResult();
                            }
                            trashCan.Add(this.report);
                            // The field keeps its own clone, so the report stays alive after this
                            // method's handle is disposed.
                            this.report = report.Clone();
                        }
                        return report.Value.ToBundle(input.GetInt("count")).AsReadResult();
                    }
                }
            }
            else if ("getSettings".Equals(method, StringComparison.Ordinal))
            {
                // Produces the same bundle as getInitializationBundle, and so also replaces the
                // settings.
                return GetInitializationBundle(snapshotNode).AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        protected override void CreateCssCore(IDictionary<string, string> css, Document snapshotNode)
        {
            base.CreateCssCore(css, snapshotNode);

            // Hides overflow on the preview's container.
            css.Add("overflow", "hidden");
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the report first cancels pending reads and package rendering, so nothing
            // is still using the package when it is disposed next. The cache, any running build
            // and the toolbar are released after that.
            if (disposing)
            {
                this.DisposeReport();
                this.package.Dispose();
                ClearPreparedExportReportPreviewCache();
                CancelCurrentCreateCacheProgress();
                if (this.preparedExportReportToolbar != null)
                {
                    this.preparedExportReportToolbar.Dispose();
                    this.preparedExportReportToolbar = null;
                }
            }
            base.Dispose(disposing);
        }

        protected override string GetContentCore(Document snapshotNode)
        {
            // Page content is not generated here; the client fills the page after an invalidate
            // call.
            return null; // The preview page uses Elteno.Export.Preview.invalidate
        }

        protected override ImageData GetImageDataCore(Document snapshotNode, string key)
        {
            // The key is the sheet id as a string, so a non-GUID key makes Guid.Parse throw. The
            // method returns null when the package has no result for that sheet.
            var sheetId = Guid.Parse(key);
            RenderSheetResult r = this.package.GetResultFromCache(sheetId);
            if (r == null)
            {
                return null;
            }
            if (r.IsError)
            {
                // An error is drawn as its message, centered in black on a 640x480 dark salmon
                // bitmap, in place of the sheet image.
                const int W = 640;
                const int H = 480;
                SfFont font = SfFont.GetFont(SfFontFamily.GenericSansSerif, 32, SfFontStyle.Regular, SfGraphicsUnit.Point);
                using (SfBitmap errorBitmap = new SfBitmap(W, H))
                using (SfGraphics g = SfGraphics.FromImage(errorBitmap))
                {
                    g.Clear(System.Drawing.Color.DarkSalmon);
                    using (var centerFormat = new SfStringFormat
                    {
                        Alignment = SfStringAlignment.Center,
                        LineAlignment = SfStringAlignment.Center
                    })
                    {
                        g.DrawString(r.Error, font, SfBrushes.Black, new System.Drawing.RectangleF(0, 0, errorBitmap.Width, errorBitmap.Height), centerFormat);
                        g.Flush();
                        return ImageData.Create(errorBitmap, false);
                    }
                }
            }
            // A successful render already holds the image bytes, which are returned as they are.
            return ImageData.Create(r.Bytes, true);
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
        {
            // The style sheet is applied before Export.Preview.initialize, which receives this
            // view's Id and the settings bundle. Toolbar scripts are appended only when a toolbar
            // exists.
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            string cssJson = snapshotNode.StyleSheetHtmlCssJSon;
            scriptBuilder.AppendFormat("Elteno.StyleManager.update({0});", cssJson);

            JsonBundle bundle = GetInitializationBundle(snapshotNode);
            scriptBuilder.AppendFormat("Elteno.Export.Preview.initialize('{0}', {1});", Id, bundle.ToJson());
            if (this.preparedExportReportToolbar != null)
            {
                scriptBuilder.Append(this.preparedExportReportToolbar.GetInitializationScripts());
            }
        }

        /// <summary>
        /// Dispatches client modifications by exact method name. Unrecognized names go to the base
        /// class.
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args)
        {
            if ("updateSettings".Equals(method, StringComparison.Ordinal))
            {
                lock (this.syncObject)
                {
                    // Settings come entirely from the client JSON; nothing of the previous
                    // settings is merged in.
                    this.settings = new ExportSettings(JsonBundle.Deserialize(args));

                    // Make the selected report the active one, if it exists.
                    var livePreparedExportReport = Model.PreparedExportReports.FirstOrDefault(cev => cev.DocumentNodeId == this.settings.ActivePreparedExportReportId);
                    // An id that matches no live report leaves the active report unchanged, but
                    // the new settings are kept.
                    if (livePreparedExportReport != null)
                    {
                        Model.PreparedExportReports.ActivePreparedExportReport = livePreparedExportReport;
                    }
                }
                // Rebuilds outside the lock, because RebuildPages takes the lock itself.
                this.RebuildPages();
            }
            else if ("updatePreviewQuality".Equals(method, StringComparison.Ordinal))
            {
                // Rebuilds only when the quality flag actually changes. For example, sending
                // highQuality true twice rebuilds once.
                bool rebuildPreviewSize;
                lock (this.syncObject)
                {
                    var oldUseHighQuality = this.useHighQuality;
                    this.useHighQuality = JsonBundle.Deserialize(args).GetBool("highQuality");
                    rebuildPreviewSize = this.useHighQuality != oldUseHighQuality;
                    if (rebuildPreviewSize)
                    {
                        this.context.DevicePixelRatio = useHighQuality ? 2 : 1;
                    }
                }
                if (rebuildPreviewSize)
                {
                    RebuildPages();
                }
            }
            else if ("createReport".Equals(method, StringComparison.Ordinal))
            {
                // In-flight reads are cancelled before the cache is replaced, so no getReport
                // keeps building from the old one.
                this.CancelAllReadOperations();
                ExportSettings settings;
                lock (this.syncObject)
                {
                    settings = this.settings;
                }

                // Only prepared-report mode uses a repeater cache, so every other export mode
                // returns here.
                if (settings.Exported != ExportSettings.WhatToExport.PreparedExportReport)
                {
                    return;
                }

                ProgressService progressService = Model.Context.GetService<ProgressService>();
                PreparedExportReport livePreparedExportReport = Model.PreparedExportReports.FirstOrDefault(r => r.DocumentNodeId == settings.ActivePreparedExportReportId);
                if (livePreparedExportReport == null)
                {
                    // The selected report has been removed since it was selected
                    return;
                }

                // Under the lock, the operation hands the old cache to disposables (released when
                // the using ends), publishes the current progress, clears the field and wakes
                // getPreviewProgress waiters. The new cache is built outside the lock. The finally
                // block clears the progress, installs the new cache (null if it was cancelled or
                // failed) and wakes waiters again.
                ProgressOperation operation = () =>
                {
                    DisposeHandle<PreparedExportReportRepeaterResultCache> newPreparedExportReportRepeaterResultCache = null;
                    try
                    {
                        using (Disposables disposables = new Disposables())
                        {
                            lock (this.syncObject)
                            {
                                // Force creation of a new cache
                                disposables.Add(this.preparedExportReportRepeaterResultCache);
                                // The cast assumes that the current progress is a
                                // MonitorableProgress.
                                currentCreateCacheProgress = (MonitorableProgress)Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress;
                                this.preparedExportReportRepeaterResultCache = null;
                                Monitor.PulseAll(syncObject);
                            }
                            // While this runs, getReport finds no cache and answers "cancelled".
                            newPreparedExportReportRepeaterResultCache = Elteno.Dxp.Internal.Utilities.DisposeHandle.Create(livePreparedExportReport.BuildResultCache());
                        }
                    }
                    catch (ProgressCanceledException)
                    {
                        // Canceled, no problem.
                    }
                    finally
                    {
                        lock (this.syncObject)
                        {
                            currentCreateCacheProgress = null;
                            // After a cancellation this stores null, so getReport keeps answering
                            // "cancelled" until a rebuild or a new createReport creates a cache.
                            preparedExportReportRepeaterResultCache = newPreparedExportReportRepeaterResultCache;
                            Monitor.PulseAll(syncObject);
                        }
                    }
                };
                if (progressService.InProgress)
                {
                    // Missing support to reset progress for preview since this operation is called from a worker thread.
                    using (new CancellationOnlyProgress(WebControlResources.PreparedReportCreatingPreviewTaskTitle,
                           WebControlResources.PreparedReportCreatingPreviewTaskDescription, Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress).SetAsCurrentProgress())
                    {
                        operation();
                    }
                }
                else
                {
                    // Reset current progress and start monitoring from the beginning (the preview operation has not yet started but hold on)
                    progressService.ExecuteWithProgress(WebControlResources.PreparedReportCreatingPreviewTaskTitle,
                        WebControlResources.PreparedReportCreatingPreviewTaskDescription, operation);
                }
                // Tells the client to invalidate with requiresLiveNode false, so it fetches the
                // report again.
                base.Update("Elteno.Export.Preview.invalidate('{0}', false);", Id);
            }
            else if ("export".Equals(method, StringComparison.Ordinal))
            {
                ExportSettings settings;
                lock (this.syncObject)
                {
                    // Reads the settings once under the lock, so the value checked for null is the
                    // same one passed to the handler.
                    settings = this.settings;
                }
                var prepToolbar = this.preparedExportReportToolbar;
                if (prepToolbar != null)
                {
                    var input = JsonBundle.Deserialize(args ?? "{}");
                    // When the toolbar has unsaved changes and the call lacks "confirmed", the
                    // client is asked to confirm. The method name and the original args are sent
                    // back with the request, and nothing is exported yet.
                    if (prepToolbar.HasUnsavedChanges && !input.GetBool("confirmed"))
                    {
                        Update("Elteno.Export.Prepared.Sidebar.confirm('{0}','{1}', '{2}', {3}, '{4}');", HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogTitle),
                               HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogDescription), method, args ?? "{}", Id);
                        return;
                    }
                }
                EventHandler<ExportSettings> handler = this.Export;
                // No export is raised when there are no settings or no subscriber, but the client
                // is still told to confirm the prompt.
                if (handler != null && settings != null)
                {
                    handler(this, settings);
                }

                // Update here to make sure preview is ready when user returns.
                base.Update("Elteno.Export.Preview.confirmPrompt();");
            }
            else if ("cancel".Equals(method, StringComparison.Ordinal))
            {
                // Goes through the same confirmation check as CancelWithConfirmationPrompt, using
                // the client's args.
                this.Cancel(args);
            }
            else if ("help".Equals(method, StringComparison.Ordinal))
            {
                EventHandler handler = this.Help;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            else if ("showPreparedExportReportPanel".Equals(method, StringComparison.Ordinal))
            {
                //We only need to read the js script from the existing panel
                if (this.preparedExportReportToolbar != null)
                {
                    Update(this.preparedExportReportToolbar.GetInitializationScripts());
                }
            }
            else if ("expandPreparedExportReportPanel".Equals(method, StringComparison.Ordinal))
            {
                // Reuses the current toolbar when the requested panel id matches it. Otherwise the
                // current toolbar is replaced.
                JsonBundle bundle = JsonBundle.Deserialize(args);
                if (this.preparedExportReportToolbar != null)
                {
                    Guid prepExportPanelId;
                    if (bundle.TryGetGuid("preparedExportPanelId", out prepExportPanelId) && this.preparedExportReportToolbar.Id == prepExportPanelId)
                    {
                        // Id of requested export panel matches the one already shown.
                        Update(this.preparedExportReportToolbar.GetInitializationScripts());
                        return;
                    }

                    // The old toolbar is detached and disposed before a new one takes its place,
                    // so only one child toolbar exists at a time.
                    RemoveChild(this.preparedExportReportToolbar);
                    this.preparedExportReportToolbar.Dispose();
                    this.preparedExportReportToolbar = null;
                }

                // Create a new sidebar if no sidebar shown or requested sidebar does not match existing sidebar
                bool newReport = bundle.GetBool("newReport");
                // The new toolbar shares the prompt's edit transaction handler. "newReport" is
                // false when it is missing from the bundle.
                this.preparedExportReportToolbar = new PreparedExportReportToolbar(this.Model, this.exportPreviewPrompt.PreparedReportEditTransactionHandler, newReport);
                AddChild(this.preparedExportReportToolbar);
                Update(this.preparedExportReportToolbar.GetInitializationScripts());
            }
            else if ("showscreencolorpicker".Equals(method, StringComparison.Ordinal))
            {
                var handler = this.ShowScreenColorPicker;
                if (handler != null)
                {
                    handler();
                }
            }
            else
            {
                base.InvokeModifyImpl(method, args);
            }
        }

        /// <summary>
        /// Passing null means "confirmed" reads as false, so unsaved toolbar changes produce a
        /// confirmation request instead of closing.
        /// </summary>
        public void CancelWithConfirmationPrompt()
        {
            this.Cancel(null);
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
            // Any required update is handled by a full rebuild.
            RebuildPages();
        }

        /// <summary>
        /// Either asks for confirmation and returns, or discards the toolbar's unsaved changes,
        /// stops any cache build, cancels the export on the prompt, raises Closing, and finally
        /// tells the client to confirm the prompt.
        /// </summary>
        private void Cancel(string args)
        {
            if (this.preparedExportReportToolbar != null)
            {
                var input = JsonBundle.Deserialize(args ?? "{}");
                if (this.preparedExportReportToolbar.HasUnsavedChanges && !input.GetBool("confirmed"))
                {
                    Update("Elteno.Export.Prepared.Sidebar.confirm('{0}','{1}', '{2}', {3}, '{4}');", HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogTitle),
                        HttpUtility.JavaScriptStringEncode(WebControlResources.PreparedReportSaveDialogDescription), "cancel", args ?? "{}", Id);
                    return;
                }
                this.preparedExportReportToolbar.CancelUnsavedChanges();
            }
            CancelCurrentCreateCacheProgress();
            this.exportPreviewPrompt.CancelExport();
            EventHandler handler = this.Closing;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            // Update here to make sure preview is ready when user returns.
            base.Update("Elteno.Export.Preview.confirmPrompt();");
        }

        /// <summary>
        /// Only signals cancellation. The build operation's finally block clears the field and
        /// installs its result.
        /// </summary>
        private void CancelCurrentCreateCacheProgress()
        {
            lock (this.syncObject)
            {
                var progress = currentCreateCacheProgress;
                if (progress != null)
                {
                    progress.Cancel();
                }
            }
        }

        /// <summary>
        /// Detaches the report under the lock and disposes it on a worker thread. Reads and package
        /// rendering are then cancelled, so nothing goes on with sheets of the old report. When
        /// there is no report, the method returns early and nothing is cancelled.
        /// </summary>
        private void DisposeReport()
        {
            DisposeHandle<ExportReport> oldReport;
            lock (this.syncObject)
            {
                oldReport = this.report;
                if (oldReport == null)
                {
                    return;
                }
                this.report = null;
            }
            this.ApplicationThread.ExecuteOnWorkerThread("Dispose Export Report", () => oldReport.Dispose());
            this.CancelAllReadOperations();
            this.package.Cancel();
        }

        /// <summary>
        /// Builds the settings bundle for the client and then replaces this.settings with settings
        /// parsed back from that bundle. Every call therefore changes the settings reference, which
        /// makes a getReport build still in progress discard its result.
        /// </summary>
        private JsonBundle GetInitializationBundle(Document snapshotNode)
        {
            lock (this.syncObject)
            {
                JsonBundle settingsBundle = this.settings.ToBundle();
                AppendAvailableOptionsToBundle(settingsBundle);

                // Sends the page count, and later the active page's visual count (0 when there is
                // no active page), for the client to use.
                settingsBundle["analysisPageCount"] = snapshotNode.Pages.Count;
                var activeVisual = snapshotNode.ActiveVisualReference;
                if (activeVisual != null)
                {
                    // Trellis-capable visuals get the trellis unfold text; all others get the
                    // entire-table text.
                    ExportContext context = activeVisual.InternalContent.GetExportContext();
                    string unfoldText = context.SupportsTrellis ? WebControlResources.ExportPreviewUnfoldOptionExportTrellis : WebControlResources.ExportPreviewUnfoldOptionExportEntireTable;
                    JsonBundle activeVisualizationBundle = context.DefaultVisualizationExportSettings.ToBundle();
                    activeVisualizationBundle["isTrellis"] = context.SupportsTrellis;
                    activeVisualizationBundle["unfoldText"] = unfoldText;
                    // Table plots label header repetition as frozen columns; all other visuals
                    // label it as row headers.
                    activeVisualizationBundle["repeatRowHeadersText"] = activeVisual.InternalContent is TablePlotBase ? WebControlResources.ExportPreviewUnfoldOptionRepeatFrozenColumns
                                                                                                                     : WebControlResources.ExportPreviewUnfoldOptionRepeatRowHeaders;

                    settingsBundle["activeVisualization"] = activeVisualizationBundle;
                }
                var page = snapshotNode.ActivePageReference;
                // Details-on-demand settings are added only when the panel is visible and its
                // active table plot has a visual.
                if (page != null && page.DetailsOnDemandPanel.Visible)
                {
                    DetailsOnDemandTablePlot activeLayout = page.DetailsOnDemandPanel.ActiveTablePlot;
                    if (activeLayout != null && activeLayout.Visual != null)
                    {
                        ExportContext context = activeLayout.Visual.InternalContent.GetExportContext();
                        JsonBundle detailsOnDemandBundle = context.DefaultVisualizationExportSettings.ToBundle();
                        detailsOnDemandBundle["unfoldText"] = WebControlResources.ExportPreviewUnfoldOptionExportEntireTable;
                        settingsBundle["detailsOnDemand"] = detailsOnDemandBundle;
                        detailsOnDemandBundle["repeatRowHeadersText"] = WebControlResources.ExportPreviewUnfoldOptionRepeatFrozenColumns;
                    }
                }
                settingsBundle["activePageVisualizationCount"] = page == null ? 0 : page.Visuals.Count;

                List<Dxp.Json.JsonBundle> prepRepList = new List<Dxp.Json.JsonBundle>();
                // Lists every prepared report in the snapshot by id, title and description, with a
                // null description sent as an empty string. The list is ordered by title.
                prepRepList.AddRange(snapshotNode.PreparedExportReports.Select(pp => new JsonBundle().Add("id", pp.DocumentNodeId).Add("title", pp.Title).Add("description", pp.Description ?? string.Empty)));
                prepRepList = prepRepList.OrderBy(jb => jb["title"]).ToList();
                settingsBundle["preparedReports"] = prepRepList;

                if (this.preparedExportReportToolbar != null)
                {
                    // Gives the client the toolbar id, so that expandPreparedExportReportPanel can
                    // recognize the panel that is already shown.
                    settingsBundle["preparedExportToolbarId"] = this.preparedExportReportToolbar.Id;
                }

                this.settings = new ExportSettings(settingsBundle);
                return settingsBundle;
            }
        }

        /// <summary>
        /// Updates only the report id held in the settings, using Guid.Empty when no report is
        /// active. It does not rebuild the preview.
        /// </summary>
        private void UpdateActivePreparedExportReportDropdown()
        {
            lock (this.syncObject)
            {
                var activePrepRep = Model.PreparedExportReports.ActivePreparedExportReport;
                this.settings = this.settings.WithActivePreparedExportReport(activePrepRep != null ? activePrepRep.DocumentNodeId : Guid.Empty);
            }
        }

        /// <summary>
        /// Adds option lists for paper sizes, margins, raster qualities and scale-to-fit choices.
        /// Each entry pairs the value's name, which the client sends back, with its localized
        /// display text.
        /// </summary>
        internal static void AppendAvailableOptionsToBundle(JsonBundle bundle)
        {
            bundle["availablePapers"] = ExportSettings.AvailablePaperSizes.Select(p => new JsonBundle { { "value", p.ToString() }, { "text", ExportSettings.GetLocalizedDisplayName(p) } }).ToArray();
            bundle["availableMargins"] = Enum.GetValues(typeof(Elteno.Dxp.Application.Export.SheetMargin)).Cast<Elteno.Dxp.Application.Export.SheetMargin>()
                .Select(v => new JsonBundle { { "value", v.ToString() }, { "text", ExportSettings.GetLocalizedDisplayName(v) } }).ToArray();
            bundle["availableRasterQualities"] = Enum.GetValues(typeof(RasterQuality)).Cast<RasterQuality>()
                .Select(v => new JsonBundle { { "value", v.ToString() }, { "text", ExportSettings.GetLocalizedDisplayName(v) } }).ToArray();
            bundle["availableScaleToFitOptions"] = Enum.GetValues(typeof(ScaleToFitOption)).Cast<ScaleToFitOption>()
                .Select(v => new JsonBundle { { "value", v.ToString() }, { "text", ExportSettings.GetLocalizedDisplayName(v) } }).ToArray();
        }

        /// <summary>
        /// Drops the current report, exchanges the snapshot, makes sure a prepared report has a
        /// cache, and then invalidates the client.
        /// </summary>
        private void RebuildPages()
        {
            this.DisposeReport();
            base.ExchangeSnapshot();
            bool requiresLiveNode = false;

            if (this.settings.Exported == ExportSettings.WhatToExport.PreparedExportReport)
            {
                PreparedExportReport preparedExportReport = Model.PreparedExportReports.FirstOrDefault(c => c.DocumentNodeId == this.settings.ActivePreparedExportReportId);

                if (preparedExportReport != null)
                {
                    lock (this.syncObject)
                    {
                        // Build a cache if none exists, unless the report needs live nodes to be exported.
                        if (this.preparedExportReportRepeaterResultCache == null)
                        {
                            // A report that needs live nodes gets no cache here, and the client is
                            // told requiresLiveNode true.
                            if (preparedExportReport.ExportRequiresLiveNode)
                            {
                                requiresLiveNode = true;
                            }
                            else
                            {
                                // The cache is built on the calling thread while syncObject is
                                // held, so other users of the lock wait until the build ends.
                                this.preparedExportReportRepeaterResultCache = Elteno.Dxp.Internal.Utilities.DisposeHandle.Create(preparedExportReport.BuildResultCache());
                            }
                        }
                    }
                }
            }

            // The flag is written as a JavaScript boolean literal.
            base.Update("Elteno.Export.Preview.invalidate('{0}', {1});", Id, requiresLiveNode ? "true" : "false");
        }

        /// <summary>
        /// Looks up the requested sheets in the current report and skips ids it does not know. It
        /// then waits up to timeoutMs for rendering and reports every requested id with whether it
        /// is done. For example, with three ids of which one is unknown, two are rendered and each
        /// id is listed with HasRendered's answer.
        /// </summary>
        private IEnumerable<JsonBundle> RenderPreviews(Guid[] sheetIds, int timeoutMs)
        {
            // get sheets
            List<ExportSheet> sheetsToRender = new List<ExportSheet>();
            lock (this.syncObject)
            {
                if (this.report != null)
                {
                    sheetsToRender.AddRange(sheetIds.Select(sheetId => report.Value.GetSheet(sheetId)).Where(s => s != null));
                }
            }
            List<JsonBundle> output = new List<JsonBundle>();
            if (sheetsToRender.Count == 0)
            {
                // With no report, or no known sheet, the method returns an empty list without
                // starting any rendering or waiting.
                return output;
            }

            // render
            this.package.RenderAsynchronously(sheetsToRender).WaitOne(timeoutMs);

            // book keep
            foreach (var id in sheetIds)
            {
                var item = new JsonBundle();
                var previewId = id.ToString();
                item["id"] = previewId;
                var done = this.package.HasRendered(id);
                item["done"] = done;
                if (done)
                {
                    // The URL carries the sheet id as its key, and GetImageDataCore parses that
                    // key back into a Guid.
                    item["url"] = this.ImageUrlGenerator(previewId);
                }
                output.Add(item);
            }
            return output;
        }

        public void SaveUnsavedChanges()
        {
            // Does nothing when no toolbar exists, and the same holds for CancelUnsavedChanges
            // below.
            if (this.preparedExportReportToolbar != null)
            {
                this.preparedExportReportToolbar.SaveUnsavedChanges();
            }
        }

        public void CancelUnsavedChanges()
        {
            if (this.preparedExportReportToolbar != null)
            {
                this.preparedExportReportToolbar.CancelUnsavedChanges();
            }
        }
    }
}
