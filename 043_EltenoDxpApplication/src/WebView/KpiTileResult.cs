/*
 * Carries the output of one KPI tile computation to the web client. KpiResultData holds the raw
 * tiles, request token, plot issues, sort mode and the tiles already sorted into JSON groups.
 * ToJson flattens these into one bundle, and KpiTileResult ties that data to the chart snapshot it
 * came from.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.WebView
{
    [DoNotUseOutsideAssembly]
    internal sealed class KpiTileResult : RenderResultBase<KpiChart>
    {
        internal class KpiResultData
        {
            /// <summary>
            /// Has null tiles and token -1, so SortedTiles stays null and ToJson writes only the
            /// token and the waiting flag.
            /// </summary>
            public static readonly KpiResultData Empty = new KpiResultData(null, -1, null, false, KpiSortMode.None, false);

            public KpiResultData(Dictionary<Guid, Dictionary<HierarchyNodeIndex, KpiVisualization.KpiTile>> tiles, long token, VisualizationIssueCollection plotIssues, bool newRowPerKpi, KpiSortMode sortMode, bool isAwaitingStreamingData) : this(tiles, token, plotIssues, sortMode, null, isAwaitingStreamingData)
            {
                // With null tiles SortedTiles stays null, which later keeps the data and sortMode
                // keys out of the JSON.
                if (tiles != null)
                {
                    // Sorting happens here, but Select is deferred, so the tile JSON is rebuilt
                    // each time SortedTiles is enumerated.
                    this.SortedTiles = KpiVisualization.Sort(newRowPerKpi, sortMode, tiles).Select(g => g.Select(tile => tile.ToJson()));
                }
            }

            public KpiResultData(Dictionary<Guid, Dictionary<HierarchyNodeIndex, KpiVisualization.KpiTile>> tiles, long token, VisualizationIssueCollection plotIssues, KpiSortMode sortMode, IEnumerable<IEnumerable<JsonBundle>> sortedTiles, bool isAwaitingStreamingData)
            {
                this.Token = token;
                this.PlotIssues = plotIssues;
                this.Tiles = tiles;
                this.SortMode = sortMode;
                this.SortedTiles = sortedTiles;
                this.IsAwaitingStreamingData = isAwaitingStreamingData;
            }

            public KpiSortMode SortMode { get; private set; }
            public long Token { get; private set; }
            public VisualizationIssueCollection PlotIssues { get; private set; }
            public Dictionary<Guid, Dictionary<HierarchyNodeIndex, KpiVisualization.KpiTile>> Tiles { get; private set; }
            public IEnumerable<IEnumerable<JsonBundle>> SortedTiles { get; private set; }
            public bool IsAwaitingStreamingData { get; private set; }

            public JsonBundle ToJson()
            {
                JsonBundle result = new JsonBundle()
                    .Add("token", Token)
                    .Add("isAwaitingStreamingData", IsAwaitingStreamingData);

                if (SortedTiles != null)
                {
                    result.Add("data", SortedTiles);
                    result.Add("sortMode", SortMode);
                }

                // Issue entries are merged into the same top-level bundle rather than nested under
                // a key.
                if (PlotIssues != null)
                {
                    result = JsonBundle.Combine(result, PlotIssues.ToBundle());
                }

                return result;
            }

            public KpiResultData Clone()
            {
                // Shallow copy: the new object shares the same tile dictionary, issue collection
                // and sorted sequence, and nothing is sorted again.
                return new KpiResultData(this.Tiles, this.Token, this.PlotIssues, this.SortMode, this.SortedTiles, this.IsAwaitingStreamingData);
            }
        }

        private readonly KpiResultData data;

        /// <summary>
        /// The base receives the token stored in the data, so the result reports the token of the
        /// request that produced it.
        /// </summary>
        public KpiTileResult(Snapshot<KpiChart> snapshot, KpiResultData data) : base(snapshot, data.Token)
        {
            this.data = data;
        }

        public KpiResultData Data
        {
            get
            {
                return data;
            }
        }

        public KpiTileResult Clone()
        {
            // The copy shares the original snapshot; only the data object is new.
            return new KpiTileResult(Snapshot, this.Data.Clone());
        }
    }
}
