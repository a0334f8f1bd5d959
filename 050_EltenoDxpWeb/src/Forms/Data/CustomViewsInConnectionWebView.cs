/*
 * Runs the dialog that defines custom views on a connection through the adapter's modeling web UI.
 * Show, InitializePrompt and InitializeCore send the handler script, the stylesheet and parameters
 * built from the current modeling; InitializeCore also sends the light theme styling. Preview
 * wraps a build of the modeling in a PreviewCalculator, then either raises Preview or opens a
 * PreviewWebView. Done builds the modeling, stores it on the model and closes the dialog. Done and
 * a background Cancel share localCancellations, keyed by the client's cancelableId, so either one
 * may arrive first. OnClose and Dispose cancel every source that is still open.
 */
using System;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Styles;
using static Elteno.Dxp.Application.Visuals.Styles.Themes;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Access.Adapters;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;

namespace Elteno.Dxp.Web.Forms.Data
{
    class CustomViewsInConnectionWebView : ViewsInConnectionWebViewBase
    {
        /// <summary>
        /// The Lazy parses the light stylesheet once per instance, on the first call to GetStyling.
        /// </summary>
        private readonly Lazy<string> lightThemeComputedJson;
        private readonly WebUIHandler<AdapterDataModeling> modellingUIHandler;
        /// <summary>
        /// Each source is stored next to its token, so its state can be checked without touching
        /// the source. The dictionary is concurrent because Cancel arrives on the background read
        /// path while Done arrives through InvokeModifyCore.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<CancellationTokenSource, CancellationToken>> localCancellations
            = new ConcurrentDictionary<string, Tuple<CancellationTokenSource, CancellationToken>>();

        public event EventHandler<EventArgs<PreviewCalculator>> Preview;
        public event EventHandler<EventArgs<WebViewError>> Error;
        public event EventHandler<EventArgs<string>> ShowHelp;

        public CustomViewsInConnectionWebView(VirtualJoinViewsModel model)
            : base(model)
        {
            this.lightThemeComputedJson = new Lazy<string>(ComputeLightThemeJson);
            this.modellingUIHandler = model.CreateModelingWebUIHandler();
        }

        public override void Show()
        {
            InitializeDialog(Id, isPrompt: false);
        }

        public override void InitializePrompt(Guid promptViewId)
        {
            InitializeDialog(promptViewId, isPrompt: true);
        }

        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            // The styling call is appended before the init call, so the client applies it first.
            scriptBuilder.AppendFormat("Elteno.StyleManager.update({0});", GetStyling());

            var script = modellingUIHandler.GetScript(CancellationToken);
            var style = modellingUIHandler.GetStyleSheet(CancellationToken);
            // The parameters come from a modeling created from the current builder state, so the
            // client opens with the existing views.
            var parameters = modellingUIHandler.BuildParameters(Model.ModellingBuilder.CreateAdapterDataModeling(), CancellationToken);
            scriptBuilder.Append(Localization.FormatInvariant("Elteno.Data.Access.CustomViewsInConnection.init('{0}', {1}, {2}, {3});",
                Id,
                JsonSerializer.Serialize(script),
                JsonSerializer.Serialize(style),
                JsonSerializer.Serialize(parameters)));
        }

        /// <summary>
        /// The method is static because its output depends only on the light stylesheet text.
        /// </summary>
        static string ComputeLightThemeJson()
        {
            var lightSfx = StyleSheet.Parse(LightSfx.StyleSheetText);
            var htmlStyle = lightSfx.GenerateHtmlCssForDocument();
            return htmlStyle.ToJson();
        }

        #region Handling of Server Callbacks

