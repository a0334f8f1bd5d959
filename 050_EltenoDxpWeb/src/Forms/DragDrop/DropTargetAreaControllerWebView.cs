/*
 * Exposes a visualization's drop-target controller to the web client through two calls. A
 * GetDropTargetAreaSettings read builds a fresh area from the snapshot node and returns its
 * serialized layout. An OnDrop modify rebuilds the area from the live model, numbers it with
 * ToBundle and performs the drop on the chosen target id. No area is kept between the calls, so
 * the ids match only while the controller populates targets in the same order both times. Create
 * registers the view in the WebViewRegistry, and Dispose unregisters it.
 */
using System;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using static Elteno.Dxp.Application.WebView.ReadResultExtensions;
using static Elteno.Dxp.Internal.Utilities.Robustness;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
    internal class DropTargetAreaControllerWebView: WebView<DocumentNode>
    {
        private readonly DropTargetAreaController controller;
        private readonly IWebAnalysis webAnalysis;
        private readonly WebViewRegistry webViewRegistry;

        
        private DropTargetAreaControllerWebView(DropTargetAreaController controller, Elteno.Dxp.Application.Visuals.Visualization model, IWebAnalysis webAnalysis, WebViewRegistry webViewRegistry) : base(model)
        {
            this.controller = controller;
            this.webAnalysis = webAnalysis;
            this.webViewRegistry = webViewRegistry;

            AddEventHandler(() => { }, model.AppearanceTrigger);
        }
        
        
        /// <summary>
        /// Returns null when the ViewRegistry has no DropTargetAreaController for the model, and in
        /// that case registers nothing.
        /// </summary>
        public static DropTargetAreaControllerWebView Create(Elteno.Dxp.Application.Visuals.Visualization model, IWebAnalysis webAnalysis)
        {
            ValidateArgumentNotNull(nameof(model), model);
            ValidateArgumentNotNull(nameof(webAnalysis), webAnalysis);
            var controller = model.Context.GetService<ViewRegistry>().CreateView<DropTargetAreaController>(model);
            if (controller == null)
            {
                return null;
            }
            var webViewRegistry = model.Context.GetService<WebViewRegistry>();
            var view = new DropTargetAreaControllerWebView(controller, model, webAnalysis, webViewRegistry);
            webViewRegistry.Register(view);
            return view;
        }
        
        protected override IReadResult InvokeReadImpl(string method, string args, DocumentNode snapshotNode, ReadContext readContext)
        {
            if ("GetDropTargetAreaSettings".Equals(method, StringComparison.Ordinal))
            {
                // Unparseable arguments yield a null read result.
                if (!JsonBundle.TryDeserialize(args, out var dragEventArgs))
                {
                    return null;
                }
                
                var area = new DropTargetArea();
                controller.PopulateDropTargetArea(snapshotNode, dragEventArgs, area, webAnalysis);
                return area.ToBundle().AsReadResult();
            }
            
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            if ("OnDrop".Equals(method, StringComparison.Ordinal))
            {
                if (!JsonBundle.TryDeserialize(args, out var dragEventArgsBundle))
                {
                    return;
                }
                // Targets are numbered from 1, so a missing targetId, which defaults to 0, matches
                // nothing and no drop happens.
                var targetId = dragEventArgsBundle.GetInt("targetId", 0);
                var dragEventArgs = dragEventArgsBundle.GetBundle("data");
                // The update callback lets a target's drop send scripts back through this view's
                // Update.
                var area = new DropTargetArea(updateScript => Update(updateScript));
                controller.PopulateDropTargetArea(Model, dragEventArgs, area, webAnalysis);
                // Besides laying out, this assigns the target ids that PerformDrop looks up.
                area.ToBundle();  // Layout
                area.PerformDrop(targetId, dragEventArgs);
            }
            // The base handler runs for every method, OnDrop included.
            base.InvokeModifyImpl(method, args);
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        protected override void Dispose(bool disposing)
        {
            webViewRegistry.Unregister(this);
            base.Dispose(disposing);
        }
    }
}
