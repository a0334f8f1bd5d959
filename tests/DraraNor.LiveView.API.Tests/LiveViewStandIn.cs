// A stand-in for the LiveView server, written from the calls the client makes: it answers the
// XML service requests (connect, get-version, describe-tables, exec-query, describe-query,
// cancel-query, disconnect), the connection-info and client-capabilities GETs, send-tuple and
// send-tuple-info, and serves the binary query stream. Requests are read and answers written as
// plain XML, not with the client's message classes, so the wire format itself is checked.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DraraNor.LiveView.API.Tests
{
    /// <summary>
    /// Accepts requests on one background thread and handles each one on its own thread, because
    /// the query stream request stays open for the whole test while service calls keep arriving.
    /// Requests and Gets are concurrent queues, written by handler threads and read by the test
    /// thread.
    /// </summary>
    internal sealed class LiveViewStandIn : IDisposable
    {
        /// <summary>
        /// First byte of each stream message, written by tests through Push. ServeStream also
        /// writes HEARTBEAT itself.
        /// </summary>
        internal const byte BEGIN_SNAPSHOT = 1, END_SNAPSHOT = 2, TUPLE_ADDED = 3, TUPLE_UPDATED = 4,
            TUPLE_REMOVED = 5, QUERY_EXCEPTION = 6, HEARTBEAT = 7;

        /// <summary>
        /// Set by Reply on the connect answer, and looked for on the stream GET.
        /// </summary>
        private const string SESSION_COOKIE = "LVSESSION";

        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Filled by Push and drained by ServeStream. CompleteAdding, on disconnect or Dispose,
        /// ends the stream loop once the queue is empty.
        /// </summary>
        private readonly BlockingCollection<byte[]> streamQueue = new BlockingCollection<byte[]>();
        /// <summary>
        /// Sent as the connect unique-id and as the cookie value, so a match on the stream GET
        /// shows the client reused its session.
        /// </summary>
        private readonly string sessionId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Written by Dispose and read by the listener and stream threads, hence volatile.
        /// </summary>
        private volatile bool stopped = false;

        /// <summary>Every XML body posted to the server, in order.</summary>
        internal readonly ConcurrentQueue<XElement> Requests = new ConcurrentQueue<XElement>();

        /// <summary>Every GET path with its query, in order.</summary>
        internal readonly ConcurrentQueue<string> Gets = new ConcurrentQueue<string>();

        /// <summary>True once the stream was asked for with the session cookie of connect.</summary>
        internal volatile bool StreamHadSessionCookie = false;

        /// <summary>
        /// Answers a service request (its one child element) with the inner XML of the response;
        /// null leaves the default answer.
        /// </summary>
        internal Func<XElement, XElement> Answer = _ => null;

        /// <summary>
        /// Chosen in the constructor and fixed from then on.
        /// </summary>
        internal int Port { get; private set; }

        /// <summary>
        /// A new LiveViewURI on each get, built from the loopback address and Port.
        /// </summary>
        internal LiveViewURI URI { get { return new LiveViewURI("127.0.0.1", Port); } }

        /// <summary>Schema XML of the one table, "Orders", with an internal field.</summary>
        internal const string TABLE_SCHEMA =
            "<schema name=\"Orders\"><field name=\"id\" type=\"long\"/><field name=\"item\" type=\"string\"/>" +
            "<field name=\"qty\" type=\"int\"/><field name=\"CQSInternalID\" type=\"long\"/></schema>";

        /// <summary>Schema XML of the rows of a query on Orders.</summary>
        internal const string QUERY_SCHEMA =
            "<schema><field name=\"id\" type=\"long\"/><field name=\"item\" type=\"string\"/><field name=\"qty\" type=\"int\"/></schema>";

        internal LiveViewStandIn()
        {
            // The free port found is released before the listener binds it, so another process
            // may take it in between: then another port is tried.
            for (int attempt = 1; ; attempt++)
            {
                // Port 0 lets the operating system pick a free port, read back from LocalEndpoint.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // Clears the prefix of a failed attempt so that only the current port is listened
                // on.
                listener.Prefixes.Clear();
                listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                try
                {
                    // A socket or listener error retries with a new port for the first nine
                    // attempts. The tenth failure, or any other exception, leaves the constructor.
                    listener.Start();
                    break;
                }
                catch (Exception e) when (attempt < 10 && (e is SocketException || e is HttpListenerException))
                {
                }
            }
            // A background thread, so an undisposed server cannot keep the test process alive.
            Thread t = new Thread(Listen) { IsBackground = true, Name = "LiveView stand-in" };
            t.Start();
        }

        /// <summary>The requests posted whose child element has this name.</summary>
        internal List<XElement> RequestsNamed(string name)
        {
            // Each posted body wraps a request element. SelectMany over the children finds those
            // with this name across all bodies, in posting order.
            return Requests.SelectMany(r => r.Elements(name)).ToList();
        }

        /// <summary>Queues one message on the binary query stream.</summary>
        internal void Push(Action<BinaryWriter> write)
        {
            // BinaryWriter is little-endian and writes strings with a length prefix.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8, true))
                {
                    write(w);
                }
                // The writer is disposed first, so its bytes are flushed into ms; leaveOpen keeps
                // ms usable for ToArray.
                streamQueue.Add(ms.ToArray());
            }
        }

        private void Listen()
        {
            while (!stopped)
            {
                HttpListenerContext ctx;
                try
                {
                    // GetContext blocks until a request arrives. After Stop or Close it throws,
                    // and the catch ends this thread.
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // One thread per request, since ServeStream blocks for the life of the stream.
                new Thread(() => Handle(ctx)) { IsBackground = true }.Start();
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                // The path without the query string; Gets records the full path and query.
                string path = ctx.Request.Url.AbsolutePath;
                if (ctx.Request.HttpMethod == "GET")
                {
                    Gets.Enqueue(ctx.Request.Url.PathAndQuery);
                    // The binary query stream, served on this thread until it ends.
                    if (path == "/lv/client/retrieve-session-queries.bin")
                    {
                        ServeStream(ctx);
                        return;
                    }
                    if (path == "/lv/client/connectionInfo.xml")
                    {
                        // The connect test expects SeparatelyTransmittedExtendedKeys to map to a
                        // client capability; the other names must not break the connect.
                        Reply(ctx, new XElement("connection-info", new XElement("capabilities",
                            new XElement("capability", "lv.server.Capabilities$ClientVersionAware"),
                            new XElement("capability", "lv.server.Capabilities$SeparatelyTransmittedExtendedKeys"),
                            new XElement("capability", "lv.server.Capabilities$NotKnownToTheClient"))));
                        return;
                    }
                    if (path == "/lv/client/client-capabilities.xml")
                    {
                        Reply(ctx, new XElement("simple-response", new XAttribute("status", "success")));
                        return;
                    }
                    // Any other GET gets a 404 with no body.
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                    return;
                }
                XElement body;
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    // Every non-GET body must be XML. A parse failure goes to the catch, which
                    // aborts the response.
                    body = XElement.Parse(sr.ReadToEnd());
                }
                // Recorded before answering, so when a client call returns, the test already finds
                // its request in Requests.
                Requests.Enqueue(body);
                if (path == "/lv/client/service.xml")
                {
                    XElement item = body.Elements().First();
                    // The first child is the request. A test's Answer wins, else DefaultAnswer is
                    // used. Only the connect reply sets the session cookie.
                    Reply(ctx, new XElement("response", new XAttribute("status", "success"), Answer(item) ?? DefaultAnswer(item)), item.Name.LocalName == "connect");
                    if (item.Name.LocalName == "disconnect")
                    {
                        // Ends the stream, but only after the disconnect reply has been sent.
                        streamQueue.CompleteAdding();
                    }
                }
                else if (path == "/lv/client/sendtupleinfo.xml")
                {
                    // The schemas are sent as XML text, not as child elements.
                    Reply(ctx, new XElement("send-tuple-info-response",
                        new XElement("target-schema-xml", "<schema><field name=\"id\" type=\"long\"/><field name=\"note\" type=\"string\"/></schema>"),
                        new XElement("response-schema-xml", "<schema><field name=\"id\" type=\"long\"/><field name=\"status\" type=\"string\"/></schema>")));
                }
                else if (path == "/lv/client/sendtuple.xml")
                {
                    // Echoes the id from the posted JSON tuple and adds a fixed status.
                    Reply(ctx, new XElement("send-tuple-response",
                        new XElement("json-tuple-result", "{\"id\":" + JsonLongField(body.Element("json-tuple").Value, "id") + ",\"status\":\"stored\"}")));
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
            }
            catch (Exception)
            {
                // Abort drops the connection, so the client sees a failure rather than a hang. The
                // inner catch covers a response that is already closed.
                try { ctx.Response.Abort(); } catch (Exception) { }
            }
        }

        /// <summary>The digits of a long field in a flat JSON object, e.g. 7 from {"id":7}.</summary>
        private static string JsonLongField(string json, string name)
        {
            // For {"id": 42,"note":"rush"}, start falls on the space after the colon and end on
            // the comma, so the slice " 42" trims to 42. A missing name makes at -1, and IndexOf
            // then throws ArgumentOutOfRangeException, which Handle turns into an abort.
            int at = json.IndexOf("\"" + name + "\"", StringComparison.Ordinal);
            int start = json.IndexOf(':', at) + 1;
            int end = start;
            // Only digits, minus signs and spaces are taken, so the scan stops at a comma or a
            // closing brace.
            while (end < json.Length && (char.IsDigit(json[end]) || json[end] == '-' || json[end] == ' '))
            {
                end++;
            }
            return json.Substring(start, end - start).Trim();
        }

        /// <summary>
        /// Each answer is an element named like its request, and Handle places it inside the
        /// success response.
        /// </summary>
        private XElement DefaultAnswer(XElement item)
        {
            switch (item.Name.LocalName)
            {
                case "connect":
                    return new XElement("connect", new XElement("unique-id", sessionId));
                case "get-version":
                    long v = (1L << 48) + (6L << 32);
                    return new XElement("get-version", new XElement("version",
                        new XAttribute("version-number", v), new XAttribute("version-string", "1.6.0")));
                case "describe-tables":
                    // The schema includes the internal field only when the request asks for it.
                    bool withInternal = (string)item.Attribute("include-internal-fields") == "true";
                    return new XElement("describe-tables", new XElement("table",
                        new XAttribute("id", "Orders"), new XAttribute("description", "Open orders"),
                        new XElement("schema-xml", withInternal ? TABLE_SCHEMA : QUERY_SCHEMA,
                            new XElement("key-fields", new XElement("key-field", "id"))),
                        new XElement("query-languages", "LIVEVIEW,SQL"),
                        new XElement("capabilities", "SNAPSHOT, CONTINUOUS, NOT_A_CAPABILITY")));
                case "exec-query":
                case "describe-query":
                    return new XElement(item.Name.LocalName,
                        item.Name.LocalName == "exec-query" ? new XAttribute("qid", (string)item.Attribute("qid")) : null,
                        new XElement("schema-xml", QUERY_SCHEMA, new XElement("key-fields", new XElement("key-field", "id"))));
                case "cancel-query":
                    return new XElement("cancel-query");
                // Other requests, such as disconnect, get an empty element of the same name.
                default:
                    return new XElement(item.Name.LocalName);
            }
        }

        private void Reply(HttpListenerContext ctx, XElement answer, bool setSession = false)
        {
            // Serialized without indentation, with ContentLength64 set before the body is written.
            byte[] data = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
            if (setSession)
            {
                // Path=/ so the client sends the cookie back on the stream GET as well.
                ctx.Response.AppendHeader("Set-Cookie", SESSION_COOKIE + "=" + sessionId + "; Path=/");
            }
            ctx.Response.ContentType = "application/xml";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        private void ServeStream(HttpListenerContext ctx)
        {
            Cookie c = ctx.Request.Cookies[SESSION_COOKIE];
            // True only when the cookie value equals this server's session id.
            StreamHadSessionCookie = c != null && c.Value == sessionId;
            ctx.Response.ContentType = "application/octet-stream";
            // Chunked, since the stream has no known length.
            ctx.Response.SendChunked = true;
            Stream output = ctx.Response.OutputStream;
            try
            {
                // a first heartbeat sends the headers, so the client's stream opens at once
                output.WriteByte(HEARTBEAT);
                output.Flush();
                // IsCompleted is true only once adding is closed and the queue is empty, so
                // messages queued before a disconnect are still sent.
                while (!stopped && !streamQueue.IsCompleted)
                {
                    byte[] message;
                    // After a one-second wait with no message, a heartbeat is sent instead. An
                    // idle stream keeps writing, so a client that went away shows up as a write
                    // failure.
                    if (!streamQueue.TryTake(out message, 1000))
                    {
                        message = new byte[] { HEARTBEAT };
                    }
                    output.Write(message, 0, message.Length);
                    output.Flush();
                }
                ctx.Response.Close();
            }
            catch (Exception)
            {
                try { ctx.Response.Abort(); } catch (Exception) { }
            }
        }

        public void Dispose()
        {
            stopped = true;
            // CompleteAdding may already have been called on disconnect, and calling it again
            // would throw InvalidOperationException.
            if (!streamQueue.IsAddingCompleted)
            {
                streamQueue.CompleteAdding();
            }
            // Stopping the listener makes GetContext throw, which ends Listen.
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }
}
