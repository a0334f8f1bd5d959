// A stand-in for the V8 classes of Xilium.CefGlue (context, values, handlers, exceptions), written
// from their callers in Elteno.Dxp.Cef (MessageBus). A context evaluates scripts with the Jint
// JavaScript interpreter and keeps their state between evaluations, as a page does: there is no
// DOM (CefPage gives an off-screen page the little it needs), but the values a render-process
// handler puts on the global object (objects, strings, native functions) are there for the script.
using System;
using System.Collections.Generic;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace Xilium.CefGlue
{
    public sealed class CefV8Exception
    {
        internal CefV8Exception(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public abstract class CefV8Handler
    {
        protected abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);

        internal bool InvokeExecute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
            => Execute(name, obj, arguments, out returnValue, out exception);
    }

    public sealed class CefV8Value : IDisposable
    {
        private enum Kind { Undefined, String, Object, Function }

        private readonly Kind kind;
        private readonly string stringValue;
        private readonly string functionName;
        private readonly CefV8Handler handler;
        private readonly Dictionary<string, CefV8Value> properties = new Dictionary<string, CefV8Value>();

        private CefV8Value(Kind kind, string stringValue = null, string functionName = null, CefV8Handler handler = null)
        {
            this.kind = kind;
            this.stringValue = stringValue;
            this.functionName = functionName;
            this.handler = handler;
        }

        public static CefV8Value CreateString(string value) => new CefV8Value(Kind.String, value ?? string.Empty);

        public static CefV8Value CreateUndefined() => new CefV8Value(Kind.Undefined);

        /// <summary>
        /// Accessor and interceptor are ignored here, unlike CEF, which routes property reads and
        /// writes through them.
        /// </summary>
        public static CefV8Value CreateObject(object accessor = null, object interceptor = null) => new CefV8Value(Kind.Object);

        public static CefV8Value CreateFunction(string name, CefV8Handler handler) => new CefV8Value(Kind.Function, null, name, handler);

        public string GetStringValue() => kind == Kind.String ? stringValue : string.Empty;

        /// <summary>
        /// The attribute is ignored, so ReadOnly, DontEnum and DontDelete have no effect in this
        /// stub, unlike CEF.
        /// </summary>
        public bool SetValue(string key, CefV8Value value, CefV8PropertyAttribute attribute)
        {
            if (kind != Kind.Object && kind != Kind.Function)
                return false;
            lock (properties)
                properties[key] = value;
            return true;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Every value other than undefined or null becomes a string here (a script result of 42
        /// comes back as "42"), and null comes back as undefined; CEF keeps numbers, booleans, null
        /// and objects as their own kinds.
        /// </summary>
        internal static CefV8Value FromJs(JsValue value)
        {
            if (value == null || value.IsUndefined() || value.IsNull())
                return CreateUndefined();
            if (value.IsString())
                return CreateString(value.AsString());
            return CreateString(TypeConverter.ToString(value));
        }

        internal JsValue ToJs(Engine engine)
        {
            switch (kind)
            {
                case Kind.String:
                    return new JsString(stringValue);
                case Kind.Function:
                    return new ClrFunction(engine, functionName, (thisObj, args) =>
                    {
                        var arguments = Array.ConvertAll(args, FromJs);
                        if (!handler.InvokeExecute(functionName, this, arguments, out var returnValue, out var exception))
                            throw new JavaScriptException("Function " + functionName + " is not handled.");
                        if (exception != null)
                            throw new JavaScriptException(exception);
                        return returnValue != null ? returnValue.ToJs(engine) : JsValue.Undefined;
                    });
                case Kind.Object:
                    var obj = new JsObject(engine);
                    lock (properties)
                    {
                        foreach (var property in properties)
                            obj.Set(property.Key, property.Value.ToJs(engine));
                    }
                    return obj;
                default:
                    return JsValue.Undefined;
            }
        }

        internal IEnumerable<KeyValuePair<string, CefV8Value>> Properties
        {
            get
            {
                lock (properties)
                    return new List<KeyValuePair<string, CefV8Value>>(properties);
            }
        }
    }

    /// <summary>The script context of one page load in a frame.</summary>
    public sealed class CefV8Context : IDisposable
    {
        private readonly CefV8Value global = CefV8Value.CreateObject(null, null);
        private readonly HashSet<string> globalsSet = new HashSet<string>();
        private Engine engine;

        public CefV8Value GetGlobal() => global;

        /// <summary>
        /// scriptUrl and line are ignored, so a failed script's exception carries no source
        /// position, unlike CEF's.
        /// </summary>
        public bool TryEval(string code, string scriptUrl, int line, out CefV8Value returnValue, out CefV8Exception exception)
        {
            lock (globalsSet)
                return TryEvalCore(code, out returnValue, out exception);
        }

        private bool TryEvalCore(string code, out CefV8Value returnValue, out CefV8Exception exception)
        {
            try
            {
                if (engine == null)
                    engine = new Engine(options => options.TimeoutInterval(TimeSpan.FromSeconds(10)));
                // Values put on the global object since the last evaluation join the script's globals.
                foreach (var property in global.Properties)
                {
                    // A key that was already pushed is never pushed again, so replacing a global's
                    // value after the first evaluation goes unseen by scripts, unlike CEF, where
                    // setting a global property takes effect at once.
                    if (globalsSet.Add(property.Key))
                        engine.SetValue(property.Key, property.Value.ToJs(engine));
                }
                var result = engine.Evaluate(code ?? string.Empty);
                returnValue = CefV8Value.FromJs(result);
                exception = null;
                return true;
            }
            catch (Exception ex) when (ex is JavaScriptException || ex is Acornima.ParseErrorException || ex is JintException)
            {
                returnValue = null;
                exception = new CefV8Exception(ex.Message);
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
