/*
 * Carries JavaScript evaluation requests and control-type names between the browser and renderer
 * processes as CEF process messages. On the browser side, AsyncEval stores a callback under a new
 * Guid and sends the script to the renderer. The renderer evaluates the script in the main frame
 * and replies with the same Guid, and the browser side then removes and runs the matching
 * callback. RegisterBrowser sends the control's type name to the renderer, which keeps it per
 * browser id and exposes it to pages through EltenoCef.getControlType. Eval wraps AsyncEval in a
 * blocking wait.
 */
using System;
using System.Collections.Concurrent;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal static class MessageBus
    {
        /// <summary>Key = browser Id</summary>
        private static readonly ConcurrentDictionary<int, ICefBrowserControl> browserControls =
            new ConcurrentDictionary<int, ICefBrowserControl>();

        /// <summary>Key = browser Id</summary>
        private static readonly ConcurrentDictionary<int, string> controlTypes = new ConcurrentDictionary<int, string>();

        // Key = guid
        private static readonly ConcurrentDictionary<Guid, Action<EvalResult>> evalCallbacks =
            new ConcurrentDictionary<Guid, Action<EvalResult>>();

        /// <summary>
        /// Both topics are matched against message names with ordinal equality, so the sending and
        /// receiving sides must use the same strings.
        /// </summary>
        private const string ControlTypeTopic = "control-type";
        private const string EvalTopic = "eval-javascript";

        public static void AsyncEval(
            CefBrowser browser, string scriptCode, Action<EvalResult> callback)
        {
            if (browser == null)
            {
                // Possible when browser is nulled during disposal.
                callback(new EvalResult(null, "No browser instance"));
                return;
            }

            // With neither a document nor a load in progress it fails at once, so no message is
            // sent and no callback is stored.
            if (!browser.HasDocument && !browser.IsLoading)
            {
                callback(new EvalResult(null, "No document and the browser is not loading"));
                return;
            }

            var callId = Guid.NewGuid();
            // The callback is stored before sending, so a reply cannot arrive before its callback
            // is registered.
            evalCallbacks[callId] = callback;
            var message = CefProcessMessage.Create(EvalTopic);
            // Slot 0 holds the call id and slot 1 the script; the renderer branch of
            // OnProcessMessageReceived reads the same positions.
            using (CefListValue argsList = message.Arguments)
            {
                // Associate the result with the request
                argsList.SetString(0, callId.ToString());

                // Eval params
                argsList.SetString(1, scriptCode);
            }

            SendProcessMessage(browser, CefProcessId.Renderer, message);
        }

        public static EvalResult Eval(CefBrowser browser, string scriptCode, int timeoutMs = 10000)
        {
            // Replies are handled on the browser UI thread, so blocking that thread here would
            // keep the callback from running, and the wait could only end by timing out.
            if (CefRuntime.CurrentlyOn(CefThreadId.UI))
                throw new InvalidOperationException("Cannot evaluate on the browser thread.");

            EvalResult returnValue = null;
            var waitHandle = new System.Threading.ManualResetEvent(false);

            // When AsyncEval fails early it calls the callback synchronously, so the handle is
            // already set and WaitOne returns at once.
            AsyncEval(browser, scriptCode, result =>
            {
                returnValue = result;
                waitHandle.Set();
            });

            // On timeout the callback stays in evalCallbacks; a reply that arrives later still
            // runs it, but its result is no longer returned.
            return waitHandle.WaitOne(timeoutMs) ? returnValue : new EvalResult(null, "Eval timed out");
        }

        /// <summary>
        /// Runs in the renderer for each new V8 context, so every page load gets a fresh EltenoCef
        /// object.
        /// </summary>
        public static void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            // The code below will add a "EltenoCef" object like this:
            //
            // EltenoCef.getControlType();

            CefV8Value globalObj = context.GetGlobal();
            var eltenoObj = CefV8Value.CreateObject(null, null);
            globalObj.SetValue("EltenoCef", eltenoObj, CefV8PropertyAttribute.None);

            // The handler keeps the browser rather than the type name, so getControlType reads
            // controlTypes at call time and sees a name that arrived after the context was
            // created.
            var handler = new V8FunctionHandler(browser);

            // -- getControlType --
            var getControlTypeFunc = CefV8Value.CreateFunction(
                V8FunctionHandler.GetControlTypeMethod, handler);

            eltenoObj.SetValue(V8FunctionHandler.GetControlTypeMethod, getControlTypeFunc, CefV8PropertyAttribute.None);
        }

        public static bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            // Handle messages from the renderer process, run on the main UI thread of the browser process.
            if (sourceProcess == CefProcessId.Renderer)
            {
                if (EvalTopic.Equals(message.Name, StringComparison.Ordinal))
                {
                    using (CefListValue argsList = message.Arguments)
                    {
                        // Associate both the request and the result.
                        var callId = Guid.Parse(argsList.GetString(0));
                        string value = argsList.GetString(1);
                        string error = argsList.GetString(2);

                        Action<EvalResult> callback;
                        // TryRemove runs each callback at most once; a reply with an unknown or
                        // already used id is dropped but still reported as handled.
                        if (evalCallbacks.TryRemove(callId, out callback))
                            callback(new EvalResult(value, error));
                    }

                    return true;
                }
            }

            // Handle messages from the browser process.
            if (sourceProcess == CefProcessId.Browser)
            {
                if (EvalTopic.Equals(message.Name, StringComparison.Ordinal))
                {
                    string callId;
                    string scriptCode;
                    using (CefListValue argsList = message.Arguments)
                    {
                        callId = argsList.GetString(0);
                        scriptCode = argsList.GetString(1);
                    }

                    string returnValue = null;
                    string error = null;

                    using (CefFrame frame = browser.GetMainFrame())
                    {
                        CefV8Value retval;
                        CefV8Exception exception;
                        // On success the result is converted with GetStringValue; otherwise the
                        // exception message becomes the error and the value stays null.
                        if (frame.V8Context.TryEval(scriptCode, null, 0, out retval, out exception))
                            returnValue = retval.GetStringValue();
                        else
                            error = exception.Message;
                    }

                    var responseMessage = CefProcessMessage.Create(EvalTopic);
                    using (CefListValue responseArgs = responseMessage.Arguments)
                    {
                        // Slots 0 to 2 hold the call id, value and error, matching the
                        // browser-side reader; the id string is echoed unchanged so Guid.Parse can
                        // recover it there.
                        responseArgs.SetString(0, callId);
                        responseArgs.SetString(1, returnValue);
                        responseArgs.SetString(2, error);
                    }

                    SendProcessMessage(browser, CefProcessId.Browser, responseMessage);
                    return true;
                }

                if (ControlTypeTopic.Equals(message.Name, StringComparison.Ordinal))
                {
                    string controlType;
                    using (CefListValue argsList = message.Arguments)
                        controlType = argsList.GetString(0);

                    // This overwrites any earlier name for the same browser id, so the latest
                    // registration wins.
                    controlTypes[browser.Identifier] = controlType;
                    return true;
                }
            }

            return false;
        }

        public static void RegisterBrowser(CefBrowser browser, ICefBrowserControl control)
        {
            // Registering the same browser id twice throws, so UnregisterBrowser must run before
            // an id can be registered again.
            if (browserControls.ContainsKey(browser.Identifier))
                throw new InvalidOperationException("Browser already registered.");

            browserControls[browser.Identifier] = control;
            var message = CefProcessMessage.Create(ControlTypeTopic);
            using (CefListValue argsList = message.Arguments)
                argsList.SetString(0, control.GetType().FullName);

            // The renderer stores this name under the browser id when the control-type branch of
            // OnProcessMessageReceived receives it.
            SendProcessMessage(browser, CefProcessId.Renderer, message);
        }

        public static void UnregisterBrowser(CefBrowser browser)
        {
            ICefBrowserControl control;
            // Both removals ignore missing ids, so unregistering an unknown or already removed
            // browser does nothing.
            browserControls.TryRemove(browser.Identifier, out control);
            string controlType;
            controlTypes.TryRemove(browser.Identifier, out controlType);
        }

        private static void SendProcessMessage(CefBrowser browser, CefProcessId target, CefProcessMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // The message is disposed after sending, so each caller builds a fresh message and
            // must not use it afterwards; every message goes through the main frame.
            using (message)
            {
                using (CefFrame frame = browser.GetMainFrame())
                    frame.SendProcessMessage(target, message);
            }
        }

        private class V8FunctionHandler : CefV8Handler
        {
            public const string GetControlTypeMethod = "getControlType";
            private readonly CefBrowser browser;

            public V8FunctionHandler(CefBrowser browser)
            {
                this.browser = browser;
            }

            protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments,
                out CefV8Value returnValue, out string exception)
            {
                exception = null;
                if (GetControlTypeMethod.Equals(name, StringComparison.Ordinal))
                {
                    string controlType;
                    if (controlTypes.TryGetValue(browser.Identifier, out controlType))
                    {
                        returnValue = CefV8Value.CreateString(controlType);
                        return true;
                    }

                    // The string may not be available yet, so we return an empty string instead of null.
                    returnValue = CefV8Value.CreateString(string.Empty);
                    return true;
                }

                // Any other function name yields undefined and false, which tells CEF the call was
                // not handled.
                returnValue = CefV8Value.CreateUndefined();
                return false;
            }
        }
    }
}
