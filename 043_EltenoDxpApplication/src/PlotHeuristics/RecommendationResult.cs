/*
 * Holds one finished recommendation together with a snapshot of its visual, the preview size, a
 * title, a legend flag and the legend's axis columns, and turns them into a rendered preview image
 * or a JSON bundle for the client. RenderPreview and CreateJsonBundle both work on a copy of the
 * snapshot that CloneSnapshot takes under a lock on the instance. Dispose takes the same lock to
 * release and clear the snapshot, so it can run while other threads are rendering. Once the
 * snapshot is disposed, the clone is null and the parts that need the snapshot are skipped. Every
 * preview is drawn with one shared override style sheet, which is parsed on first use under a
 * static lock.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Styles;
using static Elteno.Dxp.Application.Visuals.Styles.Themes;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class RecommendationResult : IRecommendationResult
    {
        private readonly Recommendation recommendation;

        private readonly string id;
        private readonly string title;
        private readonly bool legendVisible;
        private readonly List<KeyValuePair<string, List<string>>> legendAxisColumns;
        private readonly Size previewSize;

        /// <summary>
        /// Not readonly because Dispose sets it to null; reads go through CloneSnapshot under
        /// lock(this), never directly.
        /// </summary>
        private Snapshot<Visual> snapshot;

        /// <summary>
        /// Guards the lazy creation of the two static fields below, so concurrent first previews
        /// parse and serialize the sheet only once.
        /// </summary>
        private static readonly object StyleSheetGenerateLock = new object();
        private static StyleSheet previewStyleSheet;
        /// <summary>
        /// JSON of the HTML CSS generated from the sheet, cached next to the parsed sheet because
        /// SetOverrideStyle hands both to the render settings.
        /// </summary>
        private static string previewStyleSheetJson;

        /// <summary>
        /// Creates a result to be returned when the initial recommendations have been created.
        /// </summary>
        public RecommendationResult(Recommendation recommendation, Snapshot<Visual> snapshot, Size size,
            IEnumerable<KeyValuePair<string, List<string>>> legendAxisColumns, string title, bool legendVisible,
            string id = null)
        {
            this.recommendation = recommendation;
            this.snapshot = snapshot;
            previewSize = size;
            this.title = title;
            this.legendVisible = legendVisible;
            // Copies the outer sequence so the caller's collection can change afterwards without
            // effect, but the inner column lists are shared. A null argument becomes an empty
            // list, so CreateJsonBundle can iterate without a check.
            this.legendAxisColumns = legendAxisColumns != null
                ? new List<KeyValuePair<string, List<string>>>(legendAxisColumns)
                : new List<KeyValuePair<string, List<string>>>();
            // Without an id, a new GUID in "N" format (32 hex digits, no hyphens) is used; Clone
            // passes the existing id, so a clone keeps the same identity.
            this.id = id ?? Guid.NewGuid().ToString("N");
        }

        public string Id
        {
            get { return id; }
        }

        public Recommendation Recommendation
        {
            get { return recommendation; }
        }

        public string Title
        {
            get { return title; }
        }

        public Size PreviewSize
        {
            get { return previewSize; }
        }

        public bool LegendVisible
        {
            get { return legendVisible; }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<KeyValuePair<string, List<string>>> LegendAxisColumns
        {
            get { return legendAxisColumns; }
        }

        private static void EnsureStyleSheetCreated()
        {
            // The check and the creation both sit inside the lock, so later calls only take the
            // lock and find the sheet already set.
            lock (StyleSheetGenerateLock)
            {
                if (previewStyleSheet is null)
                {
                    previewStyleSheet = StyleSheet.Parse(LightSfx.StyleSheetText);
                    previewStyleSheetJson = previewStyleSheet.GenerateHtmlCssForDocument().ToJson();
                }
            }
        }

        /// <summary>
        /// Creates the shared sheet if needed, then sets it on the given settings, so every preview
        /// uses the same override style.
        /// </summary>
        private static void SetOverrideStyle(RenderResultSettings renderResultSettings)
        {
            EnsureStyleSheetCreated();
            renderResultSettings.SetOverrideStyle(previewStyleSheet, previewStyleSheetJson);
        }

        /// <summary>
        /// The clone gets its own snapshot copy, so disposing either result leaves the other
        /// usable; the constructor copies the legend list again and the id is kept.
        /// </summary>
        public IRecommendationResult Clone()
        {
            return new RecommendationResult(
                recommendation,
                CloneSnapshot(),
                previewSize,
                legendAxisColumns,
                title,
                legendVisible,
                id);
        }

        public byte[] RenderPreview(ExportRenderContext exportRenderContext)
        {
            using ChunkedMemoryStream ms = new ChunkedMemoryStream();
            // Renders from a clone rather than the field, so a concurrent Dispose cannot free the
            // snapshot mid-render; the clone is disposed when the block ends.
            using (Snapshot<Visual> clonedSnapshot = CloneSnapshot())
            {
                clonedSnapshot?.Read(visual =>
                 {
                     // Preview mode with axis labels hidden, drawn at high resolution at the
                     // stored preview size.
                     VisualRenderSettings vrs = new VisualRenderSettings
                     {
                         RenderPreview = true,
                         ShowAxisLabels = Visibility.Hidden
                     };
                     RenderResultSettings rrs = new RenderResultSettings(previewSize)
                     {
                         Resolution = ImageResolution.High,
                         ExportRenderContext = exportRenderContext,
                     };
                     SetOverrideStyle(rrs);
                     RenderResult renderResult = visual.RenderSync(rrs, vrs);
                     
                     // An invalid render writes nothing, leaving the stream empty.
                     if (renderResult.IsValid)
                     {
                         renderResult.WriteTo(ms);
                     }
                 });
            }
            // An empty stream (snapshot already disposed, or render invalid) gives null rather
            // than an empty array.
            return ms.Length > 0 ? ms.ToArray() : null;
        }

        public void Dispose()
        {
            // Same lock as CloneSnapshot; clearing the field makes a second Dispose call a no-op.
            lock (this)
            {
                if (snapshot != null)
                {
                    snapshot.Dispose();
                    snapshot = null;
                }
            }
        }

        [DoNotUseOutsideAssembly]
        public JsonBundle CreateJsonBundle(bool allowDrilling = true)
        {
            JsonBundle bundle = new JsonBundle();
            bundle[nameof(Id)] = Id;
            // True only when the caller allows drilling and the recommendation's drill info also
            // says it can drill.
            bundle["CanDrill"] = allowDrilling && Recommendation.DrillDownInfo.CanDrill;

            JsonBundle legendColumns = new JsonBundle();
            foreach (KeyValuePair<string, List<string>> axis in legendAxisColumns)
            {
                // Each axis's column names are joined, e.g. ["Sales", "Cost"] becomes "Sales,
                // Cost"; an empty list gives an empty string.
                legendColumns[axis.Key] = string.Join(", ", axis.Value);
            }

            using (Snapshot<Visual> clonedSnapshot = CloneSnapshot())
            {
                clonedSnapshot?.Read(x =>
                {
                    var map = x.As<Visuals.Maps.MapChart>();
                    if (map != null)
                    {
                        bundle["CopyrightInfo"] =
                            map.Layers.OfType<Application.Visuals.Maps.TileLayer>().Select(layer => layer.CopyrightForPrinting).ToArray();
                    }
                });
            }
            bundle["LegendAxisColumns"] = legendColumns;
            // The recommendation's own title wins; the stored title is used only when that is
            // null.
            bundle["Title"] = recommendation.Title ?? Title;
            bundle["Description"] = recommendation.Description;
            bundle["Skeleton"] = recommendation.SkeletonPath;
            bundle["LegendVisible"] = LegendVisible;
            bundle["Type"] = recommendation.Type.ToString();
            // Only visualization-type recommendations are marked draggable.
            bundle["Draggable"] = recommendation.Type == RecommendationType.Visualization;
            if (recommendation.Input is Insights.DataCorrelation.DataCorrelationInsight insight)
            {
                // A predicting column whose Node is null gives a null entry in the array.
                bundle["Predictors"] = insight.PredictingColumns.Select(c => c.Node?.Id.ToString()).ToArray();
            }

            return bundle;
        }

        /// <summary>
        /// Clone the snapshot used by this instance.
        /// <para>
        /// This method will acquire a lock on `this` in order to clone a valid snapshot.
        /// In other words, it's completely thread safe to call it from any thread at any time.
        /// </para>
        /// </summary>
        private Snapshot<Visual> CloneSnapshot()
        {
            // Locking here and in Dispose keeps the null check and Clone together, so the snapshot
            // cannot be disposed between them; after Dispose this returns null, which callers
            // handle with ?. .
            lock (this)
            {
                if (snapshot != null)
                {
                    return snapshot.Clone();
                }
            }

            return null;
        }
    }
}
