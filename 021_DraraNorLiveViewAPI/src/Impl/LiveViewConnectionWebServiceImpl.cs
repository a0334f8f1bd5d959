/*
 * Implements a client connection to a query server over HTTP. Typed XML requests (connect,
 * version, table listing, permissions, send-tuple, disconnect) are posted to fixed resources under
 * a base URL, and a long-lived binary GET stream delivers query events. When no background worker
 * is supplied, the constructor connects inline; otherwise Connect(sender, e) retries until it
 * succeeds or is cancelled. After connecting, StartDequeuer runs a dequeuer thread and a watchdog
 * thread. The dequeuer parses the stream and hands each event to the query registered under its
 * 16-bit id. The watchdog closes the stream when reads stop; the two threads coordinate through
 * watchdogWait, watchdogAlive, allStreams and closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using DraraNor.LiveView.API.Alerts;
using DraraNor.SB;
using DraraNor.SB.Client;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.LiveView.API.Impl
{
    /// <summary>
    /// Close and Dispose share one shutdown path that runs only once, guarded by the volatile
    /// closed flag.
    /// </summary>
    class LiveViewConnectionWebServiceImpl : ILiveViewConnection, IDisposable
    {
        /// <summary>
        /// Receives error, warning and verbose events from both the caller's thread and the
        /// dequeuer thread, under the source name "LiveViewConnection".
        /// </summary>
        internal TraceSource traceSrc = new TraceSource ("LiveViewConnection");

        /// <summary>
        /// Default content type for DoHTTPPost when it is called through the serializer overload;
        /// both constants are internal so other types in the assembly can pass them to the general
        /// overload.
        /// </summary>
        internal static String CONTENTTYPE_XML = "application/xml";

        internal static String CONTENTTYPE_OCTETSTREAM = "application/octet-stream";

        // URI parameter containing json string of client capabilities
        private const String CLIENT_CAPABILITIES_KEY = "client-capabilities";

        /// <summary>
        /// Event-type codes that begin each message on the binary query stream. RetrieveTuples
        /// switches on them, and every code except HEARTBEAT is followed by a 16-bit query id and a
        /// payload whose layout depends on the code.
        /// </summary>
        private const byte BEGIN_SNAPSHOT = 1;
        private const byte END_SNAPSHOT = 2;
        private const byte TUPLE_ADDED = 3;
        private const byte TUPLE_UPDATED = 4;
        private const byte TUPLE_REMOVED = 5;
        private const byte QUERY_EXCEPTION = 6;
        private const byte HEARTBEAT = 7;
        private const byte BEGIN_DELETE = 8;
        private const byte END_DELETE = 9;
        private const byte END_AGG_MARK = 10;

        internal static readonly string LV_CLIENT_ROOT = "lv/client/";

        internal static readonly string SERVICE_REQUESTS = LV_CLIENT_ROOT + "service.xml";
        /// <summary>
        /// Signalled by RetrieveTuples once it has opened the stream or failed to; StartDequeuer
        /// blocks on it so the constructor or worker sees the outcome before going on.
        /// </summary>
        private AutoResetEvent initDequeuerThreadWait = new AutoResetEvent(false);
        /// <summary>
        /// Set by the watchdog thread as soon as its loop starts.
        /// </summary>
        private AutoResetEvent initWatchdogThreadWait = new AutoResetEvent(false);
        private static readonly string CONN_INFO_REQUEST = LV_CLIENT_ROOT + "connectionInfo.xml";
        private static readonly string CLIENT_CAPS_REQUEST = LV_CLIENT_ROOT + "client-capabilities.xml";
        /// <summary>
        /// Asks for little-endian data, which matches BinaryReader's fixed little-endian reads and
        /// the ByteOrder.LITTLE_ENDIAN used when tuples are decoded.
        /// </summary>
        private static readonly string BINARY_STREAM = LV_CLIENT_ROOT + "retrieve-session-queries.bin?endian=little";
        private static readonly string SENDTUPLE_REQUESTS = LV_CLIENT_ROOT + "sendtuple.xml";        
        private static readonly string SENDTUPLEINFO_REQUESTS = LV_CLIENT_ROOT + "sendtupleinfo.xml";
        private static readonly string PUBLISH_REQUESTS = LV_CLIENT_ROOT + "publish-tuples.bin";

        /// <summary>
        /// Incremented with Interlocked and then cast to short, so ids wrap in unchecked
        /// arithmetic: the 32768th id becomes -32768.
        /// </summary>
        private int nextQueryID = 0;

        /// <summary>
        /// Each serializer is built once per connection and reused for every request and response
        /// of its type.
        /// </summary>
        private readonly XmlSerializer requestSerializer = new XmlSerializer(typeof(request));
        private readonly XmlSerializer connInfoSerializer = new XmlSerializer(typeof(LiveViewConnectionInfo));
        internal readonly XmlSerializer responseSerializer = new XmlSerializer(typeof(response));
        internal readonly XmlSerializer simpleresponseSerializer = new XmlSerializer(typeof(simpleresponse));
        private readonly XmlSerializer sendTupleReqSerializer = new XmlSerializer(typeof(sendtuplerequest));
        private readonly XmlSerializer sendTupleInfoReqSerializer = new XmlSerializer(typeof(sendtupleinforequest));
        private readonly XmlSerializer sendTupleRespSerializer = new XmlSerializer(typeof(sendtupleresponse));
        private readonly XmlSerializer sendTupleInfoRespSerializer = new XmlSerializer(typeof(sendtupleinforesponse));
        
        /// <summary>
        /// Full URLs for each resource. UpdateUris rebuilds them all together whenever the base URL
        /// changes, so they always share one base.
        /// </summary>
        private string serviceResource;
        private string connInfoResource;
        private string clientCapsResource;
        private string streamResource;
        private string sendTupleResource;
        private string sendTupleInfoResource;
        /// <summary>
        /// Starts true and becomes false when the watchdog gives up on the stream or the dequeuer
        /// exits. The dequeuer checks it after each read and each dispatch, and the watchdog loop
        /// stops once it is false.
        /// </summary>
        private AtomicBool watchdogAlive = new AtomicBool(true);
        internal string publishResource;
        /// <summary>
        /// Filled on first use of the Version property and kept for the life of the connection.
        /// </summary>
        private ServerVersion version = null;
        /// <summary>
        /// Volatile because Close writes it on the caller's thread while the dequeuer reads it in
        /// its loop; the dequeuer also sets it when the stream fails.
        /// </summary>
        volatile bool closed = false;
        ConnectionConfig config;
        ITableAdminManager tableMgr;
        CookieContainer cookieContainer = new CookieContainer();
        /// <summary>
        /// Maps each active query id to its query so the dequeuer can route stream events. Ids with
        /// no entry still have their payload read and discarded.
        /// </summary>
        ThreadSafeDictionary<short, WebServiceQuery> queries = 
            new ThreadSafeDictionary<short, WebServiceQuery>();
        /// <summary>
        /// Tracks publishers handed out by GetTablePublisher so Close can shut them down;
        /// RemoveTablePublisher takes them out again.
        /// </summary>
        private System.Collections.Generic.SynchronizedCollection<ITablePublisher> publishers =
            new System.Collections.Generic.SynchronizedCollection<ITablePublisher>();
        private ConnectionBackgroundWorker worker;
        private Thread dequeuerThread = null;
        private Thread watchdogThread = null;
        /// <summary>
        /// Starts as the shared static empty set. InitServerCaps assigns a fresh set rather than
        /// adding to this one, so the static default stays empty.
        /// </summary>
        internal ISet<ServerCapability> serverCapabilities = LiveViewConnectionWebServiceImpl.DEFAULT_SERVER_CAPS;
        /// <summary>
        /// Set from the LIVEVIEW_NO_BASE_REDIRECT environment variable in the constructor; when
        /// true, MaybeUpdateBaseUri ignores rebase headers.
        /// </summary>
        private bool skipBaseUpdate = false;
        /// <summary>
        /// Streams the watchdog will close when reads stall. The dequeuer adds its stream here, and
        /// the watchdog swaps in a new list before closing the old one.
        /// </summary>
        private List<Stream> allStreams = new List<Stream>();
        private IAlertManager alertManager;
        /// <summary>
        /// Raised with the new base URL each time MaybeUpdateBaseUri rebases the resource URLs.
        /// </summary>
        public event EventHandler<UriUpdatedArgs> UriUpdated; 

        internal static ISet<ServerCapability> DEFAULT_SERVER_CAPS = new HashSet<ServerCapability>();

        /// <summary>
        /// With no worker, the constructor below connects and starts the threads inline, so
        /// connection errors surface as exceptions from the constructor.
        /// </summary>
        internal LiveViewConnectionWebServiceImpl(ConnectionConfig cfg) : this(cfg, null) { }

        /// <summary>
        /// Reads configuration and builds resource URLs. When a worker is given, nothing is sent
        /// here, and the worker is expected to run Connect(sender, e).
        /// </summary>
        internal LiveViewConnectionWebServiceImpl(ConnectionConfig cfg, ConnectionBackgroundWorker wrkr)
        {
            this.config = cfg;
            this.worker = wrkr;

            try
            {
                // Only the exact string "true" enables the flag; if the process may not read the
                // environment, the SecurityException is swallowed and the flag stays false.
                this.skipBaseUpdate = Environment.GetEnvironmentVariable("LIVEVIEW_NO_BASE_REDIRECT") == "true";
            } catch (SecurityException) { }

            // The value is in seconds. With 30, the stream read timeout is 30000 ms and the
            // watchdog checks every 15000 ms.
            HeartbeatInterval = cfg.TimoutSec;
            // The trailing "/" lets the relative resource paths be appended directly.
            this.UpdateUris(cfg.URI.ToConnectionString() + "/");

            // These ServicePointManager settings are process-wide. POST bodies are sent without
            // first waiting for a 100-Continue reply, and up to 100 concurrent connections per
            // host are allowed.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = 100;

            // If the dequeuer could not open the stream, RetrieveTuples has already called
            // OnDisconnected and set closed, so OnConnected is skipped.
            if (worker == null)
            {
                Connect();
                StartDequeuer();
                if (closed)
                {
                    return;
                }
                this.config.OnConnected(this);
            }
        }

        /// <summary>
        /// Current base URL. It changes when a redirect carries a new base header.
        /// </summary>
        public string ConnectionURI { get; internal set; }

        /// <summary>
        /// Recomputes every resource URL from one base; uri is expected to end with "/".
        /// </summary>
        private void UpdateUris(string uri)
        {
            this.ConnectionURI = uri;
            this.serviceResource = uri + SERVICE_REQUESTS;
            this.connInfoResource = uri +CONN_INFO_REQUEST;
            this.clientCapsResource = uri + CLIENT_CAPS_REQUEST;
            this.streamResource = uri + BINARY_STREAM;
            this.sendTupleResource = uri + SENDTUPLE_REQUESTS;
            this.sendTupleInfoResource = uri + SENDTUPLEINFO_REQUESTS;
            this.publishResource = uri + PUBLISH_REQUESTS;
        }

        /// <summary>
        /// When set, GetTablePublisher refuses to create publishers.
        /// </summary>
        internal LiveViewMultiConnectionImpl MultiConnection { get; set; }

        internal int HeartbeatInterval { get; set; }

        /// <summary>
        /// BackgroundWorker DoWork handler. It retries Connect until one attempt succeeds or
        /// cancellation is requested, reporting each failure at progress 50 and sleeping
        /// ReconnectionInterval between tries. Exceptions other than the two caught types, such as
        /// a FormatException from a bad timeout-millis parameter, are not retried and leave the
        /// handler.
        /// </summary>
        internal void Connect(Object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            int attempts = 0;
            while (!worker.CancellationPending)
            {
                attempts++;
                try
                {
                    Connect();
                } catch (LiveViewHttpException le)
                {
                    // HTTP failures report the attempt count together with the status code and
                    // description.
                    worker.ReportProgress(50, string.Format(Strings.LVInfoConnectingToServer2, 
                        ConnectionURI,
                        attempts,
                        le.HttpStatusCode.ToString(),
                        le.HttpStatusDescription));
                    System.Threading.Thread.Sleep(config.ReconnectionInterval);
                    continue;
                }
                catch (LiveViewException le)
                {
                    // Other connection failures report the message, with the inner exception's
                    // message appended in parentheses when there is one.
                    string msg = le.Message;
                    if (le.InnerException != null)
                    {
                        msg += " (" + le.InnerException.Message + ")";
                    }
                    worker.ReportProgress(50, string.Format(Strings.LVInfoConnectingToServer1, ConnectionURI, attempts, msg));
                    System.Threading.Thread.Sleep(config.ReconnectionInterval);
                    continue;
                }
                break;
            }
            // Cancellation ends with e.Cancel set and e.Result left null, and no threads are
            // started.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            // e.Result is set to this connection only when the dequeuer opened its stream;
            // otherwise it stays null.
            StartDequeuer();
            if (closed)
            {
                return;
            }
            this.config.OnConnected(this);
            e.Result = this;
        }
        /// <summary>
        /// The dequeuer must finish opening its stream before the watchdog starts, because the
        /// watchdog loop tests dequeuerThread.IsAlive. watchdogAlive is reset so a fresh watchdog
        /// does not exit at once. The watchdog starts even if the dequeuer failed; its loop then
        /// ends as soon as that thread is no longer alive.
        /// </summary>
        private void StartDequeuer() {
            dequeuerThread = new Thread(RetrieveTuples);
            dequeuerThread.Name = "LiveView query stream dequeuer thread for URI: "
                + this.config.URI + ", Instance: "
                + GetHashCode();
            dequeuerThread.Start(this);
            // don't return until the thread has made the connection or thrown an exception
            initDequeuerThreadWait.WaitOne();

            this.watchdogAlive.Value = true;
            watchdogThread = new Thread(WatchdogTimer);
            watchdogThread.Name = "LiveView Watchdog for URI " + this.config.URI;
            watchdogThread.Start(this);
        }

        /// <summary>
        /// Sends the connect request and then learns the server's capabilities. Only client-info
        /// and timeout-millis are copied from the URI parameters, and int.Parse throws on a
        /// non-numeric timeout.
        /// </summary>
        private void Connect() {
            requestConnect connectRequest = new requestConnect();
            connectRequest.clienttype = clienttype.streaming_binary_little;
            if (config.URI.Parameters.ContainsKey("client-info")) {
                connectRequest.clientinfo = config.URI.Parameters["client-info"];
            }
            if (config.URI.Parameters.ContainsKey("timeout-millis"))
            {
                connectRequest.timeoutmillis = int.Parse(config.URI.Parameters["timeout-millis"]);
            }
            
            // The TLS check runs before the first request, so a refused protocol setup fails
            // without any network traffic.
            this.ValidateNotVulnerableTLS();

            request req = MakeRequest(ItemChoiceType.connect, connectRequest);
            // The reply must be of type connect; any other response type ends the attempt with an
            // UNEXPECTED error that includes the formatted response.
            response resp = (response)DoHTTPPost(requestSerializer, responseSerializer, req, this.serviceResource);
            if (resp.ItemElementName != ItemChoiceType2.connect)
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType, "LiveViewConnectionWebServiceImpl()", ItemChoiceType2.connect,
                    resp.ItemElementName.ToString(), resp.FormatResponse()));
            }
            // Reading Version here posts a getversion request the first time, which InitServerCaps
            // needs to decide whether it may query capabilities.
            this.InitServerCaps();

            // Tell the server what client capabilities we support
            if (this.serverCapabilities.Contains(ServerCapability.CLIENT_VERSION_AWARE))
            {
                // Sends every ClientCapability name, comma-separated (for example "A,B,C"), as one
                // query-string value. The server's reply is deserialized but not inspected.
                Dictionary<String, String> capsQueryStringArgs = new Dictionary<string, string>();

                List<String> capsEnumStrings = new List<string> (Enum.GetNames(typeof(ClientCapability)));

                // Client should never request aggregate mark ends it doesn't expect
                if (!(this.config.RequestAggregateMarks && this.serverCapabilities.Contains(ServerCapability.AGGREGATE_MARK_GENERATION))) {
                    capsEnumStrings.Remove(ClientCapability.AGG_MARK_END.ToString());
                }
                String jsonCapsObject = string.Join(",", capsEnumStrings);
                capsQueryStringArgs.Add(CLIENT_CAPABILITIES_KEY, jsonCapsObject);

                simpleresponse req2 = (simpleresponse)DoHTTPGet(simpleresponseSerializer, null, null, this.clientCapsResource, capsQueryStringArgs);
            }
        }

        /// <summary>
        /// Applies only to https base URLs. If the process-wide SecurityProtocol string contains
        /// "Tls1", the check passes: Tls|Tls12 gives "Tls, Tls12" and passes. Otherwise a set Ssl3
        /// or Tls flag triggers the opt-in check: Ssl3|Tls gives "Ssl3, Tls" and throws unless
        /// opted in. SystemDefault has no flags and passes.
        /// </summary>
        private void ValidateNotVulnerableTLS()
        {
            if (this.ConnectionURI.StartsWith("https"))
            {
                if (!ServicePointManager.SecurityProtocol.ToString().Contains("Tls1"))
                {
                    if (ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3)
                        || ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls))
                    {
                        string allowInsecure = "";
                        // A liveview-insecure-tls URI parameter takes precedence; the environment
                        // variable is read only when that parameter is absent, and only "true"
                        // allows the connection.
                        if (config.URI.Parameters.ContainsKey("liveview-insecure-tls"))
                        {
                            allowInsecure = config.URI.Parameters["liveview-insecure-tls"];
                        } else
                        {
                            try
                            {
                                allowInsecure = Environment.GetEnvironmentVariable("LIVEVIEW_INSECURE_TLS");
                            } catch (SecurityException) { }
                        }
                        if (allowInsecure != "true")
                        {
                            throw new System.InvalidOperationException("TLS1.0 and earlier are not supported for TLS-enabled LDM servers, but the current AppDomain is configured to use it anyway. Please see documentation for details");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Servers older than 1.4.0 are not asked and keep the empty default set. Otherwise each
        /// advertised name is matched by its "$Suffix" ending. Names that match no known suffix are
        /// ignored, and repeats are harmless because the result is a set.
        /// </summary>
        private void InitServerCaps()
        {
            // 1.4.0 is the first version that supports the connectionInfo looper
            if (this.Version.VersionNumber < ToMangledVersionNumber(1, 4, 0))
            {
                return;
            }
            LiveViewConnectionInfo serverInfo = (LiveViewConnectionInfo)this.DoHTTPGet(connInfoSerializer, null, null, connInfoResource);
            serverCapabilities = new HashSet<ServerCapability>();
            foreach (string c in serverInfo.capabilities)
            {
                if (c.EndsWith("$BlockingDeleteQuery")) 
                {
                    serverCapabilities.Add(ServerCapability.BLOCKING_DELETE_QUERY);
                }
                if (c.EndsWith("$AlertRules"))
                {
                    this.serverCapabilities.Add(ServerCapability.ALERT_RULES);
                }
                if (c.EndsWith("$AlertWithQuiescence")) 
                {
                    this.serverCapabilities.Add(ServerCapability.ALERT_WITH_QUIESCENCE);
                }
                if (c.EndsWith("$AlertWithQueryString"))
                {
                    this.serverCapabilities.Add(ServerCapability.ALERT_WITH_QUERY_STRING);
                }
                if(c.EndsWith("$ReferenceTablesDirectly")) {
                    this.serverCapabilities.Add(ServerCapability.REFERENCES_TABLES_DIRECTLY);
                }
                if(c.EndsWith("$ClientVersionAware")) {
                    this.serverCapabilities.Add(ServerCapability.CLIENT_VERSION_AWARE);
                }
                if(c.EndsWith("$FullSchemas")) {
                    this.serverCapabilities.Add(ServerCapability.FULL_SCHEMAS);
                }
                if(c.EndsWith("$DataOnRemoveMessage")) {
                    this.serverCapabilities.Add(ServerCapability.DATA_ON_REMOVE_MESSAGE);
                }
                if(c.EndsWith("$SeparatelyTransmittedExtendedKeys")) {
                    this.serverCapabilities.Add(ServerCapability.ACCEPTS_SEPARATELY_TRANSMITTED_EXTENDED_KEYS);
                }
                if(c.EndsWith("$PluggableTableProviders"))
                {
                    this.serverCapabilities.Add(ServerCapability.PLUGGABLE_TABLE_PROVIDERS);
                }
                if(c.EndsWith("$ExternalLiveViewHosting"))
                {
                    this.serverCapabilities.Add(ServerCapability.EXTERNAL_LIVE_VIEW_HOSTING);
                }
                if (c.EndsWith ("$PublishV2")) {
                    this.serverCapabilities.Add(ServerCapability.PUBLISH_V2);
                }
                if (c.EndsWith ("$PublishSupportsByteOrder")) {
                    this.serverCapabilities.Add(ServerCapability.PUBLISH_SUPPORTS_BYTE_ORDER);
                }
                if (c.EndsWith ("$AlertWithGUID")) {
                    this.serverCapabilities.Add (ServerCapability.ALERT_WITH_GUID);
                }
                if (c.EndsWith("$AggregateMarkGeneration")) {
                    this.serverCapabilities.Add (ServerCapability.AGGREGATE_MARK_GENERATION);
                }
                if (c.EndsWith ("$AlertWithClusterGroup")) {
                    this.serverCapabilities.Add (ServerCapability.ALERT_WITH_CLUSTER_GROUP);
                }
            }
        }

        /// <summary>
        /// Packs major, minor and point into bits 48, 32 and 16 so that plain long comparison
        /// orders versions. For 1.4.0 this gives 281474976710656 + 17179869184 = 281492156579840.
        /// The ordering holds while minor and point stay below 65536.
        /// </summary>
        private static long ToMangledVersionNumber(int major, int minor, int point)
        {
            return (((long)major) << 48) + (((long)minor) << 32) + (((long)point) << 16);
        }

        /// <summary>
        /// For plain streams, returns the existing reader or wraps rawStream once. For gzip
        /// streams, closes the old reader and returns a reader over a new GZipStream. Because the
        /// GZipStreams are opened with leaveOpen true, closing the old reader leaves rawStream
        /// open.
        /// </summary>
        private static BinaryReader GetBinaryStream(bool isCompressed, Stream rawStream, BinaryReader br)
        {
            if (!isCompressed)
            {
                if (br == null)
                {
                    br = new BinaryReader(rawStream);
                }
                return br;
            }
            if (br != null)
            {
                br.Close();
            }
            return new BinaryReader(new GZipStream(rawStream, CompressionMode.Decompress, true));
        }

        /// <summary>
        /// Thread entry point, passed the connection by StartDequeuer. An abort is reset here so
        /// the watchdog thread ends without rethrowing.
        /// </summary>
        public static void WatchdogTimer(object obj)
        {
            try
            {
                ((LiveViewConnectionWebServiceImpl)obj).doWatchdogTimer();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
        }

        /// <summary>
        /// Wakes every half heartbeat interval and consumes the activity flag. If nothing was read
        /// before the first check, it fires at once. After any read it fires only on the second
        /// quiet check in a row: with a 30 s interval and activity followed by silence, it closes
        /// the streams within about 30 s.
        /// </summary>
        private void doWatchdogTimer()
        {
            initWatchdogThreadWait.Set();
            bool needKill = true;
            while (dequeuerThread.IsAlive && watchdogAlive.Value)
            {
                System.Threading.Thread.Sleep(HeartbeatInterval * 1000 / 2);
                
                if (!watchdogWait.Exchange(false))
                {
                    if (needKill)
                    {
                        watchdogAlive.Value = false;
                        // The list is swapped out before the old streams are closed, so later
                        // additions go to the new list; close failures are ignored because the
                        // stream may already be broken.
                        List<Stream> closeMe = allStreams;
                        allStreams = new List<Stream>();
                        Thread.Sleep(12); // give a little extra time for the stream to exit cleanly
                        foreach (Stream stream in closeMe)
                        {
                            try
                            {
                                stream.Close();
                            }
                            catch { }
                        }
                        return;
                    }
                    needKill = true;
                } else
                {
                    needKill = false;
                }
            }
        }

        // Poll the server; waiting for messages related to queries
        public void RetrieveTuples(object obj)
        {
            // obj is the connection StartDequeuer passed in, which is this instance. The first
            // block opens the stream, detects gzip from Content-Encoding, and sets read and write
            // timeouts of one heartbeat interval. It then registers the stream with the watchdog.
            // On failure it notifies disconnect and marks the connection closed; the finally
            // always releases StartDequeuer.
            LiveViewConnectionWebServiceImpl lvConn = (LiveViewConnectionWebServiceImpl)obj;
            bool isCompressed = false;
            BinaryReader br = null;
            Stream str = null;
            try
            {
                HttpWebResponse resp = lvConn.RequestBinaryStream();
                string enc = resp.GetResponseHeader("Content-Encoding");
                if (!string.IsNullOrEmpty(enc) && enc.ToLower().Contains("gzip"))
                {
                    isCompressed = true;
                }
                str = new InterruptableStream(resp.GetResponseStream())
                {
                    ReadTimeout = HeartbeatInterval * 1000,
                    WriteTimeout = HeartbeatInterval * 1000
                };
                // registered so the watchdog can close it
                allStreams.Add(str);
            }
            catch (Exception exc)
            {
                lvConn.traceSrc.TraceEvent(TraceEventType.Error, 3, Strings.LVEErrorOpeningDequeuerStream + ": " + exc.Message);
                lvConn.config.OnDisconnected(lvConn);
                this.closed = true;
                return;
            } finally
            {
                lvConn.initDequeuerThreadWait.Set();
            }
            try
            {
                if (isCompressed)
                {
                    br = new BinaryReader(new GZipStream(str, CompressionMode.Decompress, true));
                }
                else
                {
                    br = new BinaryReader(str);
                }
                // Each pass reads one event byte and then that event's payload. Every case must
                // consume its whole payload, even for unknown query ids, or the next event byte
                // would be read from the middle of a message.
                while (!this.closed)
                {
                    byte queryPopulationEvent = 0;
                    try
                    {
                        queryPopulationEvent = br.ReadByte();
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception) 
                    {
                        // Only one retry is made with a fresh gzip reader; if that read also
                        // fails, the exception goes to the outer handler and the connection is
                        // dropped.
                        if (isCompressed)
                        {
                            // .Net has a bug that, on (some) stream timeouts, will emit an "Unexpected end of file",
                            // but the stream will end up in a consistent state (not mid-byte or anything like that).
                            // Just re-wrap the original stream with a new gzip stream and try again
                            br = GetBinaryStream(isCompressed, str, br);
                            queryPopulationEvent = br.ReadByte();
                        } else
                        {
                            throw;
                        }
                    }
                    // A read that completes after the watchdog has closed the stream is not
                    // trusted. Throwing here sends the thread to the outer handler, which reports
                    // the timeout.
                    if (!watchdogAlive.Value)
                    {
                        throw new FakeThreadAbortException();
                    }
                    // Marks activity for the watchdog's next check; heartbeats count as activity
                    // too.
                    watchdogWait.Value = true;
                    if (queryPopulationEvent == HEARTBEAT)
                    {
                        continue;
                    }
                    // Every non-heartbeat event carries a 16-bit query id. A missing entry leaves
                    // q null, so the payload is parsed but not delivered.
                    short qid = br.ReadInt16();
                    WebServiceQuery q = null;
                    queries.TryGetValue (qid, out q);

                    switch (queryPopulationEvent)
                    {

                        // The schema from the snapshot replaces the query's schema; later add,
                        // update and remove events decode their bytes with it.
                        case BEGIN_SNAPSHOT:
                            Schema snapSchema = ToSchema(br);
                            if (q != null)
                            {
                                q.Schema = snapSchema;
                                q.result.OnBeginSnapshot (snapSchema);
                            }
                            break;

                        case END_SNAPSHOT:
                            if (q != null)
                            {
                                q.result.OnEndSnapshot();
                            }
                            break;

                        // A delete also carries a schema, which replaces the query's schema the
                        // same way a snapshot does.
                        case BEGIN_DELETE:
                            Schema queryDeleteSchema = ToSchema(br);
                            if (q != null)
                            {
                                q.Schema = queryDeleteSchema;
                                q.result.OnBeginDelete(queryDeleteSchema);
                            }
                            break;

                        case END_DELETE:
                            if (q != null)
                            {
                                q.result.OnEndDelete();
                            }
                            break;

                        case END_AGG_MARK:
                            // The mark arrives as a length-prefixed decimal string. A value that
                            // is not a valid long throws, and the outer handler drops the
                            // connection.
                            long aggMark = long.Parse (br.ReadString ());

                            if (q != null) {
                                q.result.OnEndAggMarkEvent (aggMark);
                            }
                            break;

                        case QUERY_EXCEPTION:
                            // A 32-bit code and a message string are turned into the matching
                            // exception type and handed to the query; the stream keeps running
                            // afterwards.
                            int ecode = br.ReadInt32();
                            string emsg = br.ReadString();
                            LiveViewException lvEx = LiveViewException.MakeExceptionFromCode(ecode, string.Format(Strings.LVEFromServer, ecode, emsg));
                            if (q !=  null)
                            {
                                q.result.OnException(lvEx);
                            }
                            break;

                        case TUPLE_REMOVED:
                            // The extended key bytes follow only when the key is 0 and the server
                            // accepts separately transmitted keys. The primary-key tuple is passed
                            // as null, and the extended key is decoded with the query's current
                            // schema.
                            long removeKey = br.ReadInt64(); // 0 if using extended keys
                            byte[] keyData = null;
                            if(removeKey == 0 && this.HasServerCapability(ServerCapability.ACCEPTS_SEPARATELY_TRANSMITTED_EXTENDED_KEYS))
                            {
                                keyData = ReadTupleBytes(br);
                            }
                            if (q != null)
                            {
                                Tuple primaryKeyTuple = null;
                                Tuple extendedKeyTuple = null;
                                if(keyData != null)
                                {
                                    extendedKeyTuple = q.Schema.CreateTuple(keyData, 0, ByteOrder.LITTLE_ENDIAN);
                                }
                                q.result.OnRemoveTuple(removeKey, primaryKeyTuple, extendedKeyTuple, q.FieldComparators);
                            }
                            break;

                        case TUPLE_ADDED:
                            // Layout: 64-bit key, optional extended key bytes (same rule as
                            // removal), then the tuple bytes. Without separate key bytes, the new
                            // tuple itself serves as the key tuple.
                            long insertKey = br.ReadInt64();
                            byte[] extendedKeyData = null;
                            if(insertKey == 0 && this.HasServerCapability(ServerCapability.ACCEPTS_SEPARATELY_TRANSMITTED_EXTENDED_KEYS))
                            {
                                extendedKeyData = ReadTupleBytes(br);
                            }
                            byte[] insertData = ReadTupleBytes(br);
                            if (q != null)
                            {
                                Tuple newTuple = q.Schema.CreateTuple(insertData, 0, ByteOrder.LITTLE_ENDIAN);
                                Tuple extendedKeyTuple = extendedKeyData == null ? newTuple :
                                    q.Schema.CreateTuple(extendedKeyData, 0, ByteOrder.LITTLE_ENDIAN);
                                q.result.OnAddTuple(insertKey, newTuple, extendedKeyTuple, q.FieldComparators);
                            }
                            break;

                        case TUPLE_UPDATED:
                            // Layout: 64-bit key, 16-bit count, that many 16-bit field indexes,
                            // optional extended key bytes, then the tuple bytes. Indexes 0 and 3
                            // yield the schema's first and fourth fields in modifiedFields; for
                            // unknown queries they are read and dropped.
                            long updateKey = br.ReadInt64();
                            short numFields = br.ReadInt16();
                            var modifiedFields = new List<Schema.Field>(numFields);
                            for (short ii = 0; ii < numFields; ii++)
                            {
                                short fieldIndex = br.ReadInt16();
                                if (q != null)
                                {
                                    modifiedFields.Add(q.Schema.Fields[fieldIndex]);
                                }
                            }

                            byte[] updateExtendedKeyData = null;
                            if(updateKey == 0 && this.HasServerCapability(ServerCapability.ACCEPTS_SEPARATELY_TRANSMITTED_EXTENDED_KEYS))
                            {
                                updateExtendedKeyData = ReadTupleBytes(br);
                            }
                            // Tuple length and Tuple data are sent regardless
                            byte[] updateData = ReadTupleBytes(br);

                            if (q != null)
                            {
                                Tuple newTuple = q.Schema.CreateTuple(updateData, 0, ByteOrder.LITTLE_ENDIAN);
                                Tuple extendedKeyTuple = updateExtendedKeyData == null ? newTuple :
                                    q.Schema.CreateTuple(updateExtendedKeyData, 0, ByteOrder.LITTLE_ENDIAN);
                                q.result.OnUpdateTuple(updateKey, newTuple, extendedKeyTuple, modifiedFields, q.FieldComparators);
                            }
                            break;

                        default:
                            // The stream has no general length prefix, so an unknown event cannot
                            // be skipped, and the connection is dropped instead.
                            throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, string.Format(Strings.LVEUnknownEventType, queryPopulationEvent));
                    }

                    if (!watchdogAlive.Value)
                    {
                        throw new FakeThreadAbortException();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures after Close has set closed end quietly. Otherwise the error is traced,
                // OnDisconnected runs once, and the connection is marked closed. If the watchdog
                // caused the failure, each query first gets a timeout exception.
                watchdogWait.Value = true;
                if (!this.closed)
                {
                    lvConn.traceSrc.TraceEvent(TraceEventType.Warning, 0, Strings.LVEDQReadError + ": " + e.Message);
                    lvConn.config.OnDisconnected(lvConn);
                    this.closed = true;
                    watchdogWait.Value = true;
                    if (!watchdogAlive.Value)
                    {
                        foreach (WebServiceQuery query in lvConn.queries.Values)
                        {
                            query.result.OnException(
                                new LiveViewException(LiveViewExceptionCode.CONNECTION_CLOSED,
                                    "Server Connection was closed due to timeout"));
                        }
                    }
                }
            }
            finally
            {
                // Every query still registered gets a CONNECTION_CLOSED exception, so after a
                // watchdog timeout each one receives two OnException calls. Setting watchdogAlive
                // false ends the watchdog loop.
                watchdogWait.Value = true;
                foreach (WebServiceQuery query in lvConn.queries.Values)
                {
                    watchdogWait.Value = true;
                    query.result.OnException(
                        new LiveViewException(LiveViewExceptionCode.CONNECTION_CLOSED, "Server Connection was closed"));
                }
                watchdogWait.Value = true;
                br.Close();
                str.Close();
                watchdogAlive.Value = false;
            }
        }

        /// <summary>
        /// BinaryReader.Read may return fewer bytes than requested, so this loops until the array
        /// is full; a zero-byte read means the stream ended mid-message.
        /// </summary>
        private static void ReadFully(BinaryReader br, byte[] data)
        {
            int count = data.Length;
            int ix = 0;
            while(count > 0)
            {
                int cb = br.Read(data, ix, count);
                if(cb == 0)
                {
                    throw new EndOfStreamException(Strings.LVEEOS);
                }
                ix += cb;
                count -= cb;
            }
        }

        /// <summary>
        /// The schema travels as an XML string with BinaryReader's 7-bit-encoded length prefix.
        /// </summary>
        private static Schema ToSchema(BinaryReader br)
        {
            string schemaXML = br.ReadString();
            return new Schema(schemaXML);
        }

        public IList<ITable> ListTables()
        {
            return ListTables(false);
        }

        /// <summary>
        /// Internal fields are always requested; includeSysTables adds system tables. Each table
        /// description becomes a TableImpl bound to this connection.
        /// </summary>
        public IList<ITable> ListTables(bool includeSysTables)
        {
            ValidateOpen();
            requestDescribetables describeTables = new requestDescribetables();
            describeTables.includeinternalfields = true;
            describeTables.includesystables = includeSysTables;
            request req = MakeRequest(ItemChoiceType.describetables, describeTables);
            response resp = DoHTTPPost(req);
            responseDescribetables listTables = resp.Item as responseDescribetables;
            if(listTables == null)
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType, "ListTables()", ItemChoiceType2.describetables.ToString(),
                    resp.ItemElementName.ToString(), resp.FormatResponse()));
            }
            List<ITable> tables = new System.Collections.Generic.List<ITable>();
            foreach(responseDescribetablesTable tableXML in listTables.table)
            {
                tables.Add(new TableImpl(tableXML, this));
            }
            return tables;
        }

        /// <summary>
        /// Runs only once per connection. closed is set before the disconnect POST, which
        /// DoHTTPPost still sends because it does not check the flag, and this also keeps the
        /// dequeuer's ensuing read error from being reported. Disconnect failures are only traced,
        /// and the dequeuer gets up to 3000 ms to exit before publishers are closed and OnClose
        /// runs.
        /// </summary>
        public void Close()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            request closeRequest = MakeRequest(ItemChoiceType.disconnect, new emptytype());
            try
            {
                DoHTTPPost(closeRequest);
            }
            catch (LiveViewException e)
            {
                traceSrc.TraceEvent(TraceEventType.Verbose, 1, Strings.LVEUnexpectedError + ": " + e.Message);
            }
            if (dequeuerThread != null)
            {
                dequeuerThread.Join(3000);
            }

            // need to make a copy of the publishers list, to avoid tryting to enumerate the collection while removing from it
            List<ITablePublisher> pubs = new List<ITablePublisher>(publishers);
            foreach (ITablePublisher p in pubs)
            {
                p.Close();
            }
            this.config.OnClose(this);
        }

        /// <summary>
        /// Reflects only the local closed flag; no request is sent to the server.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                ValidateOpen();
                return true;
            }
            catch (LiveViewException)
            {
                // the connection is closed
                return false;
            }
        }
        
        /// <summary>
        /// The query gets an id but is not added to queries, so any stream events for that id are
        /// discarded by the dequeuer.
        /// </summary>
        public IQuery DescribeQuery(QueryConfig config)
        {
            short qid = (short)(Interlocked.Increment(ref this.nextQueryID));
            EventBasedWebServiceQuery q = new EventBasedWebServiceQuery(this, config, qid, null);
            q.InitDescribeQuery();
            return q;
        }

        public IQuery ExecuteQuery(QueryConfig config, ObservableQueryResult result)
        {
            short qid = (short)(Interlocked.Increment(ref this.nextQueryID));
            return ExecuteQuery(config, result, qid);
        }

        public IQuery ExecuteQuery(QueryConfig config, EventBasedQueryResult result)
        {
            short qid = (short)(Interlocked.Increment(ref this.nextQueryID));
            return ExecuteQuery(config, result, qid);
        }

        
        /// <summary>
        /// The query is registered before Init so events that arrive right after the server accepts
        /// it can be routed. Init failures go to result.OnException rather than to the caller, and
        /// the query is still returned and stays registered.
        /// </summary>
        internal IQuery ExecuteQuery(QueryConfig config, QueryResult result, short qid)
        {
            if (config == null)
            {
                throw new LiveViewException(LiveViewExceptionCode.REQUIRED_PARAMETER_MISSING, "QueryConfig object is null");
            }
            if (result == null)
            {
                throw new LiveViewException(LiveViewExceptionCode.REQUIRED_PARAMETER_MISSING, "QueryResult object is null");
            }
            WebServiceQuery q = null;
            if (result is EventBasedQueryResult)
            {
                q = new WebServiceQuery(this, config, qid, result);
            } else
            {
                q = new WebServiceQuery(this, config, qid, result);
            }
            queries.Add(qid, q);
            try
            {
                q.Init();
            }
            catch (Exception e)
            {
                result.OnException(new LiveViewException(LiveViewExceptionCode.ERROR_PROCESSING_QUERY, 
                    "An exception occurred while attempting to execute the query", e));
            }
            return q;
        }

        /// <summary>
        /// Runs a snapshot-only DELETE query with a fresh id that is never registered in queries.
        /// The response is not inspected, so only transport or HTTP errors reach the caller.
        /// </summary>
        public void DeleteRows(QueryConfig config)
        {
            ValidateOpen();
            short qid = (short)(Interlocked.Increment(ref this.nextQueryID));
            requestExecquery exec = new requestExecquery();
            exec.qid = qid;
            exec.qidSpecified = true;
            exec.Value = config.QueryString;
            exec.snapshotonly = true;
            exec.querytype = querytype.DELETE;
            request req = MakeRequest(ItemChoiceType.execquery, exec);
            traceSrc.TraceEvent(TraceEventType.Verbose, 0, "Executing query '{0}' on URI {1}",
                exec.Value, this.ConnectionURI);
            response resp = DoHTTPPost(req);           
        }

        /// <summary>
        /// Retrieves the schemas of the target input stream and the response output stream
        /// </summary>
        public SendTupleInfo GetSendTupleInfo(DraraNorURI sbURI, string targetInputStreamName, string responseOutputStreamName)
        {
            
            // Posts to the send-tuple-info resource. An error element in the reply becomes an
            // exception built from its code; otherwise both schemas are rebuilt from their XML.
            sendtupleinforequest sendTupleInfoReq = new sendtupleinforequest();
            if (sbURI != null)
            {
                sendTupleInfoReq.draranorserveruri = sbURI.ToString();
            }
            sendTupleInfoReq.targetinputstreamname = targetInputStreamName;
            sendTupleInfoReq.responseoutputstreamname = responseOutputStreamName;
            sendtupleinforesponse sendTupleInfoResp = (sendtupleinforesponse) this.DoHTTPPost(
                this.sendTupleInfoReqSerializer, this.sendTupleInfoRespSerializer, sendTupleInfoReq, 
                this.sendTupleInfoResource);

            if (sendTupleInfoResp.error != null)
            {
                throw LiveViewException.MakeExceptionFromCode(sendTupleInfoResp.error.code,
                    string.Format(Strings.LVEFromServer, sendTupleInfoResp.error.code, sendTupleInfoResp.error.message));
            }
            Schema targetSchema = Util.XlateSchema(null, null, sendTupleInfoResp.targetschemaxml, false);
            Schema responseSchema = Util.XlateSchema(null, null, sendTupleInfoResp.responseschemaxml, false);
            return new SendTupleInfo(sbURI, targetInputStreamName, responseOutputStreamName, targetSchema, responseSchema);
        }

        /// <summary>
        /// Submit a request to the server. Will block up to the specified timeout for a response.
        /// </summary>
        /// <param name="sbURI"> Optionally tell the server what DraraNor URI to send the tuple through</param>
        /// <param name="targetInputStreamName">Submit the tuple to this Stream in DraraNor</param>
        /// <param name="tuple">The tuple that should be submitted to the server. Must match the schema of the target input stream</param>
        /// <param name="responseOutputStreamName">When the project emits a tuple to this stream, the server will return it. May be null.</param>
        /// <param name="expectedResponseSchema">Expected response schema, or null if not expecting a response</param>
        /// <param name="timeout"> Maximum amount of time to wait for a response from the project</param>
        public Tuple SendTupleAction(DraraNorURI sbURI, string targetInputStreamName,
            Tuple tuple, string responseOutputStreamName, Schema expectedResponseSchema, TimeSpan timeout)
        {
            // The wait is sent in whole milliseconds, so 1.5 ms becomes 1. A response tuple is
            // built only when both a response stream name and an expected schema are given;
            // otherwise the result is null even on success.
            sendtuplerequest sendTupleReq = new sendtuplerequest();
            if (sbURI != null)
            {
                sendTupleReq.draranorserveruri = sbURI.ToString();
            }
            sendTupleReq.targetinputstreamname = targetInputStreamName;
            sendTupleReq.responseoutputstreamname = responseOutputStreamName;
            sendTupleReq.jsontuple = JSONUtil.TupleToJSONString(tuple, JSONUtil.Options.TYPED);
            sendTupleReq.responseWaitMillis = (long)timeout.TotalMilliseconds;
            sendTupleReq.responseWaitMillisSpecified = true;
            sendtupleresponse sendTupleResp = (sendtupleresponse)this.DoHTTPPost(this.sendTupleReqSerializer,
                this.sendTupleRespSerializer, sendTupleReq, this.sendTupleResource);

            if (sendTupleResp.error != null)
            {
                throw LiveViewException.MakeExceptionFromCode(sendTupleResp.error.code, 
                    string.Format(Strings.LVEFromServer, sendTupleResp.error.code, sendTupleResp.error.message));
            }
            Tuple responseTuple = null;
            if (responseOutputStreamName != null && expectedResponseSchema != null)
            {
                try
                {
                    responseTuple = expectedResponseSchema.CreateTuple();
                    JSONUtil.TupleFromJSONString(responseTuple, sendTupleResp.jsontupleresult, false);
                }
                catch (DraraNorException sbe)
                {
                    throw new LiveViewException(LiveViewExceptionCode.PARSING_ERROR,
                        sbe, Strings.LVEJSONDeserializationError,
                        sendTupleResp.jsontupleresult);
                }
            }
            return responseTuple; 
        }

        /// <summary>
        /// The first read posts getversion and caches the result; later reads return the cached
        /// value.
        /// </summary>
        public ServerVersion Version
        {
            get
            {
                if(this.version == null) {
                    this.version = GetVersion();
                }
                return this.version;
            }
        }

        /// <summary>
        /// Results come back in the order of the response's permission list. A reply of another
        /// type makes the direct cast throw InvalidCastException.
        /// </summary>
        public IList<bool> CheckPermissions(List<LiveViewPermission> perms)
        {
            ValidateOpen();
            requestCheckpermissions checkPerms = new requestCheckpermissions();
            requestCheckpermissionsPermission[] permsArray = new requestCheckpermissionsPermission[perms.Count];
            checkPerms.permission = permsArray;
            for(int i = 0; i < perms.Count; i++) {
                permsArray[i] = new requestCheckpermissionsPermission();
                permsArray[i].action = perms[i].Action;
                permsArray[i].type = perms[i].Type;
                permsArray[i].instance = perms[i].Instance;
            }
            request req = MakeRequest(ItemChoiceType.checkpermissions, checkPerms);
            response resp = DoHTTPPost(req);
            responseCheckpermissions respPerms = (responseCheckpermissions)resp.Item;
            List<bool> list = new List<bool>(perms.Count);
            foreach (responseCheckpermissionsPermission p in respPerms.permission)
            {
                list.Add(p.isPermitted);
            }
            return list;
        }

        /// <summary>
        /// Throws on a closed connection or on any reply other than getversion.
        /// </summary>
        private ServerVersion GetVersion()
        {
            ValidateOpen();
            request req = MakeRequest(ItemChoiceType.getversion, new emptytype());
            response resp = DoHTTPPost(req);
            if(resp.ItemElementName != ItemChoiceType2.getversion)
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    string.Format(Strings.LVEUnexpectedResponseType, "GetVersion()", ItemChoiceType2.getversion,
                    resp.ItemElementName.ToString(), resp.FormatResponse()));
            }
            return new ServerVersion((resp.Item as responseGetversion).version);
        }

        /// <summary>
        /// Posts a heartbeat request and ignores the reply; throws if the connection is closed.
        /// </summary>
        private void Heartbeat()
        {
            ValidateOpen();
            request req = MakeRequest(ItemChoiceType.heartbeat, new emptytype());
            response resp = DoHTTPPost(req);
        }

        /// <summary>
        /// Set true by the dequeuer on each read and swapped back to false by each watchdog check;
        /// a false value at a check means nothing was read since the last one.
        /// </summary>
        private AtomicBool watchdogWait = new AtomicBool(false);

        internal response DoHTTPPost(request req)
        {
            return (response)DoHTTPPost(this.requestSerializer, this.responseSerializer, req, 
                this.serviceResource);
        }

        /// <summary>
        /// Uses the XML content type, no chunking and a redirect depth of 0.
        /// </summary>
        internal Object DoHTTPPost(XmlSerializer reqSerializer, XmlSerializer respSerializer, Object req, string serviceURL)
        {
            return DoHTTPPost(reqSerializer.Serialize, respSerializer, req, serviceURL, 0, CONTENTTYPE_XML, false);
        }

        /// <summary>
        /// Redirects are handled by hand so MaybeUpdateBaseUri can read the rebase header. At most
        /// 10 redirects are followed: nestingLevel 11 throws. With compression enabled, the body is
        /// gzipped and marked as such, and the reply is decompressed automatically.
        /// </summary>
        internal Object DoHTTPPost(Action<Stream, Object> serialize, XmlSerializer respSerializer, Object req, string serviceURL, 
            int nestingLevel, string contentType, bool chunked) {
            if(nestingLevel > 10)
            {
                throw new LiveViewException(LiveViewExceptionCode.REDIRECT_TOO_DEEP, "Too many redirects when connecting to '{0}'", serviceURL);
            }
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(serviceURL);
            webReq.Method = "POST";
            webReq.ContentType = contentType;
            webReq.CookieContainer = this.cookieContainer;
            webReq.KeepAlive = false;
            webReq.AllowAutoRedirect = false;
            webReq.SendChunked = chunked;
            webReq.ServicePoint.Expect100Continue = false;
            ApplyAuth(webReq);
            if (this.config.UseCompression)
            {
                webReq.AutomaticDecompression = DecompressionMethods.GZip;
                webReq.Headers.Add(HttpRequestHeader.ContentEncoding, "gzip");
            }
            webReq.PreAuthenticate = true;
            try
            {
                using (Stream inputStream = webReq.GetRequestStream())
                {
                    if (this.config.UseCompression)
                    {
                        // Disposing the GZipStream first writes the gzip trailer before the
                        // enclosing using closes the request stream.
                        using (GZipStream gz = new GZipStream(inputStream, CompressionMode.Compress, false))
                        {
                            serialize(gz, req);
                        }
                    }
                    else
                    {
                        serialize(inputStream, req);
                    }
                }
            }
            catch (WebException we)
            {
                // A failed connect becomes COULD_NOT_CONNECT so callers can tell an unreachable
                // server from a serialization failure.
                if (we.Status == WebExceptionStatus.ConnectFailure)
                {
                    throw new LiveViewException(LiveViewExceptionCode.COULD_NOT_CONNECT, we, 
                        Strings.LVInfoConnectingToServer1, serviceURL, -1, "connect failure");
                }
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVESerializationError, we);
            } catch (Exception e) {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVESerializationError, e);
            }

            HttpWebResponse webResp = null;
            try
            {
                webResp = (HttpWebResponse) webReq.GetResponse();
            }
            catch (WebException we)
            {
                // Any error body is read into the message. A 401 becomes NOT_AUTHORIZED; every
                // other failure becomes NET_ERROR.
                string exceptionMsg = "";
                WebResponse exceptionResp = we.Response;
                if(exceptionResp != null)
                {
                    using (StreamReader excSr = new StreamReader(exceptionResp.GetResponseStream()))
                        exceptionMsg = excSr != null ? excSr.ReadToEnd() : "<no response stream>";
                }
                if (we.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse httpResponse = exceptionResp as HttpWebResponse;

                    if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // Unauthorized will not include any details
                        throw new LiveViewException(LiveViewExceptionCode.NOT_AUTHORIZED, we,
                            Strings.LVInfoConnectingToServer1, serviceURL, -1, "Not Authorized");
                    
                    }
                }
                throw new LiveViewException(LiveViewExceptionCode.NET_ERROR,
                    "Error getting response from server: " + string.Format(Strings.LVEWebError, we.Message, exceptionMsg));
            }
            catch (Exception e)
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, string.Format(Strings.LVEWebRequest, e.Message), e);
            }

            // On 301, 302, 307 or 308 the base may be rebased, and the same request object is
            // serialized again and posted to Location. The retry is never chunked.
            if (webResp.StatusCode == HttpStatusCode.Found || webResp.StatusCode == HttpStatusCode.RedirectKeepVerb
                || webResp.StatusCode == HttpStatusCode.Moved || webResp.StatusCode == (HttpStatusCode)308 /* Permanent Redirect */)
            {
                this.MaybeUpdateBaseUri(webResp);
                return DoHTTPPost(serialize, respSerializer, req, webResp.Headers["Location"], ++nestingLevel, contentType, false);
            }
            // Covers non-OK statuses that GetResponse returns without throwing.
            // LiveViewHttpException carries the status so Connect(sender, e) can report it.
            if (webResp.StatusCode != HttpStatusCode.OK)
            {
                throw new LiveViewHttpException(LiveViewExceptionCode.UNEXPECTED, webResp.StatusCode, webResp.StatusDescription,
                    Strings.LVEWebError, webResp.StatusCode, webResp.StatusDescription);
            }
            // Response cookies are added only while the container is still empty.
            if (cookieContainer.Count == 0)
            {
                cookieContainer.Add(webResp.Cookies);
            }
            // The response stream and the response are both closed whether deserialization
            // succeeds or fails.
            Stream ms = null;
            try
            {
                ms = webResp.GetResponseStream();
                return respSerializer.Deserialize(ms);
            }
            catch (Exception e)
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEDeserializationError, e);
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
                webResp.Close();
            }
        }

        /// <summary>
        /// Sends no query-string arguments.
        /// </summary>
        private object DoHTTPGet(XmlSerializer respSerializer, String username, String pwd, string serviceURL)
        {
            return DoHTTPGet(respSerializer, username, pwd, serviceURL, null);
        }

        private object DoHTTPGet(XmlSerializer respSerializer, String username, String pwd, string serviceURL, 
            IDictionary<string, string> args)
        {
            return DoHTTPGet(respSerializer, username, pwd, serviceURL, args, 0);
        }

        /// <summary>
        /// Arguments are appended to every URL tried, including each redirect target. Unlike POST,
        /// all request failures map to UNEXPECTED with no special case for 401.
        /// </summary>
        private object DoHTTPGet(XmlSerializer respSerializer, String username, String pwd, string serviceURL, 
            IDictionary<string, string> args, int nestingLevel)
        { 
            if (nestingLevel > 10)
            {
                throw new LiveViewException(LiveViewExceptionCode.REDIRECT_TOO_DEEP, "Too many redirects when connecting to '{0}'", serviceURL);
            }
            serviceURL = AddHTMLArgs(serviceURL, args);
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(serviceURL);
            webReq.Method = "GET";
            webReq.ContentType = "application/xml";
            webReq.CookieContainer = this.cookieContainer;
            webReq.KeepAlive = false;
            webReq.ServicePoint.Expect100Continue = false;
            webReq.AllowAutoRedirect = false;
            ApplyAuth(webReq);
            if (this.config.UseCompression)
            {
                webReq.AutomaticDecompression = DecompressionMethods.GZip;
            }
            HttpWebResponse webResp = null;
            try 
            {
                webResp = (HttpWebResponse) webReq.GetResponse();
            } catch(Exception e) 
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, string.Format(Strings.LVEWebRequest, e.Message), e);
            }

            if (webResp.StatusCode == HttpStatusCode.Found || webResp.StatusCode == HttpStatusCode.RedirectKeepVerb
                || webResp.StatusCode == HttpStatusCode.Moved || webResp.StatusCode == (HttpStatusCode)308 /* Permanent Redirect */)
            {
                this.MaybeUpdateBaseUri(webResp);
                return DoHTTPGet(respSerializer, username, pwd, webResp.Headers["Location"], args, ++nestingLevel);
            }
            if (webResp.StatusCode != HttpStatusCode.OK)
            {
                throw new LiveViewHttpException(LiveViewExceptionCode.UNEXPECTED, webResp.StatusCode, webResp.StatusDescription,
                    Strings.LVEWebError, webResp.StatusCode, webResp.StatusDescription);
            }
            if (cookieContainer.Count == 0)
            {
                cookieContainer.Add(webResp.Cookies);
            }
            Stream ms = null;
            try
            {
                ms = webResp.GetResponseStream();
                return respSerializer.Deserialize(ms);
            } catch(Exception e) {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEDeserializationError, e);
            } finally {
                if(ms != null) {
                    ms.Close();
                }
                webResp.Close();
            }
        }

        private void MaybeUpdateBaseUri(HttpWebResponse webResponse)
        {
            if (this.skipBaseUpdate)
            {
                return;
            }
            string newBase = webResponse.Headers["X-LV-Base"];
            if (string.IsNullOrWhiteSpace(newBase))
            {
                return;
            }
            if ((webResponse.ResponseUri.Scheme == "https") && !newBase.StartsWith("https") && !newBase.StartsWith("lvs"))
            {
                throw new System.Security.SecurityException("HTTP downgrade redirects are not allowed");
            }
            if (newBase.StartsWith("lv://") || newBase.StartsWith("lvs://"))
            {
                newBase = "http" + newBase.Substring(2);
            }
            if (!newBase.StartsWith ("http://") && !newBase.StartsWith ("https://")) {
                throw new System.Security.SecurityException ("Not a valid redirect. Redirects must be to http or https only.");
            }
            if (!newBase.EndsWith ("/")) {
                newBase += "/";
            }
            this.ConnectionURI = newBase;
            this.UpdateUris(newBase);
            if (this.UriUpdated != null)
            {
                this.UriUpdated(this, new UriUpdatedArgs (newBase));
            }
        }

        /// <summary>
        /// Permits up to 10 re-requests on 308 responses.
        /// </summary>
        HttpWebResponse RequestBinaryStream()
        {
            return this.RequestBinaryStreamImpl(this.streamResource, 10);
        }

        /// <summary>
        /// Other redirects are followed automatically here, and TCP keep-alive probes start after
        /// 10 s idle, at 1 s intervals. gzip is only requested, not decoded, so RetrieveTuples
        /// checks Content-Encoding itself. The caller owns the returned response and its stream.
        /// </summary>
        HttpWebResponse RequestBinaryStreamImpl(string streamResource, int retries)
        {
            HttpWebRequest webReq = (HttpWebRequest) HttpWebRequest.Create(streamResource);
            webReq.Method = "GET";
            webReq.ContentType = "application/xml";
            webReq.CookieContainer = this.cookieContainer;
            webReq.KeepAlive = false;
            webReq.ServicePoint.Expect100Continue = false;
            webReq.ServicePoint.SetTcpKeepAlive(true, 10000, 1000);
            webReq.AllowAutoRedirect = true;
            ApplyAuth(webReq);
            if (this.config.UseCompression)
            {
                webReq.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
            }

            HttpWebResponse webResp = null;
            try
            {
                webResp = (HttpWebResponse)webReq.GetResponse();
            }
            catch (WebException we)
            {
                // A 308 is retried against its Location with one fewer retry left; any other
                // failure is thrown with its status and body text.
                webResp = (HttpWebResponse) we.Response;
                if (webResp.StatusCode == (HttpStatusCode)308 /* Permanent Redirect */ && retries > 0)
                {
                    // re-request on the redirect URI
                    return this.RequestBinaryStreamImpl(webResp.Headers["Location"], retries - 1);
                }
                string exceptionMsg = webResp.StatusDescription;
                WebResponse exceptionResp = we.Response;
                if (exceptionResp != null)
                {
                    using (StreamReader excSr = new StreamReader(exceptionResp.GetResponseStream()))
                    exceptionMsg = exceptionMsg + ": " + excSr.ReadToEnd();
                }
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, string.Format(Strings.LVEWebError, webResp.StatusCode, 
                    exceptionMsg));
            }
            if (webResp.StatusCode != HttpStatusCode.OK)
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, string.Format(Strings.LVEWebError, webResp.StatusCode, webResp.StatusDescription));
            }
            if (webResp != null)
            {
                if (cookieContainer.Count == 0)
                {
                    cookieContainer.Add(webResp.Cookies);
                }
            }
            return webResp;
        }

        /// <summary>
        /// With no configured authentication, a Kerberos/NTLM helper with UseKerberosTickets off is
        /// used. Any helper must implement IAppliableLveViewAuth.
        /// </summary>
        private void ApplyAuth(HttpWebRequest webRequest)
        {
            ILiveViewAuth auth = this.config.Authentication;
            if (auth == null)
            {
                auth = new LiveViewKerberosNtlmAuth();
                ((LiveViewKerberosNtlmAuth)auth).UseKerberosTickets = false;
            }
            if (!(auth is IAppliableLveViewAuth))
            {
                throw new System.InvalidOperationException("ConnectionConfig.Authentication is not a valid authentication helper");
            }
            ((auth as IAppliableLveViewAuth)).ApplyAuth(webRequest);
        }

        public static String AddHTMLArgs(string url, IDictionary<string, string> args)
        {
            if (args == null)
            {
                return url;
            }
            StringBuilder sb = new StringBuilder(url);
            char sep = (url.IndexOf('?') == -1 ? '?' : '&');
            foreach (string k in args.Keys)
            {
                sb.Append(sep);
                sb.Append(k);
                sb.Append('=');
                sb.Append(args[k]);
                sep = '&';
            }
            return sb.ToString();
        }

        /// <summary>
        /// Throws CONNECTION_CLOSED once Close or a stream failure has set closed.
        /// </summary>
        internal void ValidateOpen()
        {
            if(closed)
            {
                throw new LiveViewException(LiveViewExceptionCode.CONNECTION_CLOSED, Strings.LVEConnectionClosed);
            }
        }

        /// <summary>
        /// Writes the same text to the trace source, to Trace listeners and to the console.
        /// </summary>
        internal void ensureOut(String s)
        {
            this.traceSrc.TraceEvent(TraceEventType.Information, 100, "Debug-trace: " + s);
            Trace.WriteLine(s);
            Console.WriteLine(s);
        }

        /// <summary>
        /// Wraps one request body with its element choice, as the request type's Item and
        /// ItemElementName pair expects.
        /// </summary>
        internal request MakeRequest(ItemChoiceType ict, Object item = null)
        {
            return new request()
            {
                ItemElementName = ict,
                Item = item
            };
        }

        /// <summary>
        /// After removal, stream events for this id are read and discarded.
        /// </summary>
        internal void RemoveQuery(short qid) 
        {
            queries.Remove(qid);
        }

        /// <summary>
        /// Reads a 32-bit length followed by that many bytes and rejects negative lengths. Up to 64
        /// KiB is read straight into an exact-size array. A length of 200000 is copied in at least
        /// four reads (three of 65536 bytes and one of 3392) through a 64 KiB buffer.
        /// </summary>
        private static byte[] ReadTupleBytes(BinaryReader br) 
        {
            int count = br.ReadInt32();
            if (count < 0)
            {
                throw new InvalidDataException("Invalid tuple length: " + count);
            }
            const int chunkSize = 64 * 1024;
            if (count <= chunkSize)
            {
                byte[] data = new byte[count];
                ReadFully(br, data);
                return data;
            }
            // grow the buffer only as data actually arrives
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buf = new byte[chunkSize];
                int remaining = count;
                while (remaining > 0)
                {
                    int cb = br.Read(buf, 0, Math.Min(buf.Length, remaining));
                    if (cb == 0)
                    {
                        throw new EndOfStreamException(Strings.LVEEOS);
                    }
                    ms.Write(buf, 0, cb);
                    remaining -= cb;
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reflects the set InitServerCaps built at connect time, or the empty default for servers
        /// older than 1.4.0.
        /// </summary>
        public bool HasServerCapability(ServerCapability cap) {
            return this.serverCapabilities.Contains(cap);
        }

        public IAlertManager AlertManager
        {

            // Created on first access and bound to this connection.
            get
            {
                if (alertManager == null)
                {
                    alertManager = new Alerts.Impl.AlertManagerImpl(this);
                }
                return alertManager;
            }
        }

        /// <summary>
        /// Refused under a multi-connection and for tables without PUBLISH. V2 is used when the
        /// server advertises PUBLISH_V2. A zero buffer size or zero flush interval selects the
        /// low-latency publisher; otherwise the buffered one is used. The result is tracked for
        /// Close.
        /// </summary>
        public ITablePublisher GetTablePublisher(ITable table, string publisherName, int bufferSize, TimeSpan flushInterval)
        {
            if (this.MultiConnection != null)
            {
                throw new LiveViewException(LiveViewExceptionCode.NOT_SUPPORTED_IN_MULTICONNECT, "Publish is not supported with multi-connection");
            }
            if (!table.Capabilities.Contains(TableCapability.PUBLISH))
            {
                throw new LiveViewException (LiveViewExceptionCode.TABLE_REQUIRES_UNSUPPORTED_CAPABILITIES, 
                    "Table does not support publishing");
            }
            AbstractTablePublisher.PublisherVersion pubVersion = AbstractTablePublisher.PublisherVersion.V1;
            if (this.serverCapabilities.Contains (ServerCapability.PUBLISH_V2)) {
                pubVersion = AbstractTablePublisher.PublisherVersion.V2;
            }
            ITablePublisher result;
            if (bufferSize == 0 || TimeSpan.Zero.Equals(flushInterval))
            {
                result = new LowLatencyTablePublisher (this.publishResource, pubVersion, this, table, publisherName);
            }
            else
            {
                result = new BufferedTablePublisher (this.publishResource, pubVersion, this, table, publisherName, 
                    bufferSize, flushInterval);
            }
            this.publishers.Add(result);
            return result;
        }

        /// <summary>
        /// Removes the publisher from the list Close iterates.
        /// </summary>
        internal void RemoveTablePublisher(ITablePublisher pub) {
            this.publishers.Remove(pub);
        }

        /// <summary>
        /// Created on first call and then reused.
        /// </summary>
        public ITableAdminManager GetTableAdminManager()
        {
            if(tableMgr == null)
            {
                tableMgr = new TableAdminMgrImpl(this);
            }
            return tableMgr;
        }

        /// <summary>
        /// The capability check comes before the open check, so a server without cluster groups
        /// fails the same way whether or not the connection is closed.
        /// </summary>
        public ISet<string> GetKnownSettableAlertGroups()
        {
            if (!this.HasServerCapability (ServerCapability.ALERT_WITH_CLUSTER_GROUP)) {
                throw new LiveViewException (LiveViewExceptionCode.ALERT_SERVICE_ERROR, "Alert Groups are not enabled on this server");
            }
            this.ValidateOpen ();
            request req = MakeRequest (ItemChoiceType.getsetableknownalertgroups, new emptytype ());
            response resp = DoHTTPPost (req);
            if (resp.ItemElementName != ItemChoiceType2.setablealertgroups) {
                throw new LiveViewException (LiveViewExceptionCode.UNEXPECTED,
                    string.Format (Strings.LVEUnexpectedResponseType, "GetKnownSettableAlertGroups()", ItemChoiceType2.setablealertgroups,
                        resp.ItemElementName.ToString (), resp.FormatResponse ()));
            }
            return new HashSet<string> ((resp.Item as responseSetablealertgroups).alertgroup);
        }

        /// <summary>
        /// Delegates to Close, so disposing more than once has no further effect.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
    }
}
