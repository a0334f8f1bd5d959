/*
 * Runs a small WebSocket server for proxies in the same process, on the first IPv4 address that
 * localhost resolves to. A background thread binds a listening socket to a port the OS picks,
 * publishes that endpoint, and then accepts connections one at a time. Register waits for the
 * endpoint and hands out a ws URI ending in a new GUID. Each accepted socket becomes a Session
 * that reads the HTTP upgrade request, matches its GUID path to a registered SessionInfo, replies
 * with the switching response and then decodes masked text frames into callback strings. Outgoing
 * frames are queued and written by a sender thread per session, so Send never blocks on the
 * socket.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// A WebSocket server capable of handling multiple connections, each providing HTML proxies a single
	/// communication channel with the Elteno analysis.
	/// To optimize performance binary messages are base64 encoded and delivered as strings.
	/// </summary>
	internal sealed class WebSocketServer : IDisposableService
    {
        /// <summary>
        /// Appended to the client's Sec-WebSocket-Key before hashing to form Sec-WebSocket-Accept,
        /// as the WebSocket handshake requires.
        /// </summary>
        private const string MagicKey = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(WebSocketServer));
        /// <summary>
        /// SHA-1 is the hash that the WebSocket handshake defines for the accept key.
        /// </summary>
        private static readonly HashAlgorithm hashAlgorithm = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Sha1);
        /// <summary>
        /// Coordinates the accept loop with the accept callback and with Dispose, through
        /// acceptCompleted and disposed.
        /// </summary>
        private readonly object listenerLock = new object();
        /// <summary>
        /// Guards localEndpoint; Register waits on this lock until Run publishes the bound
        /// endpoint.
        /// </summary>
        private readonly object localEndpointLock = new object();
        /// <summary>
        /// Keyed by the URI that Register returns. The handshake finds entries by the GUID stored
        /// in them, and each entry's Session is filled in once a client connects.
        /// </summary>
        private readonly ConcurrentDictionary<Uri, SessionInfo> sessions = new ConcurrentDictionary<Uri, SessionInfo>();
        /// <summary>
        /// Set by the accept callback and reset by the accept loop, so the loop starts a new
        /// BeginAccept only after the previous accept has completed.
        /// </summary>
        private bool acceptCompleted;
        private volatile bool disposed;
        private IPEndPoint localEndpoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketServer"/> class.
        /// </summary>
        public WebSocketServer()
        {
            // Spinup our background server so that we may serve HTML.
            Thread serverRunnerThread = new Thread(Run);
            // The thread creates the listener, and Register calls block until it has bound.
            BackgroundThread.SetupBackgroundThread("WebSocketServer Thread", serverRunnerThread);
        }

        /// <summary>
        /// Creates a proxy for communicating with the WebSocket server.
        /// </summary>
        /// <returns></returns>
        public WebSocketProxy CreateProxy()
        {
            return new WebSocketProxy(this);
        }

        /// <summary>
        /// Asynchronously disposes all WebSocket connections and the server itself.
        /// </summary>
        public void Dispose()
        {
            // Works on a snapshot of the values. Each Session.Dispose detaches itself from its
            // SessionInfo, sends a close frame if still connected and closes its socket.
            foreach (SessionInfo session in sessions.Values.ToList())
            {
                if (session.Session != null)
                {
                    session.Session.Dispose();
                }
            }

            // Setting disposed under the lock and pulsing wakes the accept loop, so Run leaves its
            // loop and its using block closes the listening socket.
            lock (this.listenerLock)
            {
                this.disposed = true;
                Monitor.PulseAll(this.listenerLock);
            }
        }

        /// <summary>
        /// Registers a session with the WebSocket server, the server will callback into the session when messages are recieved.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="onConnectionEstablished"></param>
        /// <returns></returns>
        public Uri Register(Action<string> callback, Action onConnectionEstablished)
        {
            IPEndPoint endpoint;
            // Wakes on the pulse from Run or after 100 ms and reads the endpoint again. The loop
            // also ends when disposed becomes true, which Run's finally sets if binding fails.
            lock (this.localEndpointLock)
            {
                endpoint = localEndpoint;
                while (!this.disposed && endpoint == null)
                {
                    endpoint = localEndpoint;
                    Monitor.Wait(this.localEndpointLock, 100);
                }
            }

            // A null endpoint means the server was disposed, or Run stopped, before a socket was
            // bound.
            if (endpoint == null)
            {
                throw ExceptionHelper.InvalidOperation("The WebSocketServer has failed to bind to a local endpoint");
            }

            Guid uniqueId = Guid.NewGuid();
            Uri uri = new Uri(Localization.FormatInvariant("ws://{0}:{1}/{2}", endpoint.Address, endpoint.Port, uniqueId));

            var sessionInfo = new SessionInfo(uniqueId, callback, onConnectionEstablished);
            // The indexer would overwrite an existing key, but every key is new because it
            // contains a fresh GUID.
            this.sessions[uri] = sessionInfo;

            return uri;
        }

        /// <summary>
        /// Sends a message to the specified address.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="text"></param>
        /// <returns><see langword="true"/> if such a URI has been registered and the connection
        /// has been established; otherwise <see langword="false"/></returns>
        public bool Send(Uri uri, string text)
        {
            // Session is null until a client's handshake attaches it and again after that session
            // is disposed; both cases return false.
            if (this.sessions.TryGetValue(uri, out SessionInfo info))
            {
                var session = info.Session;
                if (session != null)
                {
                    // This only queues the frame, so true means it was queued, not that it was
                    // delivered.
                    session.SendTextFrame(text);
                    return true;
                }
            }

            return false;
        }

        public void Unregister(Uri uri)
        {
            // Removing the entry makes sends fail and stops later handshakes from matching this
            // GUID; a Session that is already connected keeps its socket and its callbacks.
            this.sessions.TryRemove(uri, out _);
        }

        private void Run()
        {
            Logger.Debug("Web Socket Server: Starting...");
            try
            {
                // Setup a socket on the loopback interface to listen for us.
                IPAddress address = Dns.GetHostEntry("localhost").AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork);

                // The address comes from the first IPv4 entry for localhost; First throws if there
                // is none.
                Logger.DebugFormat("Web Socket Server: Attempt to create socket using address {0}.", address);

                using (Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // We bind to port 0 to get assigned any port.
                    server.Bind(new IPEndPoint(address, 0));
                    // Up to 100 connections may wait in the backlog while one accept is handled.
                    server.Listen(100);

                    Logger.DebugFormat("Web Socket Server: Successfully created socket bound to endpoint {0}.", server.LocalEndPoint);

                    lock (this.localEndpointLock)
                    {
                        // Publishing under the lock and pulsing releases every Register call that
                        // is waiting for the endpoint.
                        this.localEndpoint = (IPEndPoint)server.LocalEndPoint;
                        Monitor.PulseAll(this.localEndpointLock);
                    }

                    while (!this.disposed)
                    {
                        // The callback runs on a pool thread. The wait below keeps exactly one
                        // accept outstanding at a time.
                        server.BeginAccept(ar =>
                                               {
                                                   // After disposal the callback returns without ending
                                                   // the accept or creating a session.
                                                   if (this.disposed)
                                                   {
                                                       return;
                                                   }

                                                   lock (this.listenerLock)
                                                   {
                                                       // Signals the loop before EndAccept, so the next
                                                       // accept can start while this connection is being
                                                       // set up.
                                                       this.acceptCompleted = true;
                                                       Monitor.PulseAll(this.listenerLock);
                                                   }

                                                   Socket worker = ((Socket)ar.AsyncState).EndAccept(ar);

                                                   // Setup a new session.
                                                   Session session = new Session(worker, this);
                                                   // The handshake continues asynchronously. Afterwards
                                                   // the session can be reached only through the
                                                   // SessionInfo it attaches itself to.
                                                   session.BeginHandshake();
                                               }, server);

                        lock (this.listenerLock)
                        {
                            // The loop guards against spurious wakeups and also ends when Dispose
                            // pulses.
                            while (!this.acceptCompleted && !this.disposed)
                            {
                                Monitor.Wait(this.listenerLock);
                            }

                            // Reset so that the next iteration waits for its own accept.
                            this.acceptCompleted = false;
                        }
                    }
                }
            }
            catch (SecurityException e)
            {
                Logger.Error("Web Socket Server: Could not create socket.", e);
            }
            catch (SocketException e)
            {
                Logger.Error("Web Socket Server: Runner thread terminated.", e);
            }
            finally
            {
                Logger.Debug("Web Socket Server: Stopped.");
                // Marking the server disposed on every exit path makes waiting Register calls stop
                // and throw instead of waiting forever.
                this.disposed = true;
            }
        }

        /// <summary>
        /// One accepted client connection. Bytes are received into buffer starting at bufferOffset.
        /// The HTTP request text is collected in sb until the handshake completes, and after that
        /// the bytes are parsed as frames. Text from continuation frames collects in messageBuilder
        /// until a final frame. A dedicated thread drains sendBuffers to the socket.
        /// </summary>
        private class Session : IDisposable
        {
            /// <summary>
            /// A stateful UTF-8 decoder, so a character split across two handshake reads still
            /// decodes correctly.
            /// </summary>
            private readonly Decoder decoder;
            /// <summary>
            /// Holds frames that are ready to send; it is also the lock and monitor shared by
            /// producers and the sender thread.
            /// </summary>
            private readonly List<byte[]> sendBuffers = new List<byte[]>();
            private readonly StringBuilder messageBuilder;
            private readonly StringBuilder sb;
            private readonly WebSocketServer server;
            private readonly string sessionName;
            private readonly Socket socket;
            /// <summary>
            /// Receive buffer; it grows when a frame does not fit and never shrinks.
            /// </summary>
            private byte[] buffer = new byte[32768];
            /// <summary>
            /// The number of bytes of an incomplete frame kept at the start of buffer; the next
            /// receive appends after them.
            /// </summary>
            private int bufferOffset;
            private volatile bool disposed;
            /// <summary>
            /// Set when the handshake matches a registered GUID; null until then.
            /// </summary>
            private SessionInfo info;

            public Session(Socket socket, WebSocketServer server)
            {
                Robustness.ValidateArgumentNotNull("socket", socket);
                Robustness.ValidateArgumentNotNull("server", server);
                this.socket = socket;
                this.server = server;
                this.decoder = Encoding.UTF8.GetDecoder();
                this.sb = new StringBuilder();
                this.messageBuilder = new StringBuilder();
                this.sessionName = Localization.FormatInvariant("WebSocket Session {0}", socket.LocalEndPoint);

                Thread sendThread = new Thread(SendBuffers);
                // The sender thread starts with the session and runs until the session is disposed
                // or the socket disconnects.
                BackgroundThread.SetupBackgroundThread(this.sessionName, sendThread);
            }

            private bool HandshakeFinished
            {
                // The request headers end at the first blank line. The check rebuilds the whole
                // string each time it is called.
                get { return this.sb.ToString().IndexOf("\r\n\r\n", StringComparison.Ordinal) > -1; }
            }

            public void BeginHandshake()
            {
                // During the handshake bufferOffset stays 0, so each read overwrites the start of
                // buffer after its bytes were decoded into sb.
                BeginReceive(HandshakeCallback);
            }

            /// <summary>
            /// Gracefully terminates the WebSocket connection and removes it from the WebSocket
            /// server session list.
            /// </summary>
            public void Dispose()
            {
                // Detaching first makes the server's Send return false for this URI.
                if (this.info != null)
                {
                    this.info.Session = null;
                }

                // A close frame is sent only while the socket still reports that it is connected.
                if (this.socket.Connected)
                {
                    SendClose();
                }

                this.socket.Dispose();

                // Setting disposed under the lock and pulsing wakes the sender thread so it exits.
                lock (this.sendBuffers)
                {
                    this.disposed = true;
                    Monitor.Pulse(this.sendBuffers);
                }
            }

            /// <summary>
            /// Sends a text frame over the WebSocket connection.
            /// </summary>
            /// <param name="text"></param>
            public void SendTextFrame(string text)
            {
                // Builds one unmasked final frame whose header size depends on the payload length.
                // For example, 100 bytes gives a 2-byte header with length byte 100. 300 bytes
                // gives 126 followed by 0x01 0x2C. 70000 bytes gives 127 followed by an 8-byte
                // big-endian length.
                byte[] msg = Encoding.UTF8.GetBytes(text);
                byte[] buffer;
                int start;
                if (msg.Length < 126)
                {
                    buffer = new byte[msg.Length + 2];
                    buffer[1] = (byte)msg.Length;
                    start = 2;
                }
                else if (msg.Length < 65536)
                {
                    buffer = new byte[msg.Length + 4];
                    buffer[1] = 126;
                    buffer[2] = (byte)(msg.Length >> 8);
                    buffer[3] = (byte)(msg.Length >> 0);
                    start = 4;
                }
                else
                {
                    buffer = new byte[msg.Length + 10];
                    buffer[1] = 127;
                    long len = msg.Length;
                    buffer[2] = (byte)(len >> 56);
                    buffer[3] = (byte)(len >> 48);
                    buffer[4] = (byte)(len >> 40);
                    buffer[5] = (byte)(len >> 32);
                    buffer[6] = (byte)(len >> 24);
                    buffer[7] = (byte)(len >> 16);
                    buffer[8] = (byte)(len >> 8);
                    buffer[9] = (byte)(len >> 0);
                    start = 10;
                }

                // 0x81 sets FIN and opcode 1 (text); server frames never set the mask bit.
                buffer[0] = 0x81; // UTF8 encoded text

                Array.Copy(msg, 0, buffer, start, msg.Length);

                // Queues the frame for the sender thread.
                Send(buffer);
            }

            private void BeginReceive(AsyncCallback callback)
            {
                try
                {
                    // If the socket is already closed, the receive chain ends without closing the
                    // session again.
                    if (!this.socket.Connected)
                    {
                        return;
                    }

                    // Reaching this point when we wish to receive data indicates that we need to resize our buffer.
                    int remainingBufferLength = buffer.Length - bufferOffset;
                    // A frame larger than the buffer makes ReceiveCallback grow it first, so
                    // normally some space remains here.
                    if (remainingBufferLength <= 0)
                    {
                        throw ExceptionHelper.InvalidOperation("Attempt to recieve a non-positive number of bytes.");
                    }

                    this.socket.BeginReceive(
                        buffer, // buffer
                        bufferOffset, // buffer offset
                        remainingBufferLength, // length of buffer
                        SocketFlags.None,
                        callback,
                        this);
                }
                catch (SocketException)
                {
                    // A socket error when starting the receive disposes the session.
                    Close();
                }
            }

            private void Close()
            {
                // Discards any partially received frame before disposing.
                this.bufferOffset = 0;
                Dispose();
            }

            /// <summary>
            /// Parses the accumulated request up to the first empty line. The GET line gives the
            /// resource with its leading slashes removed, so "GET /abc HTTP/1.1" yields "abc". Each
            /// line containing a colon becomes a name/value pair split at the first colon. A
            /// repeated header name makes Dictionary.Add throw.
            /// </summary>
            private Dictionary<string, string> GetHeaders(out string resource)
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                resource = null;

                using (StringReader sr = new StringReader(this.sb.ToString()))
                {
                    while (true)
                    {
                        string line = sr.ReadLine();
                        if (string.IsNullOrEmpty(line))
                        {
                            break;
                        }

                        if (line.StartsWith("GET", StringComparison.OrdinalIgnoreCase))
                        {
                            resource = line.Split(' ')[1].TrimStart('/');
                        }

                        string[] header = line.Split(new[] { ':' }, 2);
                        if (header.Length == 2)
                        {
                            headers.Add(header[0].Trim(), header[1].Trim());
                        }
                    }
                }

                return headers;
            }

            private void HandshakeCallback(IAsyncResult ar)
            {
                // All the bytes have been read from the client.
                int received;
                try
                {
                    received = this.socket.EndReceive(ar);
                }
                catch (SocketException)
                {
                    Close();
                    return;
                }

                // Zero bytes means the client closed the connection before finishing its request.
                if (received == 0)
                {
                    Close();
                    return;
                }

                char[] chars = new char[received];

                // The decoder may hold back the trailing bytes of an incomplete character until
                // the next read.
                int charact = this.decoder.GetChars(this.buffer, 0, received, chars, 0);

                this.sb.Append(new string(chars, 0, charact));

                // Keeps reading until the blank line that ends the request has arrived.
                if (!HandshakeFinished)
                {
                    BeginHandshake();
                    return;
                }

                string resource;
                Dictionary<string, string> headers = GetHeaders(out resource);

                Guid wsguid;
                // The path must be exactly the GUID from Register's URI; anything else closes the
                // connection.
                if (!Guid.TryParse(resource, out wsguid))
                {
                    Close();
                    return;
                }

                // Find session
                foreach (var session in this.server.sessions.Values)
                {
                    // Searches linearly by GUID because the dictionary is keyed by the full URI.
                    if (wsguid == session.Id)
                    {
                        this.info = session;
                        break;
                    }
                }

                if (this.info == null)
                {
                    Close();
                    return;
                }

                // Attaching the session makes the server's Send succeed for this URI from now on.
                this.info.Session = this;

                // The lookup uses the dictionary's default case-sensitive comparer, so the header
                // name must match this exact case.
                if (!headers.TryGetValue("Sec-WebSocket-Key", out var key))
                {
                    throw ExceptionHelper.InvalidOperation("Header does not include Sec-WebSocket-Key");
                }

                StringBuilder handshake = new StringBuilder();
                handshake.AppendLine("HTTP/1.1 101 Switching Protocols");
                handshake.AppendLine("Upgrade: websocket");
                handshake.AppendLine("Connection: Upgrade");
                // The accept key is the base64 encoding of SHA-1 over the client key followed by
                // MagicKey.
                string acceptKey = Convert.ToBase64String(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(key + MagicKey)));
                handshake.Append("Sec-WebSocket-Accept: ");
                handshake.AppendLine(acceptKey);
                handshake.AppendLine();

                byte[] handshakeBuffer = Encoding.UTF8.GetBytes(handshake.ToString());

                // The response is queued before any proxy can send, so the sender thread writes it
                // first.
                Send(handshakeBuffer);

                // Start recieving messages
                BeginReceive(ReceiveCallback);
                // Raised only after the response is queued and receiving has started, so the
                // proxy's first frames follow the response in the queue.
                this.info.OnConnectionEstablished();
            }

            /// <summary>
            /// Drops a processed frame from the front of buffer. For example, with 100 bytes held
            /// and a 40-byte frame, the remaining 60 bytes move to the start, bufferOffset becomes
            /// 60 and the caller's count drops to 60.
            /// </summary>
            private void MessageHasBeenHandled(int endOfBuffer, int completeMessageLength, ref int sizeOfReceivedDataInBuffer)
            {
                if (endOfBuffer > completeMessageLength)
                {
                    // Remove message from buffer, keep remaining data
                    Array.Copy(this.buffer, completeMessageLength, this.buffer, 0, endOfBuffer - completeMessageLength);
                }
                else if (endOfBuffer < completeMessageLength)
                {
                    throw ExceptionHelper.InvalidOperation("WebSocketServer internal error, buffer was smaller ({0} bytes) than processed message length ({1} bytes)?!", endOfBuffer, completeMessageLength);
                }

                this.bufferOffset = endOfBuffer - completeMessageLength;
                sizeOfReceivedDataInBuffer -= completeMessageLength;
            }

            private void ReceiveCallback(IAsyncResult ar)
            {
                bool continueReceiving = true;

                try
                {
                    // All the bytes have been read from the client.
                    int received = this.socket.EndReceive(ar);
                    // Zero bytes means the peer closed the connection.
                    if (received == 0)
                    {
                        // Zero bytes received, server shut down.
                        Close();
                        return;
                    }

                    // The bytes held are any earlier partial frame plus this read; frames are
                    // always parsed from index 0.
                    int sizeOfReceivedDataInBuffer = this.bufferOffset + received;
                    while (sizeOfReceivedDataInBuffer > 0)
                    {
                        if (sizeOfReceivedDataInBuffer < 2)
                        {
                            // We did not receive the first bytes.
                            this.bufferOffset = sizeOfReceivedDataInBuffer;
                            // With fewer than two bytes even the header is unknown, so the bytes
                            // are kept until more arrive.
                            return;
                        }

                        bool fin = (this.buffer[0] & 0x80) != 0;
                        int opCode = this.buffer[0] & 0xF; // 0x0 = continuation, 0x1 = Text frame, 0x2 = binary, 0x8 = connection close, 0x9 = ping, 0xA = pong
                        bool masked = (this.buffer[1] & 0x80) != 0;
                        long payloadLen = this.buffer[1] & 0x7F;

                        bool mustBeMasked = false;

                        // Only continuation, text, ping and pong frames are accepted; binary,
                        // close and any other opcode close the session.
                        switch (opCode)
                        {
                            case 0x0:
                            case 0x1:
                                // Data frames from a client must be masked.
                                mustBeMasked = true;
                                break;

                            case 0x9:
                            case 0xA:
                                break;

                            default:
                                Close();
                                return;
                        }

                        int len;
                        if (!mustBeMasked)
                        {
                            // This is a PING or PONG message, which by specification (https://tools.ietf.org/html/rfc6455) must have a
                            // payload length which is less than 126. Its payload is skipped rather than handled like TEXT messages.
                            if (payloadLen >= 126u)
                            {
                                // Larger control payloads throw instead of being parsed.
                                throw ExceptionHelper.InvalidOperation("WebSocketServer: PING and PONG with large length not yet implemented");
                            }

                            // Two byte header and four byte mask followed by payload
                            len = 6 + (int)payloadLen;

                            if (sizeOfReceivedDataInBuffer < len)
                            {
                                // Missing some data, wait for it.
                                this.bufferOffset = sizeOfReceivedDataInBuffer;
                                // Ping and pong frames are skipped once complete; no reply is
                                // sent.
                                return;
                            }
                        }
                        else
                        {
                            if (!masked)
                            {
                                // Must be masked, we only deal with masked messages!
                                Close();
                                return;
                            }

                            // The header is 2 bytes; an extended length adds 2 or 8 more, and a
                            // 4-byte mask follows.
                            int offset = 2;
                            if (payloadLen == 126)
                            {
                                // 8 bytes is 2 header bytes plus 2 length bytes plus 4 mask bytes.
                                if (sizeOfReceivedDataInBuffer < 8)
                                {
                                    this.bufferOffset = sizeOfReceivedDataInBuffer;
                                    return;
                                }

                                offset += 2;

                                payloadLen = this.buffer[2];
                                payloadLen = (payloadLen << 8) | this.buffer[3];
                            }
                            else if (payloadLen == 127)
                            {
                                // 14 bytes is 2 header bytes plus 8 length bytes plus 4 mask
                                // bytes.
                                if (sizeOfReceivedDataInBuffer < 14)
                                {
                                    this.bufferOffset = sizeOfReceivedDataInBuffer;
                                    return;
                                }

                                offset += 8;

                                // Assembles a big-endian 64-bit length; a value with its top bit
                                // set becomes negative and is rejected below.
                                payloadLen = this.buffer[2];
                                payloadLen = (payloadLen << 8) | this.buffer[3];
                                payloadLen = (payloadLen << 8) | this.buffer[4];
                                payloadLen = (payloadLen << 8) | this.buffer[5];
                                payloadLen = (payloadLen << 8) | this.buffer[6];
                                payloadLen = (payloadLen << 8) | this.buffer[7];
                                payloadLen = (payloadLen << 8) | this.buffer[8];
                                payloadLen = (payloadLen << 8) | this.buffer[9];
                            }

                            byte[] mask = new byte[4];
                            Array.Copy(this.buffer, offset, mask, 0, 4);
                            int maskOffset = offset + 4;

                            // For example, a payloadLen of 300 with maskOffset 8 passes this check
                            // and gives a len of 308.
                            if (payloadLen < 0 || payloadLen > int.MaxValue - maskOffset)
                            {
                                // Frame length cannot be represented in a single buffer.
                                Close();
                                return;
                            }

                            len = maskOffset + (int)payloadLen;

                            // The whole frame must fit in buffer, or the wait for missing bytes
                            // could never finish. Array.Resize keeps the bytes already received.
                            if (len > this.buffer.Length)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat("Possible performance issue: Entire message will not fit inside buffer. Increasing buffer size from {0} to {1}.", this.buffer.Length, len);
                                }

                                Array.Resize(ref this.buffer, len);
                            }

                            // The partial frame stays at the start of buffer, and the receive
                            // started in finally appends the rest.
                            if (sizeOfReceivedDataInBuffer < len)
                            {
                                // Missing some data, wait for it.
                                this.bufferOffset = sizeOfReceivedDataInBuffer;
                                return;
                            }

                            byte[] unmaskedPayload = new byte[payloadLen];
                            Array.Copy(this.buffer, maskOffset, unmaskedPayload, 0, payloadLen);

                            for (int i = 0; i < unmaskedPayload.Length; i++)
                            {
                                // Unmasks by XOR with the 4-byte mask in rotation, so byte i uses
                                // mask[i % 4].
                                unmaskedPayload[i] = (byte)(unmaskedPayload[i] ^ mask[i % 4]);
                            }

                            // Each frame's payload is decoded to text on its own and then
                            // appended.
                            this.messageBuilder.Append(Encoding.UTF8.GetString(unmaskedPayload));

                            // Continuation frames accumulate until a frame with FIN set arrives.
                            // Then one callback gets the whole text and the builder is cleared.
                            if (fin)
                            {
                                // Runs on the socket callback thread; the next receive starts only
                                // after every frame held in the buffer has been handled.
                                this.info.Callback(this.messageBuilder.ToString());
                                this.messageBuilder.Clear();
                            }
                        }

                        // Ping and pong frames also pass through here, so their bytes are dropped.
                        MessageHasBeenHandled(sizeOfReceivedDataInBuffer, len, ref sizeOfReceivedDataInBuffer);
                    }
                }
                catch (SocketException)
                {
                    Close();
                    return;
                }
                catch (ObjectDisposedException)
                {
                    // The socket was disposed, so the receive chain stops without calling Close.
                    continueReceiving = false;
                    return;
                }
                finally
                {
                    // Every path that returns early, including those waiting for an incomplete
                    // frame, ends up here to start the next receive at bufferOffset.
                    if (continueReceiving && this.socket.Connected)
                    {
                        BeginReceive(ReceiveCallback);
                    }
                }
            }

            private void Send(byte[] buf)
            {
                lock (this.sendBuffers)
                {
                    this.sendBuffers.Add(buf);
                    // Wakes the sender thread that is waiting on sendBuffers.
                    Monitor.Pulse(this.sendBuffers);
                }
            }

            /// <summary>
            /// The sender thread's loop. It waits with a 100 ms timeout, so it notices disposal or
            /// disconnection even without a pulse. It then takes the whole queue under the lock and
            /// writes it outside the lock, so socket writes never block producers. It ends on
            /// disposal, on disconnection or on any exception.
            /// </summary>
            private void SendBuffers()
            {
                try
                {
                    while (true)
                    {
                        byte[][] buffers;

                        lock (this.sendBuffers)
                        {
                            while (this.sendBuffers.Count == 0)
                            {
                                Monitor.Wait(this.sendBuffers, 100);

                                if (this.disposed)
                                {
                                    Logger.Debug(this.sessionName + " disposed.");
                                    return;
                                }

                                if (!this.socket.Connected)
                                {
                                    Logger.Debug(this.sessionName + " disconnected.");
                                    return;
                                }
                            }

                            // Copying the list keeps the order in which frames were queued.
                            buffers = this.sendBuffers.ToArray();
                            this.sendBuffers.Clear();
                        }

                        foreach (var buffer in buffers)
                        {
                            this.socket.Send(buffer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After disposal, exceptions from sending are logged only at debug level.
                    if (this.disposed)
                    {
                        // Known to happen from time to time, do not log as error.
                        Logger.Debug(this.sessionName + ": Exception occurred while sending data after disposal (harmless). Session terminated.", ex);
                    }
                    else
                    {
                        Logger.Error(this.sessionName + ": Unexpected exception while sending data. Session terminated.", ex);
                    }
                }
            }

            private void SendClose()
            {
                try
                {
                    // 0x88 is FIN plus opcode 8 (close) with an empty payload. It is written
                    // directly rather than queued, so it goes out during Dispose.
                    var buffer = new byte[] { 0x88, 0x00 };
                    this.socket.Send(buffer);
                }
                catch (SocketException)
                {
                    // Ignore any socket errors, we're shutting down.
                }
            }
        }

        /// <summary>
        /// Links a registered GUID to a proxy's callbacks. Session is its only mutable part: the
        /// handshake sets it, Session.Dispose clears it, and Send reads it from other threads.
        /// </summary>
        private class SessionInfo
        {
            public SessionInfo(Guid id, Action<string> callback, Action onConnectionEstablished)
            {
                Id = id;
                Callback = callback;
                OnConnectionEstablished = onConnectionEstablished;
            }

            public Action<string> Callback { get; }

            public Guid Id { get; }

            public Action OnConnectionEstablished { get; }

            public Session Session { get; set; }
        }
    }
}
