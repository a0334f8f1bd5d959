/*
 * Creates query contexts for a mod visualization's row data, keyed by a numeric token. A negative
 * token asks for a new result: the visualization is checked, a row reader and a
 * ModDataRenderResult are built, a clone goes into resultBuffer, and the previously executing
 * result is aborted. Every request then looks up its token in the buffer and returns a tooltip or
 * data view context that holds its own clone of the handle. resultBufferLock guards the buffer,
 * and after Dispose new metadata requests get an unmaterialized context.
 */
using System;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Mods
{
    internal class DataViewQueryContextFactory : IDisposable
    {
        private readonly Func<Box> getBox;
        private readonly ImageFactoryManager tooltipImageFactoryManager;
        /// <summary>
        /// Guards resultBuffer and executingRenderResult together; Dispose sets resultBuffer to
        /// null under this lock.
        /// </summary>
        private readonly object resultBufferLock = new object();
        private RenderResultBuffer<ModDataRenderResult> resultBuffer;
        private DisposeHandle<ModDataRenderResult> executingRenderResult;
        /// <summary>
        /// Counter behind GetNextToken; the first token issued is 1, so issued tokens are positive
        /// and never look like a metadata request.
        /// </summary>
        private long currentToken = 0;
        private readonly ApplicationThread applicationThread;

        public DataViewQueryContextFactory(ApplicationThread applicationThread, Func<Box> getBox, ImageFactoryManager tooltipImageFactoryManager)

        {
            this.getBox = getBox;
            this.tooltipImageFactoryManager = tooltipImageFactoryManager;
            this.applicationThread = applicationThread;
            resultBuffer = new RenderResultBuffer<ModDataRenderResult>(applicationThread, 5, 5000);
        }

        internal ModQueryContext CreateDataViewContext(ModVisualization modVisualization, JsonBundle queryPart, bool webViewIsStatic)
        {
            var token = queryPart.GetLong("token");
            // A negative token asks for a fresh result with metadata. Example: token -1 gives
            // metadata true and a newly issued token, while token 3 goes straight to the buffer
            // lookup.
            var metadata = token < 0;
            // The default of -1 means no tooltip; any index of 0 or more makes GetDataViewContext
            // return a TooltipDataViewQueryContext.
            var tooltipIndex = queryPart.GetInt("tooltip", -1);

            if (metadata)
            {
                if (!modVisualization.IsSnapshot)
                    throw ExceptionHelper.InvalidOperation("Attempt to create a ModDataRenderResult on a live document.");

                // While streaming data is still awaited and the web view is not static, rows are
                // not read yet.
                if(modVisualization.PlotDataModel.IsAwaitingStreamingData() && !webViewIsStatic)
                {
                    return new UnmaterializedDataViewQueryContext(modVisualization, -1);
                }

                // Error plot messages short-circuit into an error-only context, whose Read returns
                // just the message texts.
                var errors = modVisualization.GetPlotMessages().Where(msg => msg.IsError).ToArray();

                if (errors.Length > 0)
                {
                    return new DataViewQueryContext(modVisualization, errors.Select(e => e.Text));
                }

                var rowReader = ModDataViewRowReader.CreateModDataViewRowReader(modVisualization, getBox());
                if (rowReader == null)
                {
                    return new UnmaterializedDataViewQueryContext(modVisualization, -1);
                }
                // The new token replaces the negative request token, so the lookup at the end
                // finds the result added below.
                token = GetNextToken();

                // These using blocks dispose this method's own handle at exit; the buffer and
                // executingRenderResult hold separate clones taken inside the block.
                using (var rowViewContext = new Plot2dViewContext(getBox()) {TooltipImageFactoryManager = tooltipImageFactoryManager})
                using (var snapshotNode = Snapshot<ModVisualization>.CreateFromSnapshotNode(modVisualization))
                using (var handle = DisposeHandle<ModDataRenderResult>.Create(new ModDataRenderResult(snapshotNode, token, rowReader, modVisualization.RequireService<ProgressService>(), applicationThread, rowViewContext)))
                {
                    lock (resultBufferLock)
                    {
                        if (resultBuffer == null)
                        {
                            handle.Dispose();
                            return new UnmaterializedDataViewQueryContext(modVisualization, -1);    // The factory has been disposed. Don't add new result.
                        }

                        resultBuffer.Add(handle);   // Add stores its own clone
                        // Atomically stores a clone of the newest result and takes back the
                        // previous one, which is aborted and then disposed, so only the latest
                        // query keeps producing.
                        var previousActiveQuery = Interlocked.Exchange(ref executingRenderResult, handle.Clone());   // add latest produced result, store a reference to it
                        using (previousActiveQuery)
                        {
                            previousActiveQuery?.Value.AbortResultProducer();   // Abort the previous query, only interested in latest
                        }
                    }
                }
            }

            return GetDataViewContext(token, modVisualization, metadata, tooltipIndex);
        }

        private ModQueryContext GetDataViewContext(long token, ModVisualization modVisualization, bool sendMetaData, int tooltipRowIndex)
        {
            lock (resultBufferLock)
            {
                // Throws when no buffered result has this token, such as a token that was never
                // issued.
                using (var handle = resultBuffer.TryGetResult(r => r.Token == token))
                {
                    if (handle == null)
                        throw ExceptionHelper.InvalidOperation("Attempt to query disposed mod data view.");
                    // Each returned context gets its own clone, because the handle from
                    // TryGetResult is disposed when this block ends.
                    if (tooltipRowIndex > -1)
                        return new TooltipDataViewQueryContext(modVisualization, handle.Clone(), tooltipRowIndex);
                    return new DataViewQueryContext(modVisualization, handle.Clone(), sendMetaData);
                }
            }
        }

        private long GetNextToken()
        {
            lock (this)
            {
                // Incrementing under a lock gives concurrent metadata requests distinct tokens.
                return ++currentToken;
            }
        }

        public void Dispose()
        {
            lock (resultBufferLock)
            {
                // Clears the executing result first, then the buffer; a null resultBuffer makes
                // later metadata requests return an unmaterialized context.
                Interlocked.Exchange<DisposeHandle<ModDataRenderResult>>(ref executingRenderResult, null)?.Dispose();
                resultBuffer?.Dispose();
                resultBuffer = null;
            }
        }
    }
}
