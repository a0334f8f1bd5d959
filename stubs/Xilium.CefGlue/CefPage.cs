// A stand-in for the web client's page in an off-screen browser (the export renderer's page),
// written from its callers: the page that the client's WebServer writes, ExportRendererView,
// ExportRenderer, CefHtmlRenderer and CefOffScreenBrowser with its handshake script. The web
// client's scripts are not in this repository and there is no Chromium, so this plays the page's
// renderer: a load fetches the page and runs its inline scripts (a script with src, the web
// client's bundle, is stood in for by the small runtime below), which answers the calls those
// scripts and the export renderer make: Elteno's setup calls, the export renderer's initialize
// and initializeSheet (read back as "initialized" and "idle" through /AjaxService.asmx/Read, as
// the page posts its reads), jQuery's ready, and a document body of positioned boxes, which the
// browser paints over a blank white page (the handshake's strips). It draws no sheet content.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Xilium.CefGlue
{
    internal sealed class CefPage : CefV8Handler
    {
        private const string Runtime = @"
var window = this;
window.addEventListener = function () {};
var document = {
  body: {
    childNodes: [],
    appendChild: function (node) { node.parentNode = this; this.childNodes.push(node); cefPage.paint(document.boxes()); return node; },
    removeChild: function (node) { var i = this.childNodes.indexOf(node); if (i >= 0) this.childNodes.splice(i, 1); node.parentNode = null; cefPage.paint(document.boxes()); return node; }
  },
  createElement: function (tagName) { return { tagName: String(tagName).toUpperCase(), style: {} }; },
  boxes: function () {
    return this.body.childNodes.map(function (node) {
      var s = node.style;
      return [parseFloat(s.left) || 0, parseFloat(s.top) || 0, parseFloat(s.width) || 0, parseFloat(s.height) || 0, s.background || s.backgroundColor || ''].join(',');
    }).join(';');
  }
};
// jQuery: ready runs at once (the page is there); a selection takes the calls the page makes.
function $(selector) {
  if (typeof selector === 'function') return selector();
  var selection = { width: function () { return selection; }, height: function () { return selection; }, trigger: function () { return selection; } };
  return selection;
}
function read(viewId, method, args) {
  cefPage.post('/AjaxService.asmx/Read', JSON.stringify({ viewId: viewId, method: method, args: args }));
}
var Elteno = {
  PROFESSIONAL: 'professional',
  setClientType: function () {},
  enableDebugging: function () {},
  registerNameSpace: function (name, value) {
    var parts = name.split('.'), target = Elteno;
    for (var i = 0; i < parts.length - 1; i++) target = target[parts[i]] = target[parts[i]] || {};
    target[parts[parts.length - 1]] = value;
  },
  FormsIntegration: { initialize: function () {} },
  Picker: { enableScreenColorPicker: function () {} },
  StyleManager: { update: function () {} },
  Busy: { idle: function () { return true; } },
  Export: {
    Renderer: {
      initialize: function (viewId, generation) { read(viewId, 'initialized', JSON.stringify(generation)); },
      initializeSheet: function (viewId, settings) { read(viewId, 'idle', null); }
    }
  }
};
";

        private static readonly Regex InlineScript = new Regex(@"<script(?<attributes>[^>]*)>(?<code>.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        private readonly CefBrowser browser;
        private readonly Uri url;

        private CefPage(CefBrowser browser, Uri url)
        {
            this.browser = browser;
            this.url = url;
        }

        /// <summary>Runs on the renderer thread: fetches the page and runs its scripts in the context.</summary>
        internal static void Load(CefBrowser browser, CefV8Context context, string targetUrl)
        {
            var page = new CefPage(browser, new Uri(targetUrl));
            var pageObject = CefV8Value.CreateObject();
            pageObject.SetValue("paint", CefV8Value.CreateFunction("paint", page), CefV8PropertyAttribute.None);
            pageObject.SetValue("post", CefV8Value.CreateFunction("post", page), CefV8PropertyAttribute.None);
            context.GetGlobal().SetValue("cefPage", pageObject, CefV8PropertyAttribute.None);

            string html;
            try
            {
                var request = WebRequest.CreateHttp(page.url);
                request.Timeout = 10000;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    html = reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                page.Console(ex.Message);
                return;
            }

            page.Run(context, Runtime);
            foreach (Match script in InlineScript.Matches(html))
            {
                if (script.Groups["attributes"].Value.IndexOf("src=", StringComparison.OrdinalIgnoreCase) < 0)
                    page.Run(context, script.Groups["code"].Value);
            }
        }

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = CefV8Value.CreateUndefined();
            exception = null;
            if (name == "paint")
            {
                browser.SetBoxes(ParseBoxes(arguments[0].GetStringValue()));
                CefRuntime.PostToUi(browser.Paint);
                return true;
            }
            if (name == "post")
            {
                var target = new Uri(url, arguments[0].GetStringValue());
                var body = Encoding.UTF8.GetBytes(arguments[1].GetStringValue());
                // Posted without waiting, as the page's requests are.
                ThreadPool.QueueUserWorkItem(_ => Post(target, body));
                return true;
            }
            return false;
        }

        private void Post(Uri target, byte[] body)
        {
            try
            {
                var request = WebRequest.CreateHttp(target);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 60000;
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                request.GetResponse().Dispose();
            }
            catch (WebException ex)
            {
                Console(target + ": " + ex.Message);
            }
        }

        private void Run(CefV8Context context, string code)
        {
            if (!context.TryEval(code, url.ToString(), 1, out _, out var exception))
                Console(exception.Message);
        }

        private void Console(string message)
        {
            var displayHandler = browser.Client?.InvokeGetDisplayHandler();
            CefRuntime.PostToUi(() => displayHandler?.InvokeOnConsoleMessage(browser, CefLogSeverity.Error, message, url.ToString(), 0));
        }

        /// <summary>"left,top,width,height,#RRGGBB" boxes in CSS pixels, separated by ';'.</summary>
        private static List<CefPageBox> ParseBoxes(string text)
        {
            var boxes = new List<CefPageBox>();
            foreach (var box in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = box.Split(',');
                string color = parts[4].Trim();
                if (color.Length != 7 || color[0] != '#' || !int.TryParse(color.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
                    continue;
                boxes.Add(new CefPageBox(Parse(parts[0]), Parse(parts[1]), Parse(parts[2]), Parse(parts[3]), rgb));
            }
            return boxes;
        }

        private static double Parse(string value) => double.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>A box of the page in CSS pixels with its colour as 0xRRGGBB.</summary>
    internal struct CefPageBox
    {
        public CefPageBox(double left, double top, double width, double height, int rgb)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            Rgb = rgb;
        }

        public double Left { get; }
        public double Top { get; }
        public double Width { get; }
        public double Height { get; }
        public int Rgb { get; }
    }
}
