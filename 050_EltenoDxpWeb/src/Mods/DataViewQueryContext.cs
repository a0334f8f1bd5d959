using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Mods
{
    /// <summary>
    /// Communications for row data of a mod visualization.
    /// </summary>
    internal class DataViewQueryContext : ModQueryContext
    {
        /// <summary>
        /// Each context owns this handle, a clone of the buffered result; Dispose releases it and
        /// sets it to null so a second dispose does nothing.
        /// </summary>
        private DisposeHandle<ModDataRenderResult> renderResultHandle;
        private readonly bool sendMetadata;
        private readonly ModVisualization modVisualization;
        private readonly IEnumerable<string> errors;

        //This constructor is used when an error occurs before the Render Result is set up.
        public DataViewQueryContext(ModVisualization modVisualization, IEnumerable<string> errors)
        {
            this.modVisualization = modVisualization;
            this.errors = errors;
        }

        public DataViewQueryContext(ModVisualization modVisualization, DisposeHandle<ModDataRenderResult> renderResultHandle, bool sendMetadata)
        {
            this.modVisualization = modVisualization;
            this.renderResultHandle = renderResultHandle;
            this.sendMetadata = sendMetadata;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            renderResultHandle?.Dispose();
            renderResultHandle = null;
        }

        public override Trigger GetTrigger()
        {
            //No invalidation for this, since the HTML code accumulates tokens and ignores a re-render if we have more rows with the next token.
            return modVisualization.GetRenderTrigger();
        }

        public override void Modify(JsonBundle actionArgs)
        {
            // Get marked rows
            var rows = actionArgs.GetBundle("rows");
            var markedRowIds = rows?.GetIntegerArray("indexes")?.ToList() ?? new List<int>();
            var ranges = rows?.GetIntegerArray("ranges")?.ToArray() ?? Array.Empty<int>();

            var operation = actionArgs.GetString("markingOperation");

            var document = modVisualization.GetAncestor<Document>();

            // Works on its own clone so the buffered result cannot be disposed under us while
            // marking; a null handle means this context was already disposed.
            using (var newBuffer = renderResultHandle?.Clone())
            {
                if (newBuffer != null)
                {
                    if ("Clear".EqualsOrdinal(operation))
                    {
                        Guid markingId = Guid.Empty;
                        Guid tableId = Guid.Empty;
                        //retreiving node Ids
                        newBuffer.Value.Snapshot.Read(modSnapshot =>
                        {
                            markingId = modSnapshot.GetEditableMarking()?.DocumentNodeId ?? Guid.Empty;
                            tableId = modSnapshot.PlotDataModel.BaseTable?.DocumentNodeId ?? Guid.Empty;
                        });

                        var marking = document.Data.Markings.FirstOrDefault(m => m.DocumentNodeId == markingId);
                        var table = document.Data.Tables.FirstOrDefault(t => t.DocumentNodeId == tableId);

                        if (marking != null && table != null)
                        {
                            marking.ClearMarking(table);
                        }

                        // Clear returns before the operation name is parsed, so it needs neither
                        // indexes nor ranges.
                        return;
                    }
                    
                    // 'Set' operation uses marked indexes, ToggleOrAdd uses ranges, Remove uses an empty range
                    var dataSelectionOperation = DataSelectionOperation.Replace;
                    // ToggleOrAdd is not a DataSelectionOperation value, so it skips parsing and
                    // starts as Set until the view decides between Add and Subtract; parsing is
                    // case-sensitive.
                    if (operation != "ToggleOrAdd" && !Enum.TryParse(operation, false, out dataSelectionOperation))
                        throw ExceptionHelper.InvalidOperation($"Invalid marking operation '{operation}'.");

                    Plot2dMarkInfo markInfo = null;

                    newBuffer.Value.Snapshot.Read(modSnapshot =>
                    {
                        var view = modSnapshot.PlotDataModel.View;
                        var rowCount = view != null ? view.GetRowCount() : 0;
                        // Ranges are expanded before the toggle check so the superset test sees
                        // every selected row.
                        AddRangeRowIds(markedRowIds, ranges, rowCount);

                        // Toggle the marking operation between Subtract and Add based on whether the new marking is a superset of the existing marking
                        if (operation == "ToggleOrAdd" && view != null)
                        {
                            var rowIndexSet = new IndexSet(view.GetRowCount(), markedRowIds);
                            // Currently marked rows are a subset of new selection, or currently all rows are marked: set to 'Subtract'
                            // Currently marked rows aren't a subset of new selection: set to 'Add'
                            if (view.IsAllMarked(rowIndexSet))
                                dataSelectionOperation = DataSelectionOperation.Subtract;
                            else
                                dataSelectionOperation = DataSelectionOperation.Add;
                        }

                        // Create a Plot2dMarkInfo from the view and row indexes passed to the function.
                        markInfo = new Plot2dMarkInfo(view, new List<PointF>(), false, false);
                        foreach (var rowIndex in markedRowIds)
                        {
                            markInfo.MarkIndex(rowIndex);
                        }
                    });

                    if (markInfo != null)
                        modVisualization.MarkObject(markInfo, dataSelectionOperation, newBuffer.Value.Snapshot);
                }
                else
                {
                    throw ExceptionHelper.InvalidOperation("Trying to mark old data.");
                }
            }

        }

        /// <summary>
        /// ranges holds pairs of start (inclusive) and end (exclusive); a trailing odd value is
        /// ignored. Start is clamped to 0 and end to rowCount, and empty or reversed pairs add
        /// nothing. Example: [-3, 2, 5, 99] with 7 rows adds 0, 1, 5, 6.
        /// </summary>
        private static void AddRangeRowIds(List<int> rowIds, int[] ranges, long rowCount)
        {
            for (var i = 0; i + 1 < ranges.Length; i += 2)
            {
                var start = Math.Max(ranges[i], 0);
                var end = (int)Math.Min(ranges[i + 1], rowCount);
                if (end > start)
                    rowIds.AddRange(Enumerable.Range(start, end - start));
            }
        }

        public override JsonBundle Read()
        {
            
            // Error contexts return only the errors and no token, chunks or finished flag.
            if (errors != null && errors.Any())
            {
                return new JsonBundle().Add("errors", errors);
            }

            using (var buffer = renderResultHandle?.Clone())
            {
                if (buffer == null)
                    throw ExceptionHelper.InvalidOperation("Attempt to access disposed data view.");  //shouldn't happen

                //This JsonBundle is the complete result from that Query (converted to JS a JSON).
                var bundle = new JsonBundle().Add("token", buffer.Value.Token);
                // Metadata queries send 200 rows once metadata is processed, or none if it is not
                // yet ready; later token queries send up to 2000.
                int targetChunkSize = 2000;
                if (sendMetadata)
                {
                    var metadata = buffer.Value.GetMetadata(out var hasBeenProcessed);
                    bundle.Add("metadata", metadata);
                    if (hasBeenProcessed)
                    {
                        // Production only starts once metadata is processed, so the first reply
                        // holds metadata before rows are streamed.
                        buffer.Value.ProduceResultsAsync(); //start consuming more data
                        targetChunkSize = 200;
                    }
                    else
                    {
                        targetChunkSize = 0;
                    }
                }
                else
                {
                    buffer.Value.ProduceResultsAsync(); //start consuming more data
                }

                var chunks = buffer.Value.GetSerializedChunks(targetChunkSize);
                bundle.Add("chunks", chunks);
                bundle.Add("finished", buffer.Value.Finished);

                return bundle;
            }
        }
    }
}