        protected override void InvokeModifyCore(string method, string args)
        {
            switch (method)
            {
                case "ShowHelpTopic":
                    if (ShowHelp != null)
                    {
                        // args is passed on unchanged as the help topic.
                        ShowHelp(this, new EventArgs<string>(args));
                    }
                    break;

                case "Preview":
                    HandlePreview(args);
                    break;

                case "Done":
                    var response = new JsonBundle();
                    bool isDone = false;
                    try
                    {
                        // Creates the token for this id if "Cancel" has not registered one. A
                        // "Cancel" that arrives before this point registers an already cancelled
                        // entry.
                        var cancelableId = GetString("cancelableId", args);
                        var localToken = GetLocalCancellationToken(cancelableId);
                        if (localToken.IsCancellationRequested)
                        {
                            response["isCancelled"] = true;
                        }
                        else
                        {
                            response["isCancelled"] = false;
                            // Build receives the per-id token, so a Cancel for the same id can
                            // stop it, which ends in the CanceledException handler below.
                            var modeling = modellingUIHandler.Build(GetParameters(args), localToken);
                            Model.ModellingBuilder.SetCustomModeling(modeling);
                            isDone = true;
                        }
                    }
                    catch (DataAdapterException ex)
                    {
                        var errorBundle = new JsonBundle();
                        errorBundle["Message"] = ex.Error.GetShortDisplayMessage();
                        errorBundle["Details"] = ex.Error.GetErrorDetails();
                        response["error"] = errorBundle;
                    }
                    catch (CanceledException)
                    {
                        response["isCancelled"] = true;
                    }
                    // handleDone always runs. For example, a cancelled request sends
                    // {"isCancelled":true}, while an adapter error sends isCancelled false
                    // together with an error bundle.
                    Update(@"Elteno.Data.Access.CustomViewsInConnection.handleDone({0});", response.ToJson());
                    if (isDone)
                    {
                        // The dialog closes only after a successful build, and only after the
                        // client has received handleDone.
                        OnClose(WebViewResult.Ok);
                    }
                    break;

                case "Error":
                    if (Error != null)
                    {
                        // args is parsed only when the Error event has a subscriber.
                        var errorBundle = JsonBundle.Deserialize(args);
                        var result = new WebViewError(errorBundle.GetString("Title"), errorBundle.GetString("Message"), errorBundle.GetString("Details"));
                        Error(this, new EventArgs<WebViewError>(result));
                    }
                    break;

                case "Close":
                    OnClose(WebViewResult.Cancel);
                    break;

                default:
                    throw ExceptionHelper.Argument("Unknown action '{0}'.", method);
            }
        }

        private static string GetString(string param, string args)
        {
            // The parameter is read as an integer and returned as invariant-culture text. For
            // example, 42 becomes "42", and that text keys localCancellations.
            return JsonBundle.Deserialize(args).GetInt(param).ToString(CultureInfo.InvariantCulture);
        }

        protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
        {
            switch (method)
            {
                case "OnExecuteCallback":
                    var parameters = GetParameters(args);
                    // Callbacks use the view-wide CancellationToken, not a per-id one.
                    var result = modellingUIHandler.ExecuteCallback(parameters, CancellationToken);
                    if (result == null)
                    {
                        return null;
                    }
                    return result.AsReadResult();

                case "Cancel":
                    // The request is answered with null, and its only effect is the cancellation.
                    Cancel(GetString("cancelableId", args));
                    return null;

                default:
                    throw ExceptionHelper.Argument("Unknown action '{0}'.", method);
            }
        }

