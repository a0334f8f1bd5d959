/*
 * Serves the zoom slider for a zoomable document node. Each GetSlider read increments a token and
 * stores a snapshot under it in a render-result buffer. The client returns that token with
 * SetRange, so the new zoom is computed against the snapshot it was shown. Tokens no longer found
 * in the buffer are ignored. ResetZoom and zoom actions run inside model transactions. Range
 * changes and model updates queue a client update script, and a small box layout supplies the
 * slider's preferred size.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using System;
using System.Drawing;

namespace Elteno.Dxp.Web.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal sealed class ZoomSliderWebView : WebView<DocumentNode>
    {
        private readonly IZoomable zoomable;
        private readonly ZoomSliderSettings settings = new ZoomSliderSettings();
        private readonly RenderResultBuffer<ZoomRenderResult> renderResultBuffer;
        /// <summary>
        /// Incremented by every GetSlider read and sent to the client to identify the snapshot
        /// buffered for that read.
        /// </summary>
        private long token;

        public ZoomSliderWebView(DocumentNode model) : base(model)
        {
            this.zoomable = (IZoomable)model;
            this.renderResultBuffer = new RenderResultBuffer<ZoomRenderResult>(this.ApplicationThread.GetImpl(), 5, 5000, null);
        }

        public ZoomSliderSettings Settings
        {
            get { return this.settings; }
        }

        public void AttachEventHandlers()
        {
            // Range changes on the zoomable queue a client update; ZoomSliderWebViewControl calls
            // this once services are available.
            this.AddEventHandler(this.EnqueueUpdate, new[] { this.zoomable.RangeTrigger });
        }

        public JsonBundle CreateSettings(Size size)
        {
            // Must be called on the application thread.
            ApplicationThread.ValidateOnApplicationThread();

            var boxes = this.CreateBoxes(size);

            if (boxes == null)
            {
                return null;
            }

            return new JsonBundle
            {
                ["horizontal"] = this.Settings.Horizontal
            };
        }

        public int GetPreferredOuterHeight()
        {
            // Lays out at a fixed 1000x1000 only to measure; only the resulting outer height is
            // used.
            var boxes = this.CreateBoxes(new Size(1000, 1000));
            return boxes == null ? 0 : boxes.OuterSize.Height;
        }

        public sealed class ZoomSliderSettings
        {
            public ZoomSliderSettings()
            {
                this.Horizontal = true;
            }

            public bool Horizontal { get; set; }

            public string GetAlignmentPseudoClass()
            {
                return this.Horizontal ? "bottom" : "left";
            }
        }

        protected override IReadResult InvokeReadImpl(string method, string args, DocumentNode snapshotNode, ReadContext readContext)
        {
            // Reads are cancelled when no longer valid in live mode unless the view is static.
            readContext.CancelOnNotValidInLive = !this.IsStatic;

            var document = (IZoomable)snapshotNode;

            if ("GetSlider".Equals(method, StringComparison.Ordinal))
            {
                // The token increments even when cloning the snapshot fails; nothing is buffered
                // then, so a later SetRange with that token is ignored.
                this.token++;
                Snapshot<DocumentNode> snapshot;
                if (this.TryCloneSnapshot(out snapshot))
                {
                    using (snapshot)
                    {
                        using (var handle = DisposeHandle<ZoomRenderResult>.Create(new ZoomRenderResult(snapshot, this.token)))
                        {
                            this.renderResultBuffer.Add(handle);
                        }
                    }
                }

                var result = new JsonBundle
                {
                    ["isAwaitingStreamingData"] = document.IsAwaitingStreamingData,
                    ["token"] = this.token,
                    ["reversed"] = document.Reversed,
                    ["numericDataRange"] = (new JsonBundle
                    {
                        ["low"] = document.Range.Low,
                        ["high"] = document.Range.High
                    })
                };

                // Only bounds that have values are written, so Low 2 with no High gives {"low":2}.
                var numericZoomRange = new JsonBundle();
                result["numericZoomRange"] = numericZoomRange;

                if (document.SymbolicZoomRange.Low.HasValue)
                {
                    numericZoomRange["low"] = document.SymbolicZoomRange.Low;
                }

                if (document.SymbolicZoomRange.High.HasValue)
                {
                    numericZoomRange["high"] = document.SymbolicZoomRange.High;
                }

                return result.AsReadResult();
            }

            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        protected override void CreateCssCore(System.Collections.Generic.IDictionary<string, string> css, DocumentNode snapshotNode)
        {
            css["position"] = "relative";
            css["overflow"] = "hidden";
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                this.renderResultBuffer.Dispose();
            }
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            if ("SetRange".Equals(method, StringComparison.Ordinal))
            {
                var json = JsonBundle.Deserialize(args);
                var token = json.GetLong("token", 0L);
                var zoomRange = json.GetBundle("numericZoomRange");
                // A missing bound becomes null, which leaves that end of the new range open.
                var low = zoomRange.ContainsKey("low") ? zoomRange.GetDouble("low", 0) : (double?)null;
                var high = zoomRange.ContainsKey("high") ? zoomRange.GetDouble("high", 0) : (double?)null;

                using (var handle = this.renderResultBuffer.TryGetResult(t => t.Token == token, false))
                {
                    //Token not found in buffer, ignore update request
                    if (handle == null)
                    {
                        return;
                    }

                    // The zoom action is created from the buffered snapshot, then run inside a
                    // transaction on the live model; if the snapshot read never assigns it, the
                    // no-op default runs.
                    Action zoom = () => { };

                    handle.Value.Snapshot.Read(documentNode =>
                    {
                        var document = (IZoomable)documentNode;

                        var newRange = new NullableRange(low, high);
                        zoom = document.CreateZoomAction(newRange);
                    });

                    this.Model.Transactions.ExecuteTransaction(() =>
                    {
                        zoom();
                    });
                }
            }

            // Checked separately, and the base implementation is still called after either handled
            // method.
            if ("ResetZoom".Equals(method, StringComparison.Ordinal))
            {
                this.Model.Transactions.ExecuteTransaction(() =>
                {
                    this.zoomable.Reset();
                });
            }

            base.InvokeModifyImpl(method, args);
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
            this.EnqueueUpdate(isStreaming);
        }

        private Box CreateBoxes(Size size)
        {
            var container = this.ContainerBox;
            if (container == null)
            {
                // This can happen if zoom slider is not visible when calling getPreferredOuterHeight
                return null;
            }

            // The row holds two range boxes and a thumb box and is laid out at the requested size.
            var row = new HorizontalSequenceContainerBox(ContainmentModel.ZoomSlider, container);

            var rangeLow = new HeightBox(ContainmentModel.Range[row.StyleNode], row);
            row.AddChild(rangeLow);

            var rangeHigh = new HeightBox(ContainmentModel.Range[row.StyleNode], row);
            row.AddChild(rangeHigh);

            var thumb = new HeightBox(ContainmentModel.Thumb, row);
            row.AddChild(thumb);

            row.LayoutSubtree(size);

            return row;
        }

        private void EnqueueUpdate(bool isStreaming)
        {
            // A non-streaming update cancels pending reads before the update script is queued;
            // streaming updates leave them running.
            if (!isStreaming)
            {
                this.CancelAllReadOperations();
            }

            var script = Localization.FormatInvariant("Elteno.Visuals.ZoomSlider.update('{0}');", this.Id);
            this.Update(script);
        }

        /// <summary>
        /// Pairs a snapshot with its token so SetRange can find it in the buffer.
        /// </summary>
        private class ZoomRenderResult : RenderResultBase<DocumentNode>
        {
            public ZoomRenderResult(Snapshot<DocumentNode> snapshot, long token = 0)
                : base(snapshot, token)
            {
            }
        }
    }
}
