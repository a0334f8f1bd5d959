/*
 * Runs a local HTTP server on localhost ports for in-application web views. It serves each view's
 * generated index page and images, bundled script and style packages, files under a web root, mod
 * content, short-lived attachments and custom view content, and it accepts JSON AJAX calls and
 * multipart uploads. One long-running job on a private worker pool takes requests from a single
 * HttpListener and passes them first to the mesh proxy, then by HTTP method to the GET and POST
 * handlers. Slow work such as reads and images is queued on the same pool and answered later from
 * a worker thread, and replies are written through the Respond overloads, which may gzip the body.
 * Initialize must run before mod content is served, and Dispose stops the pool and aborts the
 * listener so the request loop ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// Used internal in the application to customize visualizations with a Web view.
    /// </summary>
    /// <seealso cref="Elteno.Dxp.Internal.IDisposableService" />
    /// <threadsafety static="true" instance="false"/>
    internal sealed class WebServer : IDisposableService
    {
        /// <summary>
        /// AJAX endpoint paths. TryHandlePostJsonRequest compares them with the whole absolute
        /// path, ignoring case, so a path with an extra segment or a trailing slash does not match.
        /// </summary>
        private const string AjaxService = "/AjaxService.asmx";
        private const string AjaxServiceFormatDate = "/AjaxService.asmx/FormatDate";
        private const string AjaxServiceModify = "/AjaxService.asmx/Modify";
        private const string AjaxServiceParseDate = "/AjaxService.asmx/ParseDate";
        private const string AjaxServiceRead = "/AjaxService.asmx/Read";
        private const uint AttachmentCleanupIntervalMs = 10000u;
        private const string BaseUrlFormat = "http://localhost:{0}/";
        /// <summary>
        /// Last segment of view image URLs. TryHandleGetRequest accepts any path that ends in it,
        /// ignoring case, as long as a valid view id is also present.
        /// </summary>
        private const string GetImage = "GetImage.ashx";
        /// <summary>
        /// A response body must be longer than this many bytes before Respond tries gzip. Bodies of
        /// 1400 bytes or fewer are always sent unchanged.
        /// </summary>
        private const long MinLength = 1400L;
        /// <summary>
        /// Values of the package query key. DefaultRenderer writes them into the page and
        /// TryHandleGetRequest matches them in its switch, so a renamed value must change in both
        /// places.
        /// </summary>
        private const string PackageDefaultThemeStylesheet = "defaultTheme";
        private const string PackageJavaScript = "js";
        private const string PackageStylesheet = "css";
        /// <summary>
        /// Query string keys. The attachment and view values hold GUIDs, the image value holds the
        /// key passed to the view's GetImageData, and the package value selects a bundled resource.
        /// </summary>
        private const string QueryStringAttachment = "attachment";
        private const string QueryStringImage = "image";
        private const string QueryStringPackage = "package";
        private const string QueryStringView = "view";

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(WebServer));
        /// <summary>
        /// Content types that Respond never gzips. The set compares case-insensitively.
        /// </summary>
        private static readonly HashSet<string> nonCompressibleMimeTypes = new HashSet<string>(new string[] { "image/png", }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// First path segments that TryProxyRequest forwards to a mesh server. Requests with any
        /// other first segment are served locally.
        /// </summary>
        private static readonly string[] proxyMeshPaths = new string[] { "tsc-ws", "tsc", "synergy-modules", "synergy" };

        /// <summary>
        /// Pending attachments by id. CreateAttachment adds them, and they are removed on first
        /// fetch in TryGetAttachment or by the cleanup timer once expired. The listener, timer and
        /// worker threads all touch it, which is why a concurrent dictionary is used.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Attachment> attachments = new ConcurrentDictionary<Guid, Attachment>();
        /// <summary>
        /// Folder of locally built css and js bundles. It is set only when running from a source
        /// checkout, and it is read only when the web server debug toggle is on.
        /// </summary>
        private readonly string bundleRootForDebug = null;
        private readonly HttpListener httpListener;
        /// <summary>
        /// Bound listener prefixes, one per port that bound, and never empty once the constructor
        /// returns. The list also serves as the lock object for the round robin in
        /// GetNextHttpListenerPrefix.
        /// </summary>
        private readonly IReadOnlyList<Uri> prefixes;
        private readonly WebServerThreadPool threadPool;
        private readonly UploadFileManager uploadFileManager;
        private readonly string webRoot;
        private readonly WebViewRegistry webViewRegistry;
        private readonly WebViewResources webViewResources;
        /// <summary>
        /// Volatile so that the request loop on a worker thread sees the flag that Dispose sets on
        /// another thread.
        /// </summary>
        private volatile bool disposed;
        /// <summary>
        /// Null until Initialize runs. While it is null, TryHandleModContent declines every
        /// request.
        /// </summary>
        private ModContentService modContentService;
        /// <summary>
        /// Index of the prefix the next URL will use. It is kept between 0 and prefixes.Count minus
        /// one, under the prefixes lock.
        /// </summary>
        private int nextPrefixIndex;
        private readonly WebViewDecoupling webViewDecoupling;
        /// <summary>
        /// Mesh origin used when a proxied request carries no X-Mesh-Server header.
        /// SetCloudResourceServer sets it and also registers it in meshServers.
        /// </summary>
        private Uri staticCloudResourceFallback;
        /// <summary>
        /// Allowed mesh origins, stored without trailing slashes and used as a case-insensitive
        /// set. Only the keys are read; the bool value is always true.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> meshServers = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Builds a per-view URL generator whose image URLs come from GetImageUrl. It needs no
        /// server instance because those URLs are relative.
        /// </summary>
        private static readonly UrlGeneratorFactory Generator = (Guid viewId) => new UrlGenerator(key => GetImageUrl(viewId, key));
        public static UrlGeneratorFactory UrlGeneratorFactory { get { return Generator; } }

        public WebServer(WebViewRegistry webViewRegistry, WebViewResources webViewResources, ModulesService modulesService, UploadFileManager uploadFileManager)
        {
            Robustness.ValidateArgumentNotNull(nameof(webViewRegistry), webViewRegistry);
            Robustness.ValidateArgumentNotNull(nameof(webViewResources), webViewResources);

            this.webViewRegistry = webViewRegistry;
            this.webViewResources = webViewResources;
            this.uploadFileManager = uploadFileManager;
            // The web root is resolved first, so a missing root throws before any port is bound or
            // thread started. This call also yields the debug bundle folder.
            this.webRoot = GetWebRootPath(modulesService, out this.bundleRootForDebug);

            // A count below 1 means one port per processor. For example, with 8 processors and a
            // start of 8000, ports are tried from 8000 upward until 8 have bound.
            int PortAllocationCount = Properties.Settings.Default.WebServerPortAllocationCount;
            if(PortAllocationCount < 1)
            {
                PortAllocationCount = Environment.ProcessorCount;
            }

            // Negative range settings fall back to 8000 for the start and 65535 for the end.
            int PortRangeFrom = Properties.Settings.Default.WebServerPortFrom;
            if(PortRangeFrom < 0)
            {
                PortRangeFrom = 8000;
            }

            int PortRangeTo = Properties.Settings.Default.WebServerPortTo;
            if(PortRangeTo < 0)
            {
                PortRangeTo = 65535;
            }

            // The upper end is never below the configured start setting.
            PortRangeTo = Math.Max(Properties.Settings.Default.WebServerPortFrom, PortRangeTo);

            // This is only a warning. CreateHttpListener still binds as many ports as the range
            // allows, and it fails only if none bind.
            if(PortAllocationCount > (PortRangeTo - PortRangeFrom + 1))
            {
                Logger.WarnFormat("The configured port allocation count ({0}) cannot be allocated within the range ({1}-{2}).", PortAllocationCount, PortRangeFrom, PortRangeTo);
            }

            // Starts the listener and binds the ports. It throws if the listener cannot start or
            // if no port in the range is free.
            this.prefixes = CreateHttpListener(PortRangeFrom, PortRangeTo, PortAllocationCount, out this.httpListener);

            // Two threads per processor, capped at 20: 4 processors give 8 threads. One thread is
            // taken for good by HandleIncomingRequests, so the others serve queued responses.
            this.threadPool = new WebServerThreadPool(Math.Min(20, Environment.ProcessorCount * 2));
            // The accept loop runs as a pool job and returns only after Dispose. It is queued
            // after the listener has started, because it calls GetContext at once.
            this.threadPool.EnqueueWork(this.HandleIncomingRequests);

            // WebViewDecoupling runs its work as long-running tasks outside the server's own pool.
            // Read and PollResults in the JSON handler go through it.
            this.webViewDecoupling = WebViewDecoupling.Create((System.Action work) =>
                Task.Factory.StartNew(
                    work,
                    TaskCreationOptions.LongRunning));

            // Forwards view unregistration to the decoupling. Dispose removes this same handler.
            this.webViewRegistry.WebViewUnregistered += this.webViewDecoupling.OnWebViewUnregistered;
        }

        /// <summary>
        /// Returns an url that should be used by the <see cref="IWebView"/> to get images.
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Uri GetImageUrl(Guid viewId, string key)
        {
            // Returns a relative URL of the form GetImage.ashx?view=<id>&image=<key>. The browser
            // resolves it against the page URL, so the request reaches the same prefix as the
            // page.
            return new Uri(Localization.FormatInvariant("{0}?{1}={2}&{3}={4}", GetImage, QueryStringView, viewId, QueryStringImage, key), UriKind.Relative);
        }

        public Uri CreateAttachment(Guid id, Func<Stream> getData, string contentType, uint timeoutMs = 60000)
        {
            // A new attachment with an existing id replaces the old one. The returned absolute URI
            // uses the next listener prefix, and the attachment expires timeoutMs after this call,
            // one minute by default.
            var attachment = new Attachment(id, getData, contentType, timeoutMs);
            this.attachments[id] = attachment;
            return attachment.GetUri(this);
        }

        public void Dispose()
        {
            // The flag makes later calls do nothing. It is set before the listener is aborted, so
            // the accept loop treats the resulting exception as a shutdown rather than a failure.
            if (!this.disposed)
            {
                this.disposed = true;
                // Once the pool quits, queued responses that have not started are dropped. Work
                // already running finishes on its background thread.
                this.threadPool.Dispose();
                // Abort makes the blocked GetContext call throw, which ends
                // HandleIncomingRequests.
                this.httpListener.Abort();
                this.webViewRegistry.WebViewUnregistered -= this.webViewDecoupling.OnWebViewUnregistered;
            }
        }

        public Uri GetUrl(IWebView view)
        {
            // Absolute URL of the view's index page. Successive calls cycle through the bound
            // ports, which spreads views over them.
            return new Uri(Localization.FormatInvariant("{0}?{1}={2}", this.GetNextHttpListenerPrefix(), QueryStringView, view.Id));
        }

        public void Initialize(ModContentService modContentService)
        {
            // Throws on null. Until this runs, mod content requests fall through to the other GET
            // handlers.
            this.modContentService = Robustness.ValidateNotNull(modContentService);
        }

        public void SetCloudResourceServer(Uri uri)
        {
            // Passing null clears the fallback but leaves mesh servers added earlier allowed.
            this.staticCloudResourceFallback = uri;
            this.AddMeshServer(uri?.ToString());
        }

        /// <summary>
        /// Lets requests to the mesh proxy folders name <paramref name="uri"/> in their X-Mesh-Server header.
        /// </summary>
        public void AddMeshServer(string uri)
        {
            if (uri != null)
            {
                // Trailing slashes are trimmed so that the same origin written with or without one
                // maps to a single entry, matching the trimmed lookup in TryProxyRequest.
                this.meshServers[uri.TrimEnd('/')] = true;
            }
        }

        /// <summary>
        /// Reads a text file into a memory stream as UTF-8 without a byte order mark, whatever
        /// encoding the file's own mark declares. The stream is returned positioned at the start.
        /// </summary>
        private static MemoryStream ReadFile(string filePath)
        {
            var mem = new ChunkedMemoryStream();
            // The writer leaves the stream open (its last argument is true), so disposing the
            // writer flushes its buffered characters into mem without closing mem.
            using (var writer = new StreamWriter(mem, new UTF8Encoding(false), ChunkedMemoryStream.DefaultBlockSize, true))
            using (var reader = new StreamReader(filePath, Encoding.UTF8, true))
            {
                const int bufferSize = 4096;
                char[] buffer = new char[Encoding.UTF8.GetMaxCharCount(bufferSize)];
                int read;
                // The loop ends after a read of zero chars. The final Write of zero chars adds
                // nothing.
                do
                {
                    read = reader.ReadBlock(buffer, 0, buffer.Length);
                    writer.Write(buffer, 0, read);
                } while (read > 0);
            }

            // Rewound so that Respond reads it from the start.
            mem.Position = 0;
            return mem;
        }

        /// <summary>
        /// Builds the opening and closing div markup that nests the view's content inside its box
        /// and all of the box's ancestors. The innermost div, which carries the view id and pixel
        /// size, is added first, CreateOpenDivForBox appends the ancestors outward, and the list is
        /// then reversed so the outermost div opens first. For a box with parent P and grandparent
        /// G, the opening text is G's div, then P's, then the box's, and the closing text is three
        /// closing tags.
        /// </summary>
        private static Pair<string, string> CreateContainmentDivsForBoxStructure(Visuals.Styles.Box box, IWebView view)
        {
            List<string> childrenResult;
            string closingResult;
            List<string> openDivs = new List<string>();
            openDivs.Add(Localization.FormatInvariant("<div class=\"{0}\" viewId=\"{1}\" style=\"width:{2}px;height:{3}px;overflow:hidden;\">", box.GetHtmlCssClassesString(), view.Id, view.Size.Width, view.Size.Height));
            childrenResult = openDivs;
            childrenResult = CreateOpenDivForBox(childrenResult, box.Parent);
            childrenResult.Reverse();
            string beginResult = string.Join(string.Empty, childrenResult);

            // One closing tag per opened div, so the opening and closing markup always balance.
            closingResult = string.Join(string.Empty, childrenResult.Select(x => @"</div>"));

            return new Pair<string, string>(beginResult, closingResult);
        }

        /// <summary>
        /// Starts one HttpListener and adds a localhost prefix per port, walking up from fromPort
        /// until numberOfPorts prefixes are added or toPort is passed. Ports that fail are skipped
        /// and logged together at debug level. It returns the added prefixes and throws if the
        /// listener cannot start or no prefix was added. For example, a range of 8000 to 8010
        /// asking for 3 ports, with 8001 taken, gives 8000, 8002 and 8003.
        /// </summary>
        [DebuggerStepThrough]
        private static IReadOnlyList<Uri> CreateHttpListener(int fromPort, int toPort, int numberOfPorts, out HttpListener httpListener)
        {
            Logger.InfoFormat("Local web server initializing. Attempting to bind to {0} ports in the range {1}-{2}.", numberOfPorts, fromPort, toPort);
            List<Uri> prefix = new List<Uri>();
            try
            {
                httpListener = new HttpListener();

                // Added to avoid an unhelpful message kept in the exception stack trace, which prints a line to the console causing minor confusion:
                // "Error occurred when trying to write to response stream. Close could not be completed: The specified network name is no longer available."
                // Note: This configuration setting was added in .NET 4.5.
                httpListener.IgnoreWriteExceptions = true;

                // The listener is started before any prefix is added. A taken port therefore
                // surfaces as an exception from that port's Add inside the loop below.
                httpListener.Start();
            }
            catch (HttpListenerException e)
            {
                Logger.Error("Failed to start HttpListener.", e);
                throw;
            }

            List<Tuple<int, Exception>> failedPorts = new List<Tuple<int, Exception>>();
            // Stops as soon as enough prefixes have bound or the range is used up.
            for (int port = fromPort; port <= toPort && prefix.Count < numberOfPorts; port++)
            {
                string urlPrefix = StringExtensionMethods.Printf(BaseUrlFormat, port);
                try
                {
                    httpListener.Prefixes.Add(urlPrefix);
                    prefix.Add(new Uri(urlPrefix));
                }
                catch (Exception e) when (e is HttpListenerException || e is System.Net.Sockets.SocketException)
                {
                    // Mono reports a port that is taken with a SocketException and keeps the prefix in
                    // the listener's list, where closing the listener would bind the port again and
                    // fail. Remove drops it from the list before it tries that once more.
                    try
                    {
                        httpListener.Prefixes.Remove(urlPrefix);
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                    }
                    // Kept only for the log message, to which only the first failure's exception
                    // is attached.
                    failedPorts.Add(new Tuple<int, Exception>(port, e));
                }
            }

            if (failedPorts.Count > 0)
            {
                string portList = string.Join(", ", failedPorts.Select(t => t.Item1.ToString(CultureInfo.InvariantCulture)).ToArray());
                string message = StringExtensionMethods.Printf("The following ports were not available: {0}", portList);
                Logger.Debug(message, failedPorts.First().Item2);
            }

            // At least one port must bind. Otherwise this exception reaches the constructor.
            if (prefix.Count == 0)
            {
                string message = StringExtensionMethods.Printf("Failed to create HttpListener. No available ports between {0}-{1}.", fromPort, toPort);
                var exception = ExceptionHelper.InvalidOperation(message);
                Logger.Error(message, exception);
                throw exception;
            }

            Logger.InfoFormat("Local web server initialized successfully and listening to prefixes: {0}", string.Join(", ", prefix.Select(u => u.ToString())));

            // Returned read-only so callers cannot change the list that GetNextHttpListenerPrefix
            // indexes into.
            return prefix.AsReadOnly();
        }

        /// <summary>
        /// Appends a div with no border, padding or margin for the box, then for each ancestor,
        /// recursing until the parent is null. Returns the same list it was given.
        /// </summary>
        private static List<string> CreateOpenDivForBox(List<string> childrenResult, Visuals.Styles.Box box)
        {
            if (box == null)
            {
                return childrenResult;
            }

            childrenResult.Add(Localization.FormatInvariant("<div class=\"{0}\" style=\"{1}\">", box.GetHtmlCssClassesString(), @"border-width: 0; padding: 0; margin: 0;"));
            return CreateOpenDivForBox(childrenResult, box.Parent);
        }

        /// <summary>
        /// Chooses the web root. In a source checkout it is the source WebView folder, with the
        /// build bundle folder as the debug root. Otherwise it is the WebView folder next to the
        /// installed module, or next to the assembly file when no module is found. Throws when no
        /// folder can be determined or the folder does not exist.
        /// </summary>
        private static string GetWebRootPath(ModulesService modulesService, out string bundleRootForDebug)
        {
            // Debug
            if (InternalIOUtilities.TryGetSourceCheckoutRootFolder(Path.Combine("src", "Web.Forms", "WebView"), out string rootFolder))
            {
                // The result flag is discarded and only the yielded folder matters. The package
                // handler falls back to embedded bundles whenever that folder is null or empty.
                _ = InternalIOUtilities.TryGetSourceCheckoutRootFolder(Path.Combine("build", "WebView"), out bundleRootForDebug);
                return rootFolder;
            }
            else
            {
                String installFolder = null;
                bundleRootForDebug = null;

                // Locate where this assembly is installed from:

                Assembly assembly = Assembly.GetExecutingAssembly();
                // modulesService may be null, since the constructor does not validate it.
                if (modulesService != null)
                {
                    var module = modulesService.GetModule(assembly);
                    if (module != null)
                    {
                        installFolder = module.FolderPath;
                    }
                }

                if (installFolder == null)
                {
                    // Falls back to the folder of the assembly file itself.
                    installFolder = Path.GetDirectoryName(assembly.Location);
                }

                if (string.IsNullOrEmpty(installFolder))
                {
                    throw ExceptionHelper.InvalidOperation("Could not locate the web root folder.");
                }

                string webRoot = Path.Combine(installFolder, "WebView");
                if (!Directory.Exists(webRoot))
                {
                    throw ExceptionHelper.InvalidOperation("Could not locate the web root folder. Path does not exist:" + webRoot);
                }

                return webRoot;
            }
        }

        /// <summary>
        /// Returns the parsed JSON body. It returns null when the content type is not JSON or when
        /// reading the body throws an HttpListenerException. The whole body is read into memory 256
        /// chars at a time before parsing. A parse error is not caught here; it reaches the request
        /// loop, which answers 500.
        /// </summary>
        private static JsonBundle ReadDataFromRequest(HttpListenerRequest request)
        {
            string contentType = request.ContentType;
            if (string.IsNullOrEmpty(contentType) || !contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            try
            {
                char[] buffer = new char[256];
                StringBuilder text = new StringBuilder();
                // StreamReader reads as UTF-8 with byte order mark detection by default, and
                // disposing the reader also closes the request's input stream.
                using (var reader = new StreamReader(request.InputStream))
                {
                    int charsRead;
                    do
                    {
                        charsRead = reader.Read(buffer, 0, buffer.Length);
                        text.Append(buffer, 0, charsRead);
                    }
                    while (charsRead > 0);
                }

                return JsonBundle.Deserialize(text.ToString());
            }
            catch (HttpListenerException)
            {
                // Swallow this exception
            }

            return null;
        }
        /// <summary>
        /// Maps a file extension, compared case-insensitively, to a content type. A null or empty
        /// path and any unknown extension give null, which Respond sends as text/plain. For
        /// example, img/Logo.JPEG gives image/jpeg.
        /// </summary>
        private static string ResolveContentType(String path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            switch (Path.GetExtension(path).ToUpperInvariant())
            {
                case ".PNG":
                    return "image/png";

                case ".GIF":
                    return "image/gif";

                case ".SVG":
                    return "image/svg+xml";

                case ".JPG":
                case ".JPEG":
                    return "image/jpeg";

                case ".JS":
                    return "application/javascript";

                case ".CSS":
                    return "text/css";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes a read result: it adds the two status headers and each header line of the result,
        /// then sends the content with its own type and the result's status code. The content is
        /// disposed after sending; disposing readResult itself is left to the caller.
        /// </summary>
        private static void Respond(HttpListenerContext context, IReadResult readResult)
        {
            using (var result = readResult.GetContent())
            {
                // The analysis status header always carries the Default value as a number. The
                // read status header carries the result's own status.
                context.Response.Headers.Add("x-elteno-analysis-status", ((int)AnalysisStatus.Default).ToString());
                context.Response.Headers.Add("x-elteno-read-status", ((int)readResult.Status).ToString());

                foreach (string item in readResult.HttpHeaders)
                {
                    // Each entry is a whole header line in name: value form, as
                    // WebHeaderCollection.Add(string) expects.
                    context.Response.Headers.Add(item);
                }

                Respond(context, result.GetStream(), result.ContentType, readResult.HttpStatusCode);
            }
        }

        /// <summary>
        /// Wraps the byte array in a stream and sends it through the stream overload.
        /// </summary>
        private static void Respond(HttpListenerContext context, byte[] buffer, string contentType = null, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            Respond(context, new ChunkedMemoryStream(buffer), contentType, statusCode);
        }

        /// <summary>
        /// Sends a stream as the whole response, then closes both the response and the stream; a
        /// null stream sends an empty body. Gzip is used only when the feature toggle is on, the
        /// client's Accept-Encoding mentions gzip, the type is not PNG and the body exceeds
        /// MinLength, and the compressed copy is kept only if it is smaller. A 5000-byte script
        /// sent to a gzip client may go out compressed, while a 1000-byte one never does.
        /// </summary>
        private static void Respond(HttpListenerContext context, Stream buffer, string contentType = null, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            Stream stream = buffer ?? new ChunkedMemoryStream();
            // Rewinds first, so callers may pass a stream left at its end, but the stream must be
            // seekable.
            stream.Position = 0;

            bool compressed = false;
            bool useCompression = stream.Length > MinLength;
            // A plain substring check, so any Accept-Encoding value containing gzip counts.
            bool clientAccepts = (context.Request.Headers["Accept-Encoding"] ?? string.Empty).ContainsOrdinal("gzip");
            bool nonCompressible = nonCompressibleMimeTypes.Contains(contentType);

            if (FeatureToggles.EnableWebServerZipCompression && clientAccepts && !nonCompressible && useCompression)
            {
                var compressedStorage = new ChunkedMemoryStream();
                // GZipStream closes the stream it wraps when it is disposed. The flag is cleared
                // for that step and restored afterwards, so compressedStorage can still be read
                // below and is freed later.
                compressedStorage.FreeBlocksOnDispose = false;
                using (var compressor = new GZipStream(compressedStorage, CompressionLevel.Fastest))
                {
                    stream.CopyTo(compressor, ChunkedMemoryStream.DefaultBlockSize);
                }

                compressedStorage.FreeBlocksOnDispose = true;

                // Data that is already compressed can grow under gzip. In that case the original
                // stream is sent.
                if (compressedStorage.Length < stream.Length)
                {
                    // The original is disposed here because the using below owns only the stream
                    // that is finally sent.
                    stream.Dispose();
                    stream = compressedStorage;
                    compressed = true;
                }
                else
                {
                    compressedStorage.Dispose();
                }

                stream.Position = 0;
            }

            // Disposing the response closes it and completes the reply. The stream is disposed
            // along with it.
            using (var response = context.Response)
            using (stream)
            {
                try
                {
                    var output = response.OutputStream;
                    response.StatusCode = (int)statusCode;
                    // The length comes from the final stream, after any compression, and is set
                    // before any body byte is written.
                    response.ContentLength64 = stream.Length;
                    // A missing content type is sent as text/plain.
                    response.ContentType = string.IsNullOrEmpty(contentType) ? "text/plain" : contentType;
                    if (compressed)
                    {
                        response.AppendHeader("Content-Encoding", "gzip");
                    }

                    if (stream.Length > 0)
                    {
                        stream.CopyTo(output, ChunkedMemoryStream.DefaultBlockSize);
                    }
                }
                catch (HttpListenerException)
                {
                    // Writing throws when the client has already closed the connection, which is
                    // common when the view refreshes quickly. The response is then aborted instead
                    // of completed.
                    Logger.Debug("Local web server: Respond failed. This is expected when UI is updated frequently.");
                    response.Abort();
                }
            }
        }

        private static void RespondWithErrorAndCallStack(HttpListenerContext context, Exception e, HttpStatusCode statusCode = HttpStatusCode.InternalServerError)
        {
            try
            {
                string str = "Exception: " + e.Message + " " + e.StackTrace;
                var byteArray = Encoding.ASCII.GetBytes(str);
                var ms = new MemoryStream(byteArray);
                Respond(context, ms, statusCode: statusCode);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Logger.Warn("Local web server error. Failed to respond.", exception);
            }
        }

        /// <summary>
        /// Sends an empty body with the given status, 500 by default. Failures while sending are
        /// logged and swallowed so that a caller already in an error path is not thrown out again.
        /// A ThreadAbortException is still passed on.
        /// </summary>
        private static void RespondWithErrorCode(HttpListenerContext context, HttpStatusCode statusCode = HttpStatusCode.InternalServerError)
        {
            try
            {
                Respond(context, (Stream)null, statusCode: statusCode);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Logger.Warn("Local web server error. Failed to respond.", exception);
            }
        }

        /// <summary>
        /// When the random failure toggle is on, about one request in five is failed. Of those,
        /// about one in five gets a 503 and the rest are aborted without a reply, so roughly 4% of
        /// requests see 503 and 16% are aborted. Returns true when it failed the request so that
        /// the caller stops. With the toggle off it always returns false.
        /// </summary>
        private static bool RespondWithFailure(HttpListenerContext context)
        {
            if (FeatureToggles.EnableWebServerRandomFailures)
            {
                var random = new Random();
                if (random.NextDouble() > 0.8)
                {
                    if (random.NextDouble() > 0.8)
                    {
                        RespondWithErrorCode(context, HttpStatusCode.ServiceUnavailable);
                    }
                    else
                    {
                        context.Response.Abort();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Must be called before Respond, because headers cannot change once the body is being
        /// written.
        /// </summary>
        private static void SetNoCacheHeaders(HttpListenerContext context)
        {
            context.Response.AddHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            context.Response.AddHeader("Pragma", "no-cache");
            context.Response.AddHeader("Expires", "0");
        }

        /// <summary>
        /// Timer callback, run on a thread pool thread every AttachmentCleanupIntervalMs. Keys is a
        /// snapshot, so entries added or removed meanwhile do not disturb the loop. Removing an
        /// entry that another thread has just fetched simply returns false.
        /// </summary>
        private void CleanupExpiredAttachments(object state)
        {
            DateTime now = DateTime.Now;
            foreach (Guid key in this.attachments.Keys)
            {
                Attachment attachment;
                if (this.attachments.TryGetValue(key, out attachment) && attachment.ExpirationTime < now)
                {
                    this.attachments.TryRemove(key, out attachment);
                }
            }
        }

        /// <summary>
        /// Produces the index page HTML. The renderer registered for the view, or a DefaultRenderer
        /// when none is registered, writes into a builder while the view's application thread
        /// settings are impersonated. When those settings are null, an empty html document is
        /// returned.
        /// </summary>
        private string GenerateIndex(IWebView view)
        {
            IWebViewRenderer renderer;
            if (!this.webViewRegistry.TryGetRenderer(view.Id, out renderer))
            {
                renderer = new DefaultRenderer(view, this.webViewResources);
            }

            var threadSettings = view.ApplicationThread.ApplicationThreadSettings;
            if (threadSettings == null)
            {
                // Happens when the thread has ended and the ApplicationThreadSettings has gone out of scope.
                return "<html></html>";
            }

            return threadSettings.Impersonate(() =>
            {
                StringBuilder builder = new StringBuilder();
                renderer.GenerateIndex(builder);
                return builder.ToString();
            });
        }

        /// <summary>
        /// Round robin over the bound prefixes: with three prefixes, successive calls return the
        /// first, second and third, then the first again. The lock keeps concurrent callers from
        /// reading and advancing the index at the same time.
        /// </summary>
        private Uri GetNextHttpListenerPrefix()
        {
            Uri prefix;
            lock (this.prefixes)
            {
                prefix = this.prefixes[this.nextPrefixIndex];
                this.nextPrefixIndex = (this.nextPrefixIndex + 1) % this.prefixes.Count;
            }
            return prefix;
        }

        /// <summary>
        /// Forwards requests whose first path segment is a mesh proxy folder to a registered mesh
        /// server and relays the answer. It returns false, so local handling goes on, when the
        /// segment does not match or no allowed origin applies. The target is the origin followed
        /// by the request's path and query, so a request for /tsc/a?b=1 goes to that path on the
        /// origin. A failed forwarded call is answered 400 and still returns true, since a reply
        /// has been sent.
        /// </summary>
        private bool TryProxyRequest(HttpListenerContext context)
        {
            // For a path of /tsc/x the first folder is tsc. For the root path it is an empty
            // string, which is not in the list.
            string firstFolder = context.Request.Url.LocalPath.Trim('/').Split('/').FirstOrDefault();
            if (!proxyMeshPaths.Contains(firstFolder))
            {
                return false;
            }

            HttpListenerRequest java = context.Request;
            // The header takes precedence over the fallback, but it must name a registered origin.
            // Otherwise the request falls through to local handling.
            string origin = java.Headers["X-Mesh-Server"] ?? this.staticCloudResourceFallback?.ToString().TrimEnd('/');

            if (origin == null || !this.meshServers.ContainsKey(origin.TrimEnd('/')))
            {
                return false;
            }

            // Create a request to proxy the request to
            var cloudResourceRequest = EltenoRequest.CreateDefault(new Uri(origin + java.Url.PathAndQuery));
            // Copy the request method
            cloudResourceRequest.Method = java.HttpMethod;

            // Copy some headers
            cloudResourceRequest.Headers[HttpRequestHeader.Authorization] = java.Headers["Authorization"];
            cloudResourceRequest.ContentType = java.ContentType;
            // Accept is set only when the client sent accept types. The Authorization and content
            // type values are copied as they are.
            if (java.AcceptTypes != null)
            {
                cloudResourceRequest.Accept = string.Join(",", java.AcceptTypes);
            }

            // Copy over the content of the request, if the method could have a body
            if (cloudResourceRequest.Method == "POST" && java.InputStream.CanRead)
            {
                // Only POST bodies are forwarded. The client's input stream is consumed and closed
                // here.
                using (var origStream = java.InputStream)
                using (var cloudStream = cloudResourceRequest.GetRequestStream())
                {
                    origStream.CopyTo(cloudStream);
                }
            }
            try
            {
                // The whole upstream body is buffered in memory and relayed with status 200 and
                // the upstream content type. A WebException while sending or reading is answered
                // with an empty 400.
                using (HttpWebResponse response = cloudResourceRequest.GetResponse() as HttpWebResponse)
                using (Stream cloudStream = response?.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    cloudStream.CopyTo(ms);
                    byte[] responseBytes = ms.ToArray();
                    Respond(context, responseBytes, response?.ContentType, HttpStatusCode.OK);
                }
            }
            catch (WebException)
            {
                Respond(context, Array.Empty<byte>(), null, HttpStatusCode.BadRequest);
            }
            return true;
        }

        /// <summary>
        /// Accept loop, run as one long job on the worker pool. It starts the attachment cleanup
        /// timer, then takes one request at a time and dispatches it: proxy first, then the GET or
        /// POST handlers. A request left unhandled, including one with another method or one whose
        /// handler threw, gets an empty error reply: 404 for an unmatched GET, 500 otherwise. The
        /// loop returns when GetContext fails after Dispose; any other fatal exception is logged
        /// and also ends it, after which no more requests are accepted.
        /// </summary>
        private void HandleIncomingRequests()
        {
            using (Timer timer = new Timer(this.CleanupExpiredAttachments))
            {
                // The timer is created without a schedule and only started here. The using
                // disposes it when the loop ends.
                timer.Change(AttachmentCleanupIntervalMs, AttachmentCleanupIntervalMs);
                try
                {
                    while (!this.disposed)
                    {
                        HttpListenerContext context;
                        try
                        {
                            context = this.httpListener.GetContext();
                        }
                        catch (HttpListenerException)
                        {
                            // Listener aborted when we shut down
                            if (this.disposed)
                            {
                                return;
                            }
                            else
                            {
                                throw;
                            }
                        }

                        bool wasHandled = false;
                        // Default status for unhandled requests. Only a GET that no handler claims
                        // lowers it to 404.
                        HttpStatusCode httpStatus = HttpStatusCode.InternalServerError;
                        try
                        {
                            if (TryProxyRequest(context))
                            {
                                wasHandled = true;
                                // continue goes straight to the next request; the proxy has
                                // already sent its reply.
                                continue;
                            }

                            switch (context.Request.HttpMethod)
                            {
                                case "GET":
                                    using (Timing.BeginBlock("WebServer.GET"))
                                    {
                                        wasHandled = this.TryHandleGetRequest(context);
                                        if (!wasHandled)
                                        {
                                            httpStatus = HttpStatusCode.NotFound;
                                        }
                                    }
                                    break;

                                case "POST":
                                    using (Timing.BeginBlock("WebServer.POST"))
                                    {
                                        wasHandled = this.TryHandlePostRequest(context);
                                    }
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Warn("Local web server error. Failed to handle request.", e);
                        }

                        // Handlers that queue work return true at once and reply later, so this
                        // covers only requests no handler claimed or whose handler threw.
                        if (!wasHandled)
                        {
                            RespondWithErrorCode(context, httpStatus);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Fatal("Local web server failed.", e);
                }
                finally
                {
                    Logger.Info("Local web server shutting down.");
                }
            }
        }

        /// <summary>
        /// Queues a read on the worker pool and answers the request from there. The view's thread
        /// settings are captured now. When they are null, or the reader returns null or throws, the
        /// client gets an empty 500. The read result is disposed after it has been sent.
        /// </summary>
        private void RespondOnBackgroundThread(HttpListenerContext context, IWebView view, Func<IReadResult> reader)
        {
            var threadSettings = view.ApplicationThread.ApplicationThreadSettings;
            this.threadPool.EnqueueWork(() =>
            {
                using (Timing.BeginBlock("WebServer.Read"))
                {
                    try
                    {
                        if (threadSettings == null)
                        {
                            RespondWithErrorCode(context, HttpStatusCode.InternalServerError);
                        }
                        else
                        {
                            using (var readResult = reader())
                            {
                                if (readResult == null)
                                {
                                    RespondWithErrorCode(context, HttpStatusCode.InternalServerError);
                                }
                                else
                                {
                                    Respond(context, readResult);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn("Local web server error. Read operation failed.", exception);
                        RespondWithErrorCode(context, HttpStatusCode.InternalServerError);
                    }
                }
            });
        }

        /// <summary>
        /// Returns true whenever the attachment query value parses as a GUID, so no other GET
        /// handler runs; wasHandled says whether a reply is queued. An attachment is removed on its
        /// first request, so a second fetch, an unknown id or an expired entry leaves wasHandled
        /// false, and the request loop then answers 404.
        /// </summary>
        private bool TryGetAttachment(HttpListenerContext context, out bool wasHandled)
        {
            wasHandled = false;
            Guid id;
            if (Guid.TryParse(context.Request.QueryString[QueryStringAttachment], out id))
            {
                Attachment attachment;
                if (this.attachments.TryRemove(id, out attachment))
                {
                    if (attachment.ExpirationTime > DateTime.Now)
                    {
                        // The data factory runs on a pool thread, so a slow data source does not
                        // block the accept loop.
                        this.threadPool.EnqueueWork(() =>
                        {
                            Respond(context, attachment.GetBuffer(), attachment.ContentType);
                        });
                        wasHandled = true;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// False when idString is null, is not a GUID, or no view is registered under it.
        /// </summary>
        private bool TryGetWebView(string idString, out IWebView view)
        {
            view = null;
            Guid viewId;
            if (!Guid.TryParse(idString, out viewId))
            {
                return false;
            }

            // Get the view
            if (this.webViewRegistry.TryGetView(viewId, out view))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Serves paths of the form CustomView/a/b/viewId/rest, taken unescaped and without the
        /// leading slash. The fourth segment must be a registered view id. The segments after it
        /// are joined back into args for HttpContent.Get, which runs on a worker thread under the
        /// view's impersonation and document view. For CustomView/x/y/&lt;id&gt;/img/1.png the args
        /// are img/1.png; the second and third segments are not read here.
        /// </summary>
        private bool TryHandleCustomView(HttpListenerContext context)
        {
            IWebView view;
            HttpListenerRequest request = context.Request;
            var path = request.Url.GetComponents(UriComponents.Path, UriFormat.SafeUnescaped);
            if (!path.StartsWith("CustomView/", StringComparison.Ordinal))
            {
                return false;
            }

            string[] fullArgs = path.Trim(new char[] { '/' }).Split('/');
            // Fewer than four segments means there is no view id, so the request is left to later
            // handlers.
            if (fullArgs.Length < 4)
            {
                return false;
            }

            if (!TryGetWebView(fullArgs[3], out view))
            {
                return false;
            }

            var args = string.Join("/", fullArgs.Skip(4));

            // If these settings are null, RespondOnBackgroundThread answers 500 without calling
            // the delegate.
            var threadSettings = view.ApplicationThread.ApplicationThreadSettings;
            this.RespondOnBackgroundThread(context, view, delegate
            {
                return threadSettings.Impersonate<IReadResult>(() =>
                {
                    using (DocumentView.BeginUse(view.DocumentView))
                    {
                        return HttpContent.Get(view, args, request.QueryString);
                    }
                });
            });

            return true;
        }

        /// <summary>
        /// Tries the GET handlers in a fixed order: attachments, custom views, mod content, the
        /// view's index page or image, package resources, and finally plain files under the web
        /// root. The first handler that claims the request wins. Returning false makes the request
        /// loop answer 404.
        /// </summary>
        private bool TryHandleGetRequest(HttpListenerContext context)
        {
            bool foundAttachmentRequest;
            if (TryGetAttachment(context, out foundAttachmentRequest))
            {
                // An attachment query always ends GET handling here, whether or not the attachment
                // was found.
                return foundAttachmentRequest;
            }

            if (TryHandleCustomView(context))
            {
                return true;
            }

            if (TryHandleModContent(context))
            {
                return true;
            }

            HttpListenerRequest request = context.Request;
            string relativeUrl = request.Url.AbsolutePath.TrimStart('/');

            IWebView view;
            if (TryGetWebView(request.QueryString[QueryStringView], out view))
            {
                // Main index page for view
                if (string.IsNullOrEmpty(relativeUrl))
                {
                    if (RespondWithFailure(context))
                    {
                        return true;
                    }

                    // Only the bare root path with a view id gets the index page. It is generated
                    // synchronously on the accept thread and sent with no-cache headers, so every
                    // load asks for a fresh page.
                    MemoryStream memoryStream = new ChunkedMemoryStream().AddUtf8String(GenerateIndex(view));
                    memoryStream.Position = 0;
                    SetNoCacheHeaders(context);
                    Respond(context, memoryStream, "text/html");

                    return true;
                }

                // Image from view
                if (request.Url.AbsolutePath.EndsWith(GetImage, StringComparison.OrdinalIgnoreCase))
                {
                    // A view with no image for the key, or whose thread settings are gone, gets an
                    // empty image/png reply.
                    var key = request.QueryString[QueryStringImage];
                    var threadSettings = view.ApplicationThread.ApplicationThreadSettings;

                    this.threadPool.EnqueueWork(() =>
                    {
                        ImageData imageData = null;
                        if (threadSettings != null)
                        {
                            threadSettings.Impersonate(() =>
                            {
                                imageData = view.GetImageData(key);
                            });
                        }

                        if (imageData == null)
                        {
                            Respond(context, (Stream)null, "image/png");
                        }
                        else
                        {
                            if (!imageData.AllowCaching)
                            {
                                SetNoCacheHeaders(context);
                            }

                            // Respond rewinds the raw stream, so the view must supply a seekable
                            // stream.
                            using (imageData.RawStream)
                            {
                                Respond(context, imageData.RawStream, "image/png");
                            }
                        }
                    });

                    return true;
                }
            }

            // Pseudo file from package
            string pkg = request.QueryString[QueryStringPackage];
            // Package requests need no view id. The javascript and css packages come from the
            // debug bundle folder when the debug toggle is on and that folder is known; otherwise
            // they come from WebViewResources. Unknown package names fall through to the file
            // lookup.
            if (!string.IsNullOrEmpty(pkg))
            {
                if (RespondWithFailure(context))
                {
                    return true;
                }

                switch (pkg)
                {
                    case PackageStylesheet:
                        if (FeatureToggles.EnableWebServerDebug && string.IsNullOrEmpty(this.bundleRootForDebug) == false)
                        {
                            var cssBundle = Path.Combine(this.bundleRootForDebug, @"css-bundle.css");
                            // ReadFile throws if the bundle file is missing, and the request loop
                            // then answers 500.
                            var localCssBundle = ReadFile(cssBundle);
                            Respond(context, localCssBundle, "text/css");
                        }
                        else
                        {
                            Respond(context, WebViewResources.WebViewCss, "text/css");
                        }
                        return true;

                    case PackageJavaScript:
                        if (FeatureToggles.EnableWebServerDebug && string.IsNullOrEmpty(this.bundleRootForDebug) == false)
                        {
                            var loader = Path.Combine(this.bundleRootForDebug, "loader.js");
                            var localLoader = ReadFile(loader);
                            Respond(context, localLoader, "application/javascript");
                        }
                        else
                        {
                            Respond(context, WebViewResources.WebViewJavaScript, "application/javascript");
                        }
                        return true;

                    case PackageDefaultThemeStylesheet:
                        Respond(context, CssStyleExtensions.GetDefaultThemeCssBytes(), "text/css");
                        return true;
                }
            }

            // File from Web directory
            string relativePath = relativeUrl.Replace('/', Path.DirectorySeparatorChar);
            // Rooted paths are declined, which leads to a 404.
            if (Path.IsPathRooted(relativePath))
            {
                // Do not allow absolute paths that could escape web root
                return false;
            }

            // For example, /scripts/a.js becomes scripts\a.js under the web root on Windows.
            string filePath = Path.Combine(this.webRoot, relativePath);
            if (File.Exists(filePath))
            {
                string contentType = ResolveContentType(filePath);
                // With the debug toggle on, files are sent with no-cache headers, so edits show on
                // the next load.
                if (FeatureToggles.EnableWebServerDebug)
                {
                    SetNoCacheHeaders(context);
                }

                // The file is copied into memory first, so its handle is closed before the reply
                // is written.
                var stream = new ChunkedMemoryStream();
                using (var inputFileReader = File.OpenRead(filePath))
                {
                    inputFileReader.CopyTo(stream);
                    stream.Position = 0;
                }
                Respond(context, stream, contentType);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Serves resources that the mod content service finds for the request path. They are sent
        /// with the service's headers plus a Cache-Control header whose max-age, in seconds, is 365
        /// days. Returns false before Initialize and for paths the service does not know.
        /// </summary>
        private bool TryHandleModContent(HttpListenerContext context)
        {
            // Read once into a local so that the null check and the use see the same instance.
            var cs = modContentService;
            if (cs == null)
                return false;
            const string cacheHeader = "Cache-Control: max-age=31536000";

            if (cs.TryGetResource(context.Request.Url.AbsolutePath, out var httpContent, out var headers))
            {
                var allHeaders = headers.ToList();
                allHeaders.Add(cacheHeader);
                using (var content = new HttpContentReadResult(httpContent, allHeaders.ToArray()))
                {
                    Respond(context, content);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts a multipart upload with exactly one part for the upload registered under the
        /// uploadId query value. The part is handed to that upload as a file and the reply is JSON
        /// null. A body that does not parse, any other part count or an unknown upload id returns
        /// false, and the request loop then answers 500.
        /// </summary>
        private bool TryHandlePostFormRequest(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            var decodedData = MultiPartFormData.Parse(new InternalFormRequest(request));
            if (decodedData == null)
            {
                return false;
            }

            string uploadId = request.QueryString["uploadId"];
            if (decodedData.Keys.Count != 1)
            {
                return false;
            }

            IFileUpload fileUpload;
            if (!this.uploadFileManager.TryGetUpload(uploadId, out fileUpload))
            {
                return false;
            }

            var key = decodedData.Keys.FirstOrDefault();
            if (key == null)
            {
                return false;
            }

            // The part's bytes are wrapped in a memory stream and named after the part's key.
            var file = UploadedFile.Create(key, new MemoryStream(decodedData[key]), long.MaxValue);
            fileUpload.PostFile(file);

            var buffer = Encoding.UTF8.GetBytes(JsonSerializer.Serialize((object)null));
            Respond(context, buffer, "application/json");
            return true;
        }

        /// <summary>
        /// Handles the AJAX endpoints. ParseDate and FormatDate need no view. Other calls need a
        /// viewId; when it does not parse, a method named __PollPendingReadResults is answered from
        /// the decoupling's pending results, and an empty or unknown view gets an Ignored result
        /// with status 200. Read is answered later from a worker thread. Modify is posted to the
        /// view's application thread and answered with JSON null at once, before the change runs.
        /// </summary>
        private bool TryHandlePostJsonRequest(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            Uri uri = request.Url;
            bool IsUrl(Uri url, string s) => string.Equals(s, url.AbsolutePath, StringComparison.OrdinalIgnoreCase);

            // Null means the body is not JSON or could not be read. The caller then answers 500.
            JsonBundle data = ReadDataFromRequest(request);
            if (data == null)
            {
                return false;
            }

            if (IsUrl(uri, AjaxServiceParseDate))
            {
                var args = data.GetString("args", null);
                DateTime date;
                // A failed parse is only logged. The reply then carries whatever value
                // TryParseJson left in date.
                if (!DateFormatter.TryParseJson(args, out date))
                {
                    Logger.Warn(Localization.FormatInvariant("Failed to parse date '{0}'.", args));
                }

                var result = new ChunkedMemoryStream().AddUtf8String(JsonSerializer.Serialize(date));
                result.Position = 0;
                Respond(context, result, "application/json");
                return true;
            }

            if (IsUrl(uri, AjaxServiceFormatDate))
            {
                // A missing args value is formatted as 0.
                var value = data.GetLong("args", 0);
                var result = new ChunkedMemoryStream().AddUtf8String(JsonSerializer.Serialize(DateFormatter.FormatDate(value)));
                result.Position = 0;
                Respond(context, result, "application/json");
                return true;
            }

            Guid viewId;
            // When parsing fails, viewId stays Guid.Empty, and the check below treats that as a
            // closed view.
            if (!Guid.TryParse(data.GetString("viewId", null), out viewId))
            {
                string method;
                if (data.TryGet("method", out method) && method == "__PollPendingReadResults")
                {
                    Respond(context, this.webViewDecoupling.PollResults(data.GetString("args", null)));
                    return true;
                }
            }

            IWebView view;
            if (viewId == Guid.Empty || !this.webViewRegistry.TryGetView(viewId, out view))
            {
                // View has been closed. All modifies are ignored because view is gone.
                // Reads can also been ignored but as we're now using separate threads for all ajax invokes
                // we need to always respond to avoid TryGetContext watchdog crashes
                using (var readResult = new ErrorReadResult(ReadResultStatus.Ignored, HttpStatusCode.OK))
                {
                    Respond(context, readResult);
                    return true;
                }
            }

            using (DocumentView.BeginUse(view.DocumentView))
            {
                // Read values
                if (IsUrl(uri, AjaxServiceRead))
                {
                    // The read goes through the decoupling and runs on a worker pool thread, which
                    // also sends its result.
                    this.RespondOnBackgroundThread(context, view, () => this.webViewDecoupling.Read(view, data.GetString("method", null), data.GetString("args", null)));
                    return true;
                }

                // Modify visualization
                if (IsUrl(uri, AjaxServiceModify))
                {
                    // Exceptions from a modify are logged on the application thread and never
                    // reach the client, which has already got its reply.
                    view.ApplicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
                    {
                        using (Timing.BeginBlock("WebServer.Modify"))
                        {
                            try
                            {
                                view.InvokeModify(data.GetString("method", null), data.GetString("args", null));
                            }
                            catch (Exception exception)
                            {
                                Logger.Warn("Local web server error. Modify operation failed.", exception);
                            }
                        }
                    }));

                    var buffer = Encoding.UTF8.GetBytes(JsonSerializer.Serialize((object)null));
                    Respond(context, buffer, "application/json");
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Dispatches a POST by content type: JSON goes to the AJAX handler, and multipart form
        /// data with parameters, such as a boundary, goes to the upload handler. A missing or
        /// different content type returns false and is answered 500.
        /// </summary>
        private bool TryHandlePostRequest(HttpListenerContext context)
        {
            string contentType = context.Request.ContentType;
            if (string.IsNullOrEmpty(contentType))
            {
                return false;
            }

            // JSON data
            if (contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                return TryHandlePostJsonRequest(context);
            }

            // File upload
            return contentType.StartsWith("multipart/form-data;", StringComparison.OrdinalIgnoreCase) && TryHandlePostFormRequest(context);
        }
        /// <summary>
        /// Appends the page's error handling markup from a resource template, or from the template
        /// file when running in a source checkout. Its three placeholders are replaced with
        /// HTML-encoded localized texts.
        /// </summary>
        private static void AppendStaticErrorHandling(StringBuilder builder)
        {
            var errorTemplate = Encoding.UTF8.GetString(Properties.Resources.WebServerErrorHandling);
            if (InternalIOUtilities.TryGetSourceCheckoutRootFolder(Path.Combine("src", "Application", "Resources"), out var rootFolder))
            {
                var templatePath = Path.Combine(rootFolder, "WebServerErrorHandling.html");
                errorTemplate = File.ReadAllText(templatePath);
            }
            builder.AppendLine(
                errorTemplate.Replace("[errormessage]", WebUtility.HtmlEncode(Properties.Resources.WebServer_InitializationErrorMessage))
                    .Replace("[devconsole]", WebUtility.HtmlEncode(Properties.Resources.WebServer_InitializationErrorDevConsole))
                    .Replace("[tryagain]", WebUtility.HtmlEncode(Properties.Resources.WebServer_InitializationErrorReloadButton))
                );
        }

        /// <summary>
        /// One pending download. The data factory is called only when the attachment is fetched,
        /// and the expiry time is fixed at creation.
        /// </summary>
        private class Attachment
        {
            private readonly string contentType;
            private readonly DateTime expirationTime;
            private readonly Func<Stream> getBuffer;
            private readonly Guid id;

            public Attachment(Guid id, Func<Stream> getBuffer, string contentType, uint timeoutMs)
            {
                Robustness.ValidateArgumentNotNull("getBuffer", getBuffer);
                Robustness.ValidateArgumentNotNullOrEmptyString("contentType", contentType);

                this.id = id;
                this.getBuffer = getBuffer;
                this.contentType = contentType;
                // Local clock time. CleanupExpiredAttachments and TryGetAttachment also compare
                // against DateTime.Now.
                this.expirationTime = DateTime.Now + TimeSpan.FromMilliseconds(timeoutMs);
            }

            public string ContentType { get { return this.contentType; } }
            public DateTime ExpirationTime { get { return this.expirationTime; } }
            private Guid Id { get { return this.id; } }

            /// <summary>
            /// Calls the factory on each call. TryGetAttachment calls it once, on a worker thread.
            /// </summary>
            public Stream GetBuffer()
            {
                return this.getBuffer.Invoke();
            }

            /// <summary>
            /// With a server, the URI is absolute on the server's next prefix. With null, it is
            /// relative and holds only the attachment query.
            /// </summary>
            public Uri GetUri(WebServer webServer)
            {
                if (webServer == null)
                {
                    return new Uri(Localization.FormatInvariant("?{0}={1}", QueryStringAttachment, this.Id), UriKind.Relative);
                }
                return new Uri(Localization.FormatInvariant("{0}?{1}={2}", webServer.GetNextHttpListenerPrefix(), QueryStringAttachment, this.Id));
            }
        }

        /// <summary>
        /// Page generator used for views that have no registered renderer.
        /// </summary>
        private class DefaultRenderer : IWebViewRenderer
        {
            private readonly IWebView view;
            private readonly WebViewResources webViewResources;

            public DefaultRenderer(IWebView view, WebViewResources webViewResources)
            {
                this.view = view;
                this.webViewResources = webViewResources;
            }

            /// <summary>
            /// Writes the full index page. The head loads the server's javascript package, inlines
            /// an optional extra script file from the desktop preferences as it is, links the css
            /// and default theme packages, and adds an inline script. That script configures the
            /// client only when window.Elteno exists, then on document ready initializes the
            /// framework, localization, style manager and the view's own scripts. The body, tagged
            /// with the view id, wraps the view's content in the containment divs of its box chain
            /// and ends with the error handling markup.
            /// </summary>
            public void GenerateIndex(StringBuilder builder)
            {
                // Start of HTML document
                builder.AppendLine("<!DOCTYPE html>");
                builder.AppendLine("<html>");

                // Head section
                builder.AppendLine("<head>");
                builder.AppendLine("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=EDGE\" />");
                builder.AppendLine("<meta charset=\"UTF-8\">");
                builder.AppendFormat("<title>{0}</title>", WebUtility.HtmlEncode(ProductConstants.ProductCaption));

                // Scripts
                builder.AppendFormat("<script src=\"?{0}={1}\"></script>", QueryStringPackage, PackageJavaScript);
                builder.AppendLine();

                var additionalJsFile = Properties.Settings.Default.Desktop_Preference_AdditionalJavaScript;

                // Skipped silently when the setting is empty or the file does not exist.
                if (!string.IsNullOrEmpty(additionalJsFile) && System.IO.File.Exists(additionalJsFile))
                {
                    if (Logger.IsInfoEnabled)
                    {
                        Logger.InfoFormat("Reading AdditionalJavaScript from file: '{0}'.", additionalJsFile);
                    }

                    string additionalJavaScript = File.ReadAllText(additionalJsFile);

                    if (Logger.IsInfoEnabled)
                    {
                        Logger.InfoFormat("Using AdditionalJavaScript: {0}", additionalJavaScript);
                    }

                    builder.AppendFormat("<script>{0}</script>", additionalJavaScript);
                    builder.AppendLine();
                }

                // Stylesheet
                builder.AppendFormat("<link rel=\"stylesheet\" href=\"?{0}={1}\" type=\"text/css\" />", QueryStringPackage, PackageStylesheet);
                builder.AppendLine();

                CssStyleExtensions.AppendHeadIncludes(builder, StringExtensionMethods.Printf("?{0}={1}", QueryStringPackage, PackageDefaultThemeStylesheet));

                builder.AppendLine("<script>");
                builder.AppendLine("if(window.Elteno) {");

                // Configure client
                builder.AppendLine("Elteno.setClientType(Elteno.PROFESSIONAL);");
                builder.AppendFormat("Elteno.enableDebugging({0});", FeatureToggles.ShowScriptErrors ? "true" : "false");

                // The following calls run inside a jQuery document-ready callback, which is closed
                // further down.
                builder.AppendLine("$(function() {");

                // Initialize framework
                builder.AppendLine("Elteno.FormsIntegration.initialize();");

                this.webViewResources.InitializeLocalizationResources(builder);

                builder.AppendLine();

                // JSColorPicker
                if (FeatureToggles.ShowScreenColorPicker)
                {
                    builder.AppendLine("Elteno.Picker.enableScreenColorPicker();");
                }

                string beginDivs = string.Empty;
                string endDivs = string.Empty;
                // Only document node views with a container box get the nesting divs and the style
                // update. Other views get their content without wrapping.
                var documentNodeWebView = view as IDocumentNodeWebView;
                if (documentNodeWebView != null && documentNodeWebView.ContainerBox != null)
                {
                    var divs = CreateContainmentDivsForBoxStructure(documentNodeWebView.ContainerBox, this.view);
                    beginDivs = divs.First;
                    endDivs = divs.Second;
                    JsonBundle cssEn = documentNodeWebView.ContainerBox.StyleSheet.GenerateHtmlCssForDocument();
                    builder.AppendFormat("Elteno.StyleManager.update({0});", cssEn.ToJson());
                    builder.AppendLine();
                }

                // Initialize view
                builder.Append(view.GetInitializationScripts());
                builder.AppendLine();

                // Call methods registered to our jQuery.ready call:
                builder.AppendLine("});");

                // Warn if client not available
                builder.AppendLine("}");
                builder.AppendLine("</script>");
                builder.AppendFormat("<noscript>{0}</noscript>", Properties.Resources.JavascriptNotSupportedMessage);
                builder.AppendLine();

                // End of head
                builder.AppendLine("</head>");

                // Body section
                builder.AppendFormat("<body viewId=\"{0}\">", view.Id);
                // The div markup computed in the script section is emitted only here, around the
                // content.
                builder.AppendLine(beginDivs);

                // Content is only declared inline
                builder.AppendLine(view.GetContent());
                builder.AppendLine(endDivs);

                AppendStaticErrorHandling(builder);

                builder.AppendLine("</body>");

                // End of HTML document
                builder.AppendLine("</html>");
            }
        }

        /// <summary>
        /// Fixed set of background threads that run queued actions in FIFO order. EnqueueWork adds
        /// an item and wakes one waiting thread. Each runner takes one item at a time under the
        /// queue lock and runs it outside the lock, logging any exception. After Dispose, runners
        /// stop at their next check and queued work is not run.
        /// </summary>
        private class WebServerThreadPool : IDisposable
        {
            private bool quit;
            private readonly Queue<Action> workQueue = new Queue<Action>();

            public WebServerThreadPool(int numberOfThreads)
            {
                // Background threads do not keep the process alive, and they are never joined.
                for (int i = 0; i < numberOfThreads; i++)
                {
                    var thread = new Thread(this.Runner);
                    thread.Name = StringExtensionMethods.Printf("Web Server Worker Thread #{0}", i + 1);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }

            public void Dispose()
            {
                this.Quit();
            }

            public void EnqueueWork(Action work)
            {
                Robustness.ValidateArgumentNotNull("work", work);

                lock (this.workQueue)
                {
                    CorePerformanceCounters.Visualization.IncreaseWebServerResponseQueueLength();
                    this.workQueue.Enqueue(work);
                    // Pulse wakes one waiting runner. If none is waiting, a busy runner finds the
                    // item on its next pass.
                    Monitor.Pulse(this.workQueue);
                }
            }

            private void Quit()
            {
                lock (this.workQueue)
                {
                    this.quit = true;
                    // PulseAll wakes every waiting runner so that each one sees the quit flag and
                    // exits.
                    Monitor.PulseAll(this.workQueue);
                }
            }

            private void Runner()
            {
                while (true)
                {
                    Action work = null;
                    lock (this.workQueue)
                    {
                        // Quit is checked before the queue, so pending items are abandoned once
                        // the flag is set.
                        if (this.quit)
                        {
                            break;
                        }
                        if (this.workQueue.Count > 0)
                        {
                            // Decreases the queue length counter when an item is taken, matching
                            // the increase in EnqueueWork.
                            CorePerformanceCounters.Visualization.DecreaseWebServerResponseQueueLength();
                            work = this.workQueue.Dequeue();
                        }
                        else
                        {
                            // Wait releases the lock until a pulse arrives. The loop then checks
                            // quit and the queue again, so a wakeup that finds nothing simply
                            // waits again.
                            Monitor.Wait(this.workQueue);
                        }
                    }
                    // Work runs outside the lock so that other runners can dequeue in the
                    // meantime.
                    if (work != null)
                    {
                        try
                        {
                            CorePerformanceCounters.Visualization.IncreaseWebServerExecutingResponsesCount();
                            work();
                        }
                        catch (Exception e)
                        {
                            Logger.Warn("Exception occurred in web server worker thread.", e);
                        }
                        finally
                        {
                            CorePerformanceCounters.Visualization.DecreaseWebServerExecutingResponsesCount();
                        }
                    }
                }
            }
        }
    }
}