        protected override void OnClose(WebViewResult result)
        {
            // When the view-wide token is already cancelled, the method returns without cancelling
            // local sources and without calling base.OnClose.
            if (CancellationToken.IsCancellationRequested)
            {
                return;
            }
            // Each local source not yet cancelled is cancelled, so any Done build still running
            // stops before the dialog closes.
            foreach (var cts in localCancellations.Values)
            {
                if (!cts.Item2.IsCancellationRequested)
                {
                    cts.Item1.Cancel();
                }
            }            
            base.OnClose(result);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only sources that are not yet cancelled get cancelled and disposed here.
                foreach (var cts in localCancellations.Values)
                {
                    if (!cts.Item2.IsCancellationRequested)
                    {
                        cts.Item1.Cancel();
                        cts.Item1.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        private string GetStyling()
        {
            return this.lightThemeComputedJson.Value;
        }

        private void InitializeDialog(Guid webViewId, bool isPrompt)
        {
            var script = modellingUIHandler.GetScript(CancellationToken);
            var style = modellingUIHandler.GetStyleSheet(CancellationToken);
            var parameters = modellingUIHandler.BuildParameters(Model.ModellingBuilder.CreateAdapterDataModeling(), CancellationToken);
            Update(Localization.FormatInvariant("Elteno.Data.Access.CustomViewsInConnection.show('{0}', {1}, {2}, {3}, {4}, {5});",
                webViewId,
                JsonSerializer.Serialize(Title),
                JsonSerializer.Serialize(script),
                JsonSerializer.Serialize(style),
                JsonSerializer.Serialize(parameters),
                JsonSerializer.Serialize(isPrompt)
                ));
        }

        private void HandlePreview(string args)
        {
            // The delegate runs each time the calculator evaluates it. It rebuilds the modeling
            // from the same args and stores it on the model, so previewing also changes Model's
            // custom modeling. The first view's TableName selects the table schema. Adapter errors
            // are returned as the Right value and are not thrown.
            var previewCalculator = PreviewCalculator.Create(Model.ExecutionContext.GetService<IDataPropertyRegistry>(), (disposable, maxRowsRequested, propertyRegistry, token) =>
            {
                try
                {
                    var modeling = modellingUIHandler.Build(GetParameters(args), token);
                    // Cancellation is checked between building and storing, so a cancelled build
                    // never replaces the stored modeling.
                    token.ThrowIfCancellationRequested();
                    Model.ModellingBuilder.SetCustomModeling(modeling);
                    var viewModel = modeling.Views.First();
                    var tableSchema = modeling.AdapterDataSchema.DataSchema.Tables[viewModel.TableName];
                    return Model.CalculatePreview(tableSchema, true, disposable, maxRowsRequested, propertyRegistry, token);
                }
                catch (DataAdapterException ex)
                {
                    return Either<CxxViewResult, DataAdapterError>.CreateRight(ex.Error);
                }
            });

            // The handler is copied to a local, so an unsubscribe between the check and the call
            // cannot leave a null.
            var previewHandler = Preview;
            if (previewHandler != null)
            {
                // Send an unblock since we've handled the blocking request with a preview.
                Update("Elteno.Data.Access.CustomViewsInConnection.unblock();");
                previewHandler(this, new EventArgs<PreviewCalculator>(previewCalculator));
            }
            else 
            {
                // When no Preview handler is subscribed, a child PreviewWebView is opened instead.
                // Its updates are forwarded through this view, and when it closes it is disposed
                // and the client is unblocked.
                var dialog = new PreviewWebView(this, WebControlResources.ViewsInConnection_Preview, previewCalculator);
                dialog.Updated += (sender, e) =>
                {
                    Update(e.Value);
                };
                dialog.Closed += (sender, e) => 
                {
                    dialog.Dispose();
                    Update("Elteno.Data.Access.CustomViewsInConnection.unblock();");
                };
                dialog.Show();
            }
        }

        private IReadOnlyDictionary<string, string> GetParameters(string args)
        {
            // null args gives an empty dictionary.
            if (args == null) return new Dictionary<string, string>();
            var jsonBundle = JsonBundle.Deserialize(args);
            // A true needsCredentials merges the transient credentials into the bundle. Basic
            // credentials set username and password, and a token sets password to the token's
            // JSON.
            if (jsonBundle.TryGet("needsCredentials", out bool needsCredentialsBool) && needsCredentialsBool)
            {
                Model.TransientCredentials.Handle(
                    credentials => { jsonBundle["username"] = credentials.Username; jsonBundle["password"] = credentials.Password; },
                    token => jsonBundle["password"] = token.ToJson());
            }
            return jsonBundle.ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
        }

        private CancellationToken GetLocalCancellationToken(string id)
        {
            // The first call for an id creates a fresh source, and later calls return that same
            // token. No code in this class removes entries.
            return localCancellations.GetOrAdd(id, _ => 
            {
                var cts = new CancellationTokenSource();
                return Tuple.Create(cts, cts.Token);
            }).Item2;
        }

        private void Cancel(string id)
        {
            // An unknown id is registered and cancelled, and an already cancelled source is not signalled again.
            GetLocalCancellationToken(id);
            // The lookup finds the entry that the call above has just ensured.
            if (localCancellations.TryGetValue(id, out var ts))
            {
                if (!ts.Item2.IsCancellationRequested)
                {
                    ts.Item1.Cancel();
                }
            }           
        }
    }
}
