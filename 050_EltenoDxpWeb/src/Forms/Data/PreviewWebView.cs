/*
 * Shows a preview grid in a client-side dialog and fills it from a background calculation. The
 * constructor creates an empty grid, forwards its script updates through this view and registers
 * both with the registry. Show opens the dialog with the grid's initial content. A background read
 * runs the calculator under a cancellation token and stores a cloned view and its cell map under a
 * lock. Later modify calls, except Resize and Close, size the grid and push that cell map into it.
 * Closing from either side cancels pending work and raises Closed.
 */
using System;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// A simple WebView for showing a matching value preview.
    /// </summary>
    internal class PreviewWebView : NonDocumentWebView
    {
        private readonly ReaderPreviewGridView previewTable;
        private readonly object cellMapLock = new object();
        private readonly CancellationTokenSource cts;
        private readonly CancellationToken token;
        private readonly PreviewCalculator previewCalculator;
        private readonly string title;
        private CxxViewResultTableCellMap cellMap;
        private CxxViewResult view;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewWebView"/> class.
        /// </summary>
        public PreviewWebView(IServiceProvider serviceProvider, string title, PreviewCalculator previewCalculator) : base(serviceProvider)
        {
            // The grid starts empty; rows arrive only when UpdateData is called with a stored cell
            // map.
            previewTable = ReaderPreviewGridView.CreateInitiallyEmpty(this, 100, false, true);
            previewTable.Updated += (sender, args) =>
            {
                // Grid updates go out through this view's Update, so the grid's scripts reach the
                // client through this view.
                base.Update(args.Value);
            };
            previewTable.Size = new System.Drawing.Size(600, 336);

            // One token serves every background read, so one cancellation from Close, a client
            // "Close" or Dispose stops all current and later calculations.
            cts = new CancellationTokenSource();
            token = cts.Token;
            this.title = title;
            this.previewCalculator = previewCalculator;
            var registry = this.GetService<WebViewRegistry>();
            registry.Register(this);
            registry.Register(previewTable);
        }

        /// <summary>
        /// Event raised when the preview form is closed.
        /// </summary>
        public event EventHandler<EventArgs<WebViewResult>> Closed;

        /// <summary>
        /// Shows the form.
        /// </summary>
        public void Show()
        {
            var content = previewTable.GetContent();
            // The title and content are JSON-serialized, the two Ids are quoted literally, and the
            // grid's initialization scripts are appended after the show call.
            base.Update(Localization.FormatInvariant("Elteno.Data.PreviewDialog.show({0}, '{1}', '{2}', {3}); {4}", JsonSerializer.Serialize(this.title), Id, previewTable.Id, JsonSerializer.Serialize(content), previewTable.GetInitializationScripts()));
        }

        /// <summary>
        /// Closes the form.
        /// </summary>
        public void Close()
        {
            // Cancelling first makes an in-flight read return null instead of storing a new view.
            cts.Cancel();
            this.Update("Elteno.Data.PreviewDialog.close('{0}');", Id);
            OnClosed();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                cts.Cancel();
                cts.Dispose();
                this.previewCalculator.Dispose();
                previewTable.Dispose();
                this.GetService<WebViewRegistry>().Unregister(this);
                // The view is a clone owned by this instance, so it is disposed here.
                view?.Dispose();
                view = null;
            }
        }

        /// <inheritdoc/>
        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
        }

        /// <inheritdoc/>
        protected override void InvokeModifyCore(string method, string args)
        {
            // A client-side close cancels and raises Closed but sends no close script back.
            if (method == "Close")
            {
                cts.Cancel();
                OnClosed();
                return;
            }

            // Missing width or height defaults to 0.
            var json = JsonBundle.Deserialize(args);
            var size = new System.Drawing.Size(json.GetInt("width", 0), json.GetInt("height", 0));
            if (method == "Resize")
            {
                previewTable.Size = size;
            }
            else
            {
                // Any other method applies the size and redraws from the stored cell map; nothing
                // happens until a read has stored one.
                lock (cellMapLock)
                {
                    if (cellMap != null)
                    {
                        previewTable.Size = size;
                        // For example, a width of 600 and 3 columns give (600 - 15) / 3 = 195;
                        // with 10 columns, 58 is raised to the 100 minimum.
                        previewTable.ColumnWidth = Math.Max(100, (previewTable.Size.Width - 15) / cellMap.ColumnCount);
                        previewTable.UpdateData(cellMap, null);
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
        {
            // Resources created during calculation are disposed when this block ends, which is why
            // the result view is cloned before it is stored.
            using (DisposableCollection temporaryResourceScopes = new DisposableCollection())
            {
                Either<CxxViewResult, DataAdapterError> result;
                try
                {
                    // Checking both before and after the calculation drops a result that finished
                    // after cancellation.
                    this.token.ThrowIfCancellationRequested();
                    result = this.previewCalculator.Calculate(temporaryResourceScopes, 100, this.token);
                    this.token.ThrowIfCancellationRequested();
                }
                catch (CanceledException)
                {
                    // A cancelled read returns null instead of a result bundle.
                    return null;
                }
                catch (OperationCanceledException)
                {
                    return null;
                }

                // The Right side carries the adapter error, which is reported as an unsuccessful
                // result.
                if (result.IsRight)
                {
                    return new JsonBundle
                    {
                        ["success"] = false,
                        ["errorMessage"] = result.Right.GetShortDisplayMessage(),
                        ["errorDetails"] = result.Right.GetErrorDetails()
                    }.AsReadResult();
                }

                lock (cellMapLock)
                {
                    // Replacing the view and cell map together under the lock keeps
                    // InvokeModifyCore from seeing a mismatched pair.
                    this.view?.Dispose();
                    this.view = result.Left.CloneUnderlyingView();
                    this.cellMap = CxxViewResultTableCellMap.CreateValues(this.view, new TableCellMapStyling(), false);
                }

                return new JsonBundle
                {
                    ["success"] = true
                }.AsReadResult();
            }
        }

        /// <summary>
        /// Handle the Onclosed event.
        /// </summary>
        private void OnClosed()
        {
            if (this.Closed != null)
            {
                this.Closed(this, new EventArgs<WebViewResult>(WebViewResult.Ok));
            }
        }
    }
}
