using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Security;
using System.Threading;

using Composite.Data.Common;
using Composite.Data.Security;

namespace Composite.Data.CompositeClient {
	/// <summary> Client connection to the ADONet server. </summary>
	internal class ClientChannelConnection : ChannelConnection, ADONetMessageKeys {
		private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

		private static long sessionCounter = 1;
		private static readonly Object sessionCounterLock = new Object();

		private const int REQUEST_STATUS_STARTED = 1;
		private const int REQUEST_STATUS_RUNNING = 2;
		private const int REQUEST_STATUS_WAITING = 3;
		private const int REQUEST_STATUS_COMPLETED = 4;
		private const int REQUEST_STATUS_CLOSING = 5;
		private const int REQUEST_STATUS_SUCCESS = 6;
		private const int REQUEST_STATUS_FAILED = 7;
		private const int REQUEST_STATUS_TERMINATED = 8;
		private const int REQUEST_STATUS_COMMITTED = 9;
		private const int REQUEST_STATUS_ROLLED_BACK = 10;
		private const int DEFAULT_STATUS_DELAY_SECONDS = 10;

		private DateTime creationTime;

		private static readonly StatusThread statusThread = new StatusThread();
		private Thread decoderThread;
		private Exception asyncFatalError;

		private bool closeComplete;
		private readonly Object closeCompleteLock = new Object();

		// the default timeout is defined on the server
		private int requestTimeout;
		private int fetchBytes;

		// soft_delete variables 
		private int dataSourceId;
		private string dataSourceName = null;
		private string reservedKeywords = null;
		private string supportPrepareOptimization = null;
		private string serverProductVersion = null;

		private readonly string sessionId = "";

		private readonly Hashtable requestMap = new Hashtable();

		private readonly string unsupportedMode;

		private bool isClosing;

		// can this server cancel by closing the connection or not
		private bool canCancel = false;

		// Send utf-8 strings up to 65535 bytes and terminate them with the Row message
		private bool terminateUTF = false;

		// This client can handle Row2 messages
		private bool enableRow2 = false;

		// This client can handle controlled flood transfer of big results
		private bool enableFlood = false;
		// strip duplicate rows in flood mode
		private bool stripDuplicates = false;

		// ping, each in seconds
		private int pingInterval = 0; // time between pings
		private int pingTimeoutWindow = 0; // max processing time on receiver side
		private long lastPingTimeMillis = 0; // when did we last receive a ping response?
		private readonly Hashtable pingMap = new Hashtable();

		private const string CLIENT_PROTOCOL_VERSION = "2.3";

		private CompositeConnectionStringBuilder settings;

		public CompositeConnectionStringBuilder Settings
		{
			get { return settings; }
			set { settings = value; }
		}

		private readonly CompositeConnection connectionImpl;

		#region Constructor

		/// <summary>
		/// Socket, decoder thread and registration happen before handshake and init. Any failure
		/// closes everything through registerForClose and rethrows.
		/// </summary>
		internal ClientChannelConnection(CompositeConnectionStringBuilder settingsRef) {
			settings = settingsRef;
			logger = LogManager.GetLogger(settings.TraceLevel, settings.TraceFolder);
			lock (sessionCounterLock) {
				// Session ids are unique per process, taken from a shared counter under a lock.
				sessionId = "" + sessionCounter++;
			}

			requestTimeout = settings.RequestTimeout;

			unsupportedMode = settings.UnsupportedMode;

			// creationTime belongs to this connection, so IsTooOld measures the age of this
			// connection only.
			creationTime = DateTime.Now;

			pingInterval = settings.PingInterval;
			pingTimeoutWindow = settings.PingTimeoutWindow;

			int connectTimeout = settings.ConnectTimeout;

			settings.Validate();
			try {
				statusThread.init(settings);
				createSocket();
				statusThread.addConnection(this);

				encoder = new WireEncoder(this);
				decoder = new WireDecoder(this);
				decoderThread = new Thread(new ThreadStart(decoder.processInput));
				decoderThread.Name = "WireDecoder-" + sessionId;
				decoderThread.Start();

				if (statusThread.isLoggingEnabled()) {
					statusThread.log("Open connection: sessionId=" + sessionId);
				}

				logger = getLogger();
				logger.setSessionID(sessionId);

				if (logger.IsInfoEnabled) {
					logger.info("connect " + settings.Host + " " + settings.Port);
				}

				// Kerberos and NTLM logins skip the certificate handshake and authenticate within
				// init.
				if (!CompositeConnectionStringBuilder.SSO_KERBEROS.Equals(settings.getSSOType(),StringComparison.InvariantCultureIgnoreCase) &&
                    !CompositeConnectionStringBuilder.SSO_NTLM.Equals(settings.getSSOType(), StringComparison.InvariantCultureIgnoreCase))
				{
					handshake(connectTimeout, settings);
				}
				init(connectTimeout, settings);
			}
			catch (Exception exception) {
				registerForClose(exception);
				throw;
			}
		}   // the constructor


		
		#endregion
        public string ServerProductVersion
		{
			get { return serverProductVersion; }
		}


		public string SessionId
		{
			get { return sessionId; }
		}


		public static StatusThread StatusThread
		{
			get { return statusThread; }
		}

		internal virtual string SupportPrepareOptimization
		{
			get { return supportPrepareOptimization; }
		}

		private void createSocket() {
			bool encrypt;
			{
				Object encrypt_ = null;
				settings.TryGetValue("Encrypt", out encrypt_);
				Boolean.TryParse(encrypt_?.ToString(), out encrypt);
			}
			int sslPort = settings.Port;
			try {
				if (encrypt)
				{
					// TLS connects to the configured port plus 2. For example, 9401 becomes 9403.
					sslPort = sslPort+2;
					var ClientCertificates = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
					object keyStoreFile = null;
					object keyStorePass = null;
					settings.TryGetValue("keyStoreFile",out keyStoreFile);
					settings.TryGetValue("keyStorePass", out keyStorePass);
					string kstoreFile = keyStoreFile ==null ? null :keyStoreFile.ToString();
					string kstorePass = keyStorePass ==null ? null :keyStorePass.ToString();

					if (!String.IsNullOrEmpty(kstoreFile)) {
						ClientCertificates.Import(kstoreFile, kstorePass,System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);	
					}
					
					object ValidateRemoteCert = null;
					object ValidateRemoteHostName = null;

					settings.TryGetValue("ValidateRemoteCert",out ValidateRemoteCert);
					settings.TryGetValue("validateRemoteHostName", out ValidateRemoteHostName);

					bool ValidationPolicy;
					bool HostNameValidationPolicy;
					Boolean.TryParse(ValidateRemoteCert ==null ? null :ValidateRemoteCert.ToString(), out ValidationPolicy);
					Boolean.TryParse(ValidateRemoteHostName ==null ? null :ValidateRemoteHostName.ToString(), out HostNameValidationPolicy);

					Object tlsVersion = "TLSv1.2";
					// TryGetValue sets tlsVersion to null when the key is absent, so the "TLSv1.2"
					// initial value does not survive that case.
					settings.TryGetValue("tlsVersion",out tlsVersion);
					channel = new SocketChannel(ClientCertificates,ValidationPolicy, HostNameValidationPolicy, tlsVersion);
				}else{
					channel = new SocketChannel();
				}
				channel.setKeepAlive(settings.EnableKeepAlive);
				channel.connect(settings.Host, sslPort);
			}
			catch (Exception) {
				throw;
			}
		}

		private string getKeyValueFromResult(Result result,string key) {
			if(result == null)
				return null;

			object[][] rowsA =  result.getRows();
			if (rowsA != null) {
				for (int i = 0; i < rowsA.Length; i++) {
					string name = (string)rowsA[i][0];
					string value = (string)rowsA[i][1];
					if (key.Equals(name,StringComparison.InvariantCultureIgnoreCase)) {
						return value;
					}
				}
			}
			return null;
		}

		private void handshake(int timeout, CompositeConnectionStringBuilder settings) {
		    Result handshakeResult = invokeCommand("handshake", timeout, null, null);
		    // The handshake reply is a list of name/value rows. Without a "server_certificate" row
		    // the connection is refused.
		    string certString = getKeyValueFromResult(handshakeResult, "server_certificate");
			if (certString ==null) {
				throw new IOException("Handshake: fail to get server certificate!");
			}
			if (logger.IsDebugEnabled) {
				using (var encryptedString = new Encryption(certString)) {
					logger.debug(encryptedString.Certificate.ToString());
				}
			}
			settings.setAndValidateCertificate(certString);

		}

		/// <summary> Gracefully close the connection. </summary>
		/// <remarks>
		/// This will send message to the server which will decide when to really close the connection
		/// IMPORTANT:  The caller needs to waitForClose() on the connection to get the real close indication from the server.
		/// </remarks>
		internal virtual void close() {
			// We don't want to close twice
			if (isClosing) {
				return;
			}
            
            if (statusThread.isLoggingEnabled()) {
				statusThread.log("Close connection called by client: sessionId=" + sessionId);
			}

			try {
				sendClose(requestTimeout);
			}
			catch (IOException e) {
				logger.debug(e);
			}
			catch (SQLException e) {
				logger.debug(e);
			}

			// The close is registered even if sending it failed, so the socket is still torn down.
			registerForClose(null);

			// Must wait until the decoder is through
			waitForClose(requestTimeout);
		} // close

		internal virtual int getRequestTimeout() {
			return requestTimeout;
		}

		// soft-delete
		internal int getDataSourceId() {
			return dataSourceId;
		}

		/// <summary>
		/// The age limit is ConnectionLifeTime, in seconds.
		/// </summary>
		public bool IsTooOld() {
			TimeSpan span = DateTime.Now.Subtract(creationTime);
			if (span.TotalSeconds > settings.ConnectionLifeTime ) {
				return true;
			}
			else {
				return false;
			}
		}

		/**
		 * Called when we decode an error message.
		 */
		public override void commandError(string msg)
		{
			logger.error(msg);
			releaseAllRequests(msg);
		}

		/// <summary>
		/// All waiters are woken with a cancel. Each one's waitForResult then throws an IOException
		/// carrying cancelMessage.
		/// </summary>
		private void releaseAllRequests(string cancelMessage) {
			// release all threads waiting for a response
			// Copy result holders to ArrayList to make sure that we don't
			// synchronize on a result holder while holding lock on requestMap,
			// which could violate the locking hierarchy and cause deadlock.
			ArrayList resultsInProgress = new ArrayList();
			lock (requestMap.SyncRoot) {
			    IEnumerator i = requestMap.Values.GetEnumerator();
			    while (i.MoveNext()) {
					resultsInProgress.Add(i.Current);
				}
				requestMap.Clear();
			}
			// Loop through the existing clients, setting their results and waking them up
			IEnumerator it = resultsInProgress.GetEnumerator();
			while (it.MoveNext()) {
				Result result = (Result) it.Current;
				lock (result) {
					result.setCancelled(cancelMessage);
					Monitor.Pulse(result);
				}
			}
			// At this point, all results should have been notified/wakened.
		}

		private void closeSocket() {
			try {
				channel.close();
			}
			catch (Exception logOrIgnore) {
				if (StatusThread.isLoggingEnabled()) {
					StatusThread.log(logOrIgnore.ToString());
				}
			}

			// The encoder and decoder are closed after the socket so the blocked decoder thread
			// can come out of its read before Join.
			if (this.encoder != null) {
				// Stop the encoder thread
				encoder.close();
				encoder = null;
			}
			if (this.decoder != null) {
				decoder.close();
				decoder = null;
			}
		    if (decoderThread != null) {
		        if (decoderThread.IsAlive) {
		            decoderThread.Interrupt();
		            decoderThread.Join();
		        }

                decoderThread = null;
            }
	    }


		/// <summary> The server gave us indication of close. </summary>
		///
		/// <remarks> statusThread.removeConnection(this) </remarks>
		public override void channelCloseFinish() {
			// Waiters are released before closeComplete is pulsed. That way no request is left
			// waiting on a connection that has already been reported closed.
			isClosing = true;
		    releaseAllRequests("connection closed");

			lock (closeCompleteLock) {
				// This connection can be closed regularlly now.
				// The client will get an exception if it tries to use this connection after this instant.
				closeComplete = true;
				Monitor.PulseAll(closeCompleteLock);
			}

            closeSocket();

			if (statusThread.isLoggingEnabled()) {
				StringBuilder buff = new StringBuilder("Close connection finished: " + "sessionId=" + sessionId);
				if (asyncFatalError != null) {
					buff.AppendLine();
					buff.AppendLine(asyncFatalError.ToString());
				}
				statusThread.log(buff.ToString());
			}

			statusThread.removeConnection(this);
		} // channelCloseFinish

		public override void channelClosePending(Exception cause) {
			if (statusThread.isLoggingEnabled()) {
				StringBuilder buff = new StringBuilder("Close connection pending: " + "sessionId=" + sessionId);
				if (cause != null) {
					buff.AppendLine();
					buff.AppendLine(cause.ToString());
				}
				statusThread.log(buff.ToString());
			}

            // We normally receive result first then the server closes the connection.
            if (asyncFatalError == null) {
				asyncFatalError = cause;
			}
			channelCloseFinish();
		}

		public override void commandParsed(string responseName, string sessionId, string requestId, string[] args, Object[] fields, Object[][] rows, long bytesRead) {
			// Only result, error and noop are valid replies. Anything else is logged and dropped,
			// and any waiter keeps waiting.
			if (!responseName.Equals("result") && !responseName.Equals("error") && !responseName.Equals("noop")) {
				logger.error(rb.msg(ADONetMessageKeysFields.InvalidCommand, responseName));
				return; // skip this command
			}
			// if this command is a part of a result
			bool isPart = false;
			bool isLast = false;
			WireEncoder receiverEncoder = this.getEncoder();
			if (receiverEncoder.isEnableFlood() && args != null) {
				for (int i = 0; i < args.Length; i++) {
					if ("nextpart".Equals(args[i])) {
						isPart = true;
						break;
					}
					if ("lastpart".Equals(args[i])) {
						isLast = true;
						break;
					}
				}
			}

			Result result;

			// Flood results stay in requestMap until the part marked "lastpart" arrives, so later
			// parts still find their Result. Any other response removes the entry on first sight.
			lock (requestMap.SyncRoot) {
				// if isFlood, remove request not the first time, but when sees lastpart
				if (!isPart || isLast) {
					result = (Result) requestMap[requestId];
					requestMap.Remove(requestId);
				}
				else {
					result = (Result) requestMap[requestId];
				}
			}

			// A ping reply carries the ping's own request id. pingMap maps it back to the id of
			// the request that was waiting when the ping was sent.
			string requestIdOfPingRequest = null;
			if (pingMap != null) {
				requestIdOfPingRequest = (string) pingMap[requestId];
				pingMap.Remove(requestId);
			}

			if (result != null) {
				if (isPart || result.isFlood()) {
					// multi parts response, don't remove yet, still need to get generated clumps
					bool hadRows = result.hasRows();
					result.addResponse(responseName, args, fields, rows);
					if (!hadRows) {
						// result needs to know whether it returns rows at first
						result.setFlood(isPart);
						// don't wake up everybody needlessly
						lock (result) {
							Monitor.Pulse(result);
						}
					}
				}
				else {
					lock (result) {
						result.setResponse(responseName, args, fields, rows);
						Monitor.Pulse(result);
					}
				}
			}
			else if (requestIdOfPingRequest != null) {
				lastPingTimeMillis = DateTimeOffset.Now.ToUnixTimeMilliseconds();

				lock (requestMap.SyncRoot) {
					result = (Result)requestMap[requestIdOfPingRequest];
				}
				StringBuilder exMsg = new StringBuilder();
				// The waiting request is cancelled only if the server reports, for the same exec
				// request id, that it is no longer active. A missing row for that id leaves the
				// request waiting.
				if (result != null && result.getRequestIdOfExec() != null && isExpiredRequest(rows, result.getRequestIdOfExec(), exMsg)) {
					lock(result) {
						// If result.setCancelled is Ok (i.e. no exception), the Ping can force a timeout now.
						result.setCancelled(exMsg.ToString());
						Monitor.Pulse(result);
					}
				}
			}
			else if ("error".Equals(responseName)) {
				result = new Result("unknown",null,this); // This writer will never be avaliable for 'next time' anyway
				result.setResponse(responseName, args, fields, rows);
				// Don't get the checkErrorResponse in the decoder thread here,
				// the caller thread will get it.  Or the next guy.
				// This is only called when it determines that we have an asynchronous
				// error, and it creates a pseudo result out of the message to go look
				// for the handleException upcall.
				try {
					checkErrorResponse(result);
				}
				catch (SQLException sqle) {
					registerForClose(sqle);
				}
			}
			else {
				lastPingTimeMillis = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			}
		} // commandParsed

		private bool isExpiredRequest(Object[][] rows, string requestIdOfExec, StringBuilder exMsg) {
			if (rows == null) {
				return false;
			}
			Hashtable kwToValue = new Hashtable();
			for (int i = 0; i < rows.Length; i++) {
				Object[] row = rows[i];
                int resultSize = row.Length;
				kwToValue.Clear();
				// Each row is a flat list of name/value pairs. For example, [requestId, "7",
				// requestStatus, 2] maps requestId to "7". With an odd length, the trailing name
				// is skipped.
				for (int f = 0; f < resultSize - 1; f = f + 2) {
					if (row[f] is string) {
						kwToValue[(String) row[f]] = row[f + 1];
					}
				}
				string requestId = (String)kwToValue["requestId"];
				if (requestId == null || !requestId.Equals(requestIdOfExec)) {
					continue;
				}
				string requestExists = (String)kwToValue["requestExists"];
				// This unboxing cast requires the server to send requestStatus as a boxed int. A
				// missing key gives null and throws. The same holds for curTime and endTime as
				// longs.
				int requestStatus = (int) kwToValue["requestStatus"];
				bool isActive = true;
				// Status 0, a missing requestExists, or any value other than "true" means the
				// server no longer knows the request.
				if(	requestExists==null ||
					requestStatus == 0 ||
					!requestExists.Equals("true")) {
					isActive = false;
				}
				else {
					// Statuses STARTED through CLOSING (1 to 5) count as still running. SUCCESS
					// and later count as ended.
					if (requestStatus >= REQUEST_STATUS_STARTED && requestStatus <= REQUEST_STATUS_CLOSING) {
						isActive = true;
					}
					else {
						isActive = false;
					}
					// if requested status is terminated, slack could make the ping start before the request termination
					// and appear as if the request was cancelled erronously;  grant DEFAULT_STATUS_DELAY_SECONDS
					// seconds for that, i.e. if the request has been terminated for DEFAULT_STATUS_DELAY_SECONDS
					// or more seconds, we say that the request is inactive.
					if (!isActive) {
						long curTime = (long)kwToValue["curTime"];
						long endTime = (long)kwToValue["endTime"];
						// An endTime of 0 means the server has not recorded an end yet, so the
						// request is treated as running whatever its status.
						if (endTime == 0) {
							isActive = true;		// still running
						}
						else if (curTime > 0 && endTime > 0 &&
							curTime - endTime < (DEFAULT_STATUS_DELAY_SECONDS * 1000)) {
							isActive = true;
						}
					}
				}

				if (logger.IsInfoEnabled) {
					StringBuilder buffer = new StringBuilder();
					buffer.Append("PingRequest  ");
					if (isActive) {
						buffer.Append("ACTIVE  ");
					}
					else {
						buffer.Append("INACTIVE  ");
					}
					for (int f = 0; f < resultSize - 1; f = f + 2) {
						buffer.Append(row[f]);
						buffer.Append("=");
						buffer.Append(row[f + 1]);
						if (f < resultSize - 2) {
							buffer.Append(", ");
						}
					}
					logger.info(buffer.ToString());
				}

				if (!isActive) {
                    string ex_msg = (String)kwToValue["exceptionMessage"];
                    string ex_st = (String)kwToValue["exceptionStackTrace"];
                    exMsg.Append("Cancelled because the request is closed in the server.");
					if (ex_msg != null || ex_st != null) {
						exMsg.Append("  Cause: ");
					}
					if (ex_msg != null) {
						exMsg.Append(ex_msg);
					}
					if (ex_st != null) {
						exMsg.Append("\n");
						exMsg.Append(ex_st);
					}
				}
				// Only the first row whose requestId matches is examined. Later rows for the same
				// id are ignored.
				return !isActive;
			}
			return false;
		}

		private static long getOverhead(Result result) {
			if (!PerfTrace.Enabled) {
				return -1;
			}
			if (!result.hasArgs()) {
				return -1;
			}
			String[] args = result.getArgs();
			for (int i = 0; i < args.Length; i++) {
				if (args[i].StartsWith("overhead=")) {
					return long.Parse(args[i].Substring("overhead=".Length));
				}
			}
			return -1;
		}

		/// <summary>
		/// Zero means "no deadline". It is never picked over a real time, and two zeros give zero.
		/// </summary>
		private long minTime(long t1, long t2) {
			if (t1 == 0) return t2;
			if (t2 == 0) return t1;
			if (t1 < t2) return t1;
			return t2;
		}

		/// <summary>
		/// This returns the number of milliseconds until the earliest non-zero deadline, or 0 when
		/// none is set. For example, deadlines at now+3000 and now+10000 give 3000. A deadline
		/// already passed gives 1, so Monitor.Wait never receives 0 or a negative value.
		/// </summary>
		private long calcWaitTime(long t1, long t2, long t3) {
			long waitTime = 0;
			waitTime = minTime(waitTime, t1);
			waitTime = minTime(waitTime, t2);
			waitTime = minTime(waitTime, t3);
			if (waitTime != 0) {
				waitTime -= DateTimeOffset.Now.ToUnixTimeMilliseconds();
				if (waitTime <= 0) {
					waitTime = 1;
				}
			}
			return waitTime;
		}

		/// <summary> Blocks the caller until the Result has been set, waking up every now and then.</summary>
		/// <remarks>
        /// Used by invokeCommand, waits for server responses. Sends pings while waiting and
        /// gives up when the request or the ping window times out. </remarks>
		/// <param name="timeout">(seconds) how long to wait before timing out. 0 means forever.</param>
		/// <param name="result">Result</param>
		/// <param name="requestIdOfExec">request id sent along with pings</param>
		private void waitForResult(int timeout, Result result, string requestIdOfExec) {
			if (!channel.Connected) {
				throw new IOException(rb.msg(ADONetMessageKeysFields.ConnectionClosed));
			}

			long startTimeMillis, sendPingTimeMillis, timeoutTimeMillis, pingTimeoutTimeMillis, currentTimeMillis, waitTimeMillis;

			DateTimeOffset n = DateTimeOffset.Now;
			startTimeMillis = n.ToUnixTimeMilliseconds();
			// All three deadlines are absolute epoch milliseconds, and 0 disables each one. A
			// timeout of 30 seconds starting at 1000000 gives 1030000.
			timeoutTimeMillis = (timeout == 0) ? 0 : startTimeMillis + timeout*1000;

			sendPingTimeMillis = (pingInterval == 0) ? 0 : startTimeMillis + pingInterval*1000;
			pingTimeoutTimeMillis = (pingTimeoutWindow == 0) ? 0 : startTimeMillis + pingTimeoutWindow*1000;

			bool finished = false;
			// The caller holds the lock on result. Monitor.Wait releases it, which lets the
			// decoder thread fill in the response and pulse.
			do {
				// wait until this result has been populated
				try {
					waitTimeMillis = calcWaitTime(timeoutTimeMillis, sendPingTimeMillis, pingTimeoutTimeMillis);	// if waitTime = 0, then there is no waiting.
					if (waitTimeMillis == 0) {
						Monitor.Wait(result);
					}
					else {
						Monitor.Wait(result, (int) waitTimeMillis);
					}
				}
				catch (ThreadInterruptedException) { // ignore
				}

				n = DateTimeOffset.Now;
				currentTimeMillis = n.ToUnixTimeMilliseconds();
				// Flood results return once the first part arrives, and further parts keep
				// streaming in. A request timeout ends the loop without an exception here; it is
				// reported further down.
				if (result.isComplete() || result.isFlood() || result.isCancelled() ||
					(timeoutTimeMillis != 0 && currentTimeMillis >= timeoutTimeMillis)) {
					finished = true;
					break;
				}

				//
				// If if is time to send a ping request, send it now.
				//
				if (sendPingTimeMillis != 0 && currentTimeMillis >= sendPingTimeMillis) {
					// The ping shares writeLock with invokeCommand so that its header and
					// arguments are not interleaved with another command on the wire.
					lock(writeLock) {
						string pingRequestId = Result.nextRequestId();
						pingMap[pingRequestId] = result.getRequestId();
						encoder.writeHeader("ping", sessionId, pingRequestId);
						if (requestIdOfExec != null) {
							encoder.writeArg("requestIdOfExec=" + requestIdOfExec);
						}
						encoder.sendCommand();
					}
					sendPingTimeMillis = (pingInterval == 0) ? 0 : currentTimeMillis + pingInterval*1000;
				}

				// A ping reply received after this wait began moves the ping deadline to
				// lastPingTimeMillis plus the window. A live server therefore never trips the ping
				// timeout.
				if (lastPingTimeMillis > startTimeMillis) {
					pingTimeoutTimeMillis = (pingTimeoutWindow == 0) ? 0 : lastPingTimeMillis + pingTimeoutWindow*1000;
				}
			}
			while (pingTimeoutTimeMillis == 0 || currentTimeMillis < pingTimeoutTimeMillis);

			if (!finished) {
				// The ping window passed and we still haven't heard from the server,
				// we produce an IOException from here that reaches up to our caller.
				n = DateTimeOffset.Now;
				long endTimeMillis = n.ToUnixTimeMilliseconds();
				IOException ex = new IOException(rb.msg(ADONetMessageKeysFields.PingTimeout, Convert.ToString((endTimeMillis - startTimeMillis)/1000)));
				// A silent server is treated as dead. The connection is closed before the
				// exception reaches the caller.
				registerForClose(ex);
				throw ex; // all other attempts failed and we have to give in
			}

			// Remove the request from the map to prevent trouble with server restarts.  If our result
			// has been cancelled, this won't find the result, and return null, but that's why we check
			// for null.
			lock (requestMap.SyncRoot) {
				// A flood result must stay mapped so the decoder can still route its remaining
				// parts.
				if (!result.isFlood()) {
					requestMap.Remove(result.getRequestId());
				}
			}

			// A "close" request is expected to see the socket already closed, so only other
			// requests report the loss. Any earlier asynchronous cause is chained as the inner
			// exception.
			if (!channel.isConnected() && !result.getRequestName().Equals("close")) {
				IOException closedException;
				if (asyncFatalError == null) {
					closedException =  new IOException(rb.msg(ADONetMessageKeysFields.ConnectionClosed));
				}
				else if (asyncFatalError is IOException) {
					closedException =  new IOException(rb.msg(ADONetMessageKeysFields.ErrorWhenExecCmd, result.getRequestName() + " " + sessionId + " " + result.getRequestId(), asyncFatalError.Message), (IOException) asyncFatalError);
				}
				else {
					closedException =  new IOException(rb.msg(ADONetMessageKeysFields.ErrorWhenExecCmd, result.getRequestName() + " " + sessionId + " " + result.getRequestId(), asyncFatalError.Message), asyncFatalError);
				}
				throw closedException;
			}

			if (result.isCancelled()) {
				string cancelMessage = result.getCancelMessage();
				if (cancelMessage == null) {
					cancelMessage = rb.msg(ADONetMessageKeysFields.RequestCancelled);
				}
				throw new IOException(cancelMessage);
			}

			if (!result.isComplete() && !result.isFlood()) {
				// The whole point of this call was to return a Result, but since that's invalid now, produce an IOException.
				n = DateTimeOffset.Now;
				long waitTime = n.ToUnixTimeMilliseconds() - startTimeMillis;
				// Both sides are upper-cased, so an "init" timeout is reported as a connection
				// timeout and every other command as a request timeout.
				if ("init".ToUpper().Equals(result.getRequestName().ToUpper())) {
					throw new IOException(rb.msg(ADONetMessageKeysFields.ConnectionTimeout, Convert.ToString(waitTime/1000)));
				}
				throw new IOException(rb.msg(ADONetMessageKeysFields.RequestTimeout, Convert.ToString(waitTime/1000)));
			}

		} // waitForResult

		/// <summary> if responseName == "error"</summary>
		private void checkErrorResponse(Result result) {
			// Each error field becomes one line of the message. With no fields the message falls
			// back to "Protocol error".
			if (result.getResponseName().Equals("error")) {
				Object[] fields = result.getFields();
				StringBuilder message = new StringBuilder();
				if (fields != null) {
					for (int f = 0; f < fields.Length; f++) {
						logger.error((string) fields[f]);
						if (f > 0) {
							message.Append("\n");
						}
						message.Append((string) fields[f]);
					}
				}
				if (message.Length == 0) {
					message.Append("Protocol error");
				}
				throw new SQLException(message.ToString());
			}
		}

		/// <summary> Execute a command. Send it over and wait for the results. </summary>
		private Result invokeCommand(string command, int timeout, Object perfTraceArg, DataEncoder dataEncoder) {
			// This allows the StatusThread to know that this thread is participating on a request
			StatusThread.addThread(Thread.CurrentThread);

			Result result = new Result(command, dataEncoder == null ? null : dataEncoder.getRequestIdOfExec(), this);
			// put result into the map for response back
			lock (requestMap.SyncRoot) {
				while (requestMap.ContainsKey(result.getRequestId())) {
					// regenerate the Id
					result.setRequestId();
				}
				requestMap[result.getRequestId()] = result;
			}


			if (PerfTrace.Enabled) {
				StringBuilder buff = new StringBuilder();
				buff.Append(command);
				buff.Append(" [");
				buff.Append(result.getRequestId());
				buff.Append("]");
				if (perfTraceArg != null) {
					buff.Append(" ");
					buff.Append(perfTraceArg.ToString());
				}
				PerfTrace.start(buff.ToString());
			}

			// The result lock is taken before writing. The decoder must lock result before it can
			// pulse it, so a response that arrives immediately cannot be signalled before this
			// thread waits.
			lock (result) {
                // This will go across before anybody can try to notify me
				lock (writeLock) {
					bool sent = false;
					try {
						encoder.writeHeader(result.getRequestName(), sessionId, result.getRequestId());

						if (dataEncoder != null) {
							dataEncoder.encode(encoder);
						}
						encoder.sendCommand();
						sent = true;
					}
					finally {
                        // If we didn't get a good write, remove here because nobody else will.
						if (!sent) {
							lock (requestMap.SyncRoot) {
								requestMap.Remove(result.getRequestId());
							}
						}
					} // finally
				}	// lock
				try {
					waitForResult(timeout, result, dataEncoder == null ? null : dataEncoder.getRequestIdOfExec());
				}
				catch (IOException) {
					throw;
				} // try
			} // lock result

			// See if this is an error response
			checkErrorResponse(result);

			if (PerfTrace.Enabled) {
				StringBuilder buff = new StringBuilder();
				buff.Append(command);
				buff.Append(" [");
				buff.Append(result.getRequestId());
				buff.Append("]");
				if (perfTraceArg != null) {
					buff.Append(" ");
					buff.Append(perfTraceArg.ToString());
				}
				PerfTrace.end(buff.ToString(), getOverhead(result));
			}

			return result;
		} //invokeCommand

		/// <summary> Waits, with a timeout limit, until the session is closed. </summary>
		/// <remarks>
		/// Used by close() after send a close command, before leaving client Decoder,
		/// client Encoder, ClientChannelConnection, as well as sockets and streams. 
		/// </remarks>
		public virtual void waitForClose(int timeout) {
			// A timeout of 0 means waiting with no limit until the server signals the close.
			if (timeout < 0) {
				throw new ArgumentException(rb.msg(
					ADONetMessageKeysFields.ArgumentNegative, timeout.ToString()));
			}
			lock (closeCompleteLock) {
				DateTimeOffset n = DateTimeOffset.Now;
				long startTimeMillis = n.ToUnixTimeMilliseconds();
				long currentTimeMillis = startTimeMillis;
				long timeoutTimeMillis = startTimeMillis + (timeout*1000);

				// Each wait uses the full timeout again rather than the time remaining. The loop
				// condition still stops once the deadline has passed.
				while (!closeComplete && (timeout == 0 || currentTimeMillis < timeoutTimeMillis)) {
					// wait until this result has been populated
					try {
						if (timeout == 0) {
							Monitor.Wait(closeCompleteLock);	
						}
						else {
							Monitor.Wait(closeCompleteLock, timeout*1000);
						}
					}
					catch (ThreadInterruptedException) { // ignore
					}

					// try again
					n = DateTimeOffset.Now;
					currentTimeMillis = n.ToUnixTimeMilliseconds();
				}
			}
		} // waitForClose


		internal interface DataEncoder {
			void encode(WireEncoder encoder);

			string getRequestIdOfExec();
		}

		private class InitDataEncoder : DataEncoder {
			private string ssoToken;
			private string clientTokenStatus;
			private CompositeConnectionStringBuilder settings;

			private ClientChannelConnection enclosingInstance;

			public InitDataEncoder(CompositeConnectionStringBuilder settings, ClientChannelConnection enclosingInstance) {
				InitBlock(settings, enclosingInstance);
			}
           
			public void setSSOToken(string ssoToken) {
				this.ssoToken = ssoToken;
			}

			public void setClientTokenStatus(string clientTokenStatus) {
				this.clientTokenStatus = clientTokenStatus;
			}

			private void InitBlock(CompositeConnectionStringBuilder settings, ClientChannelConnection enclosingInstance) {
				this.settings = settings;
				this.enclosingInstance = enclosingInstance;
			}
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg("1.0");

				settings.encode(encoder);

				// guarantee that the server will encode dates in a way that we want to decode
				encoder.writeRow();
				encoder.writeString("dateEncoding");
				encoder.writeString("long");

				encoder.writeRow();
				encoder.writeString("clientProtocolVersion");
				encoder.writeString(CLIENT_PROTOCOL_VERSION);

				encoder.writeRow();
				encoder.writeString("prepareOptimization");
				encoder.writeString("true");

				string ssoType = settings.getSSOType();
                if (ssoToken != null && (CompositeConnectionStringBuilder.SSO_NTLM.Equals(ssoType, StringComparison.InvariantCultureIgnoreCase) || CompositeConnectionStringBuilder.SSO_KERBEROS.Equals(ssoType, StringComparison.InvariantCultureIgnoreCase)))
				{
					encoder.writeRow();
					encoder.writeString("sso");
					encoder.writeString(ssoType);

					encoder.writeRow();
					encoder.writeString("ssoToken");
					encoder.writeString(ssoToken);
					if (clientTokenStatus != null) {
						encoder.writeRow();
						encoder.writeString("clientTokenStatus");
						encoder.writeString(clientTokenStatus);
					}
				}
			}

			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // InitDataEncoder

		private class GetparameterDataEncoder : DataEncoder {
			private void InitBlock(bool autoCommit, string sql, ClientChannelConnection enclosingInstance) {
				this.autoCommit = autoCommit;
				this.sql = sql;
				this.enclosingInstance = enclosingInstance;
			}
			private bool autoCommit;
			private string sql;
			private ClientChannelConnection enclosingInstance;

			public GetparameterDataEncoder(bool autoCommit, string sql, ClientChannelConnection enclosingInstance) {
				InitBlock(autoCommit, sql, enclosingInstance);
			}
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg("autocommit=" + autoCommit);
				encoder.writeRow();
				encoder.writeString(sql);
			}

			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // GetparameterDataEncoder


		private class ExecDataEncoder : DataEncoder {
			private void InitBlock(bool autoCommit, string sql, ClientChannelConnection enclosingInstance) {
				this.autoCommit = autoCommit;
				this.sql = sql;
				this.enclosingInstance = enclosingInstance;
			}
			private bool autoCommit;
			private string sql;
			private ClientChannelConnection enclosingInstance;
			private int maxRows;

			public ExecDataEncoder(bool autoCommit, string sql, ClientChannelConnection enclosingInstance) {
				InitBlock(autoCommit, sql, enclosingInstance);
			}
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg("autocommit=" + autoCommit);
				// With fast exec, maxRows, fetchBytes and the optional no-metadata flag go as
				// header arguments before the SQL.
				if (enclosingInstance.settings.EnableFastExec) {
					encoder.writeArg(maxRows);
					encoder.writeArg(enclosingInstance.fetchBytes);

					if (enclosingInstance.settings.NoMetadata) {
						encoder.writeArg("true");
					}
				}
				encoder.writeString(sql);//clob
			}

			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // ExecDataEncoder

		private class CallDataEncoder : DataEncoder {
			private void InitBlock(bool autoCommit, string sql, System.Object[] inputArray, System.Object[] outputTypes, ClientChannelConnection enclosingInstance, Hashtable inputValues) {
				this.autoCommit = autoCommit;
				this.sql = sql;
				this.inputArray = inputArray;
				this.outputTypes = outputTypes;
				this.enclosingInstance = enclosingInstance;
				this.inputValues = inputValues;
			}
			private bool autoCommit;
			private string sql;
			private System.Object[] inputArray;
			private System.Object[] outputTypes;
			private ClientChannelConnection enclosingInstance;
			private Hashtable inputValues;
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}
			public CallDataEncoder(bool autoCommit, string sql, System.Object[] inputArray, System.Object[] outputTypes, ClientChannelConnection enclosingInstance, Hashtable inputValues) {
				InitBlock(autoCommit, sql, inputArray, outputTypes, enclosingInstance, inputValues);
			}

			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg("autocommit=" + autoCommit);
				encoder.writeRow();

				encoder.writeString(sql);// clob
				encoder.writeRow();
				// inputArray alternates parameter index and value, as in [1, "a", 2, date]. The
				// index at x-1 selects the parameter whose declared type picks the encoding.
				for (int x = 0; x < inputArray.Length; x++) {
					if (x % 2 == 0) {
						// These are all integer index indentifiers.
						encoder.writeObject((System.Object) inputArray[x]);
					}
					else {
						System.Object value_Renamed = inputArray[x];
						if (value_Renamed is System.DateTime) {
							int parameterIndex = (((System.Int32)inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							switch (dbType) {
								case (int)CompositeDbType.DATE:
									encoder.writeDate((DateTime) value_Renamed);
									break;
								case (int)CompositeDbType.TIME:
									encoder.writeTime((DateTime) value_Renamed);
									break;
								case (int)CompositeDbType.TIMESTAMP:
									encoder.writeTimestamp((DateTime) value_Renamed);
									break;
								default:
									encoder.writeTimestamp((DateTime) value_Renamed);
									break;
							}
						}
						else if (value_Renamed is byte[]) {
							int parameterIndex = (((System.Int32)inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							if (dbType == (int)CompositeDbType.BLOB) {
								encoder.writeBlob((byte[]) value_Renamed);
							}
							else {
								encoder.writeObject(value_Renamed);
							}
						}
						else if (value_Renamed is string) {
							int parameterIndex = (((System.Int32)inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							if (dbType == (int)CompositeDbType.CLOB) {
								encoder.writeClob((string) value_Renamed);
							}
							else {
								encoder.writeObject(value_Renamed);
							}
						}
						else {
							encoder.writeObject(value_Renamed);
						}
					}
				}
				encoder.writeRow();
				for (int i = 0, n = outputTypes.Length; i < n; i++) {
					encoder.writeObject(outputTypes[i]);
				}
			}

			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // CallDataEncoder


		private class PrepareDataEncoder : DataEncoder {
			private void InitBlock(bool autoCommit, string sql, System.Object[] inputTypes, ClientChannelConnection enclosingInstance) {
				this.autoCommit = autoCommit;
				this.sql = sql;
				this.inputTypes = inputTypes;
				this.enclosingInstance = enclosingInstance;
			}
			private bool autoCommit;
			private string sql;
			private System.Object[] inputTypes;
			private ClientChannelConnection enclosingInstance;
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public PrepareDataEncoder(bool autoCommit, string sql, System.Object[] inputTypes, ClientChannelConnection enclosingInstance) {
				InitBlock(autoCommit, sql, inputTypes, enclosingInstance);
			}

			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg("autocommit=" + autoCommit);
				encoder.writeRow();

				encoder.writeString(sql);// clob
				encoder.writeRow();

				for (int i = 0, n = inputTypes.Length; i < n; i++) {
					encoder.writeObject(inputTypes[i]);
				}
			}

			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // PrepareDataEncoder


		private class GetrowsDataEncoder : DataEncoder {
			public GetrowsDataEncoder(string requestIdOfExec, ClientChannelConnection enclosingInstance) {
				InitBlock(requestIdOfExec, enclosingInstance);
			}
			private void InitBlock(string requestIdOfExec, ClientChannelConnection enclosingInstance) {
				this.requestIdOfExec = requestIdOfExec;
				this.enclosingInstance = enclosingInstance;
			}
			private string requestIdOfExec;
			private int maxRows;
			private int maxBytes;
			private ClientChannelConnection enclosingInstance;
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg(requestIdOfExec);
				encoder.writeArg(maxRows);
				encoder.writeArg(maxBytes);
			}

			public virtual string getRequestIdOfExec() {
				return requestIdOfExec;
			}
		} // GetrowsDataEncoder

		private class UserTokensClassDataEncoder : DataEncoder {

			public UserTokensClassDataEncoder(ClientChannelConnection enclosingInstance, string userTokens) {
				InitBlock(enclosingInstance, userTokens);
			}
			private void InitBlock(ClientChannelConnection enclosingInstance, string userTokens) {
				this.enclosingInstance = enclosingInstance;
				this.userTokens = userTokens;
			}

			private ClientChannelConnection enclosingInstance;
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			private string userTokens;
			public virtual void encode(WireEncoder encoder) {
				encoder.writeRow();
				encoder.writeString("user_tokens");     // name
				encoder.writeString(userTokens);
			}
			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // UserTokensClassDataEncoder

		private class GetmetadataDataEncoder : DataEncoder {
			public GetmetadataDataEncoder(string requestIdOfExec, ClientChannelConnection enclosingInstance) {
				InitBlock(requestIdOfExec, enclosingInstance);
			}
			private void InitBlock(string requestIdOfExec, ClientChannelConnection enclosingInstance) {
				this.requestIdOfExec = requestIdOfExec;
				this.enclosingInstance = enclosingInstance;
			}
			private string requestIdOfExec;
			private ClientChannelConnection enclosingInstance;
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg(requestIdOfExec);
			}

			public virtual string getRequestIdOfExec() {
				return requestIdOfExec;
			}
		} // GetmetadataDataEncoder

		private class ExecplanDataEncoder : DataEncoder {
			public ExecplanDataEncoder(string sqlOrRequestIdOfPrepare, bool autoCommit, System.Object[] inputArray, ClientChannelConnection enclosingInstance, Hashtable inputValues) {
				InitBlock(sqlOrRequestIdOfPrepare, autoCommit, inputArray, enclosingInstance, inputValues);
			}

			private void InitBlock(string sqlOrRequestIdOfPrepare, bool autoCommit, System.Object[] inputArray, ClientChannelConnection enclosingInstance, Hashtable inputValues) {
				this.sqlOrRequestIdOfPrepare = sqlOrRequestIdOfPrepare;
				this.autoCommit = autoCommit;
				this.inputArray = inputArray;
				this.enclosingInstance = enclosingInstance;
				this.inputValues = inputValues;
			}
			private string sqlOrRequestIdOfPrepare;
			private bool autoCommit;
			private System.Object[] inputArray;
			private ClientChannelConnection enclosingInstance;
			private Hashtable inputValues;

			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public virtual void encode(WireEncoder encoder) {
				// The layout depends on what the server reported in init. With the optimization,
				// the SQL goes in a row; otherwise the prepare id and the autocommit flag go as
				// header arguments.
				if ("true".Equals(Enclosing_Instance.SupportPrepareOptimization)) { // default to false for compatibility with old configurations
					encoder.writeArg("autocommit=" + autoCommit);
					encoder.writeRow();
					encoder.writeString(sqlOrRequestIdOfPrepare);
				}
				else {
					encoder.writeArg(sqlOrRequestIdOfPrepare);
					encoder.writeArg("autocommit=" + autoCommit);
				}
				
				encoder.writeRow();
				for (int x = 0; x < inputArray.Length; x++) {
					if (x % 2 == 0) {
						// These are all integer index indentifiers.
						encoder.writeObject((System.Object) inputArray[x]);
					}
					else {
						System.Object value_Renamed = inputArray[x];
						if (value_Renamed is System.DateTime) {
							int parameterIndex = (((System.Int32)inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							switch (dbType) {
								case (int)CompositeDbType.DATE:
									encoder.writeDate((DateTime)value_Renamed);
									break;
								case (int)CompositeDbType.TIME:
									encoder.writeTime((DateTime) value_Renamed);
									break;
								case (int)CompositeDbType.TIMESTAMP:
									encoder.writeTimestamp((DateTime) value_Renamed);
									break;
								default:
									encoder.writeTimestamp((DateTime) value_Renamed);
									break;
							}
						}
						else if (value_Renamed is byte[]) {
							int parameterIndex = (((System.Int32)inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							if (dbType == (int)CompositeDbType.BLOB) {
								encoder.writeBlob((byte[]) value_Renamed);
							}
							else {
								encoder.writeObject(value_Renamed);
							}
						}
						else if (value_Renamed is string) {
							int parameterIndex = (((System.Int32)inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							if (dbType == (int)CompositeDbType.CLOB) {
								encoder.writeClob((string) value_Renamed);
							}
							else {
								encoder.writeObject(value_Renamed);
							}
						}
						else {
							encoder.writeObject(value_Renamed);
						}
					}
				}
			}

			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // ExecplanDataEncoder


		private class Execplan2DataEncoder : DataEncoder {
			public Execplan2DataEncoder(string sqlOrRequestIdOfPrepare, bool autoCommit, System.Object[] inputArray, ClientChannelConnection enclosingInstance, Hashtable inputValues) {
				InitBlock(sqlOrRequestIdOfPrepare, autoCommit, inputArray, enclosingInstance, inputValues);
			}

			private void InitBlock(string sqlOrRequestIdOfPrepare, bool autoCommit, System.Object[] inputArray, ClientChannelConnection enclosingInstance, Hashtable inputValues) {
				this.sqlOrRequestIdOfPrepare = sqlOrRequestIdOfPrepare;
				this.autoCommit = autoCommit;
				this.inputArray = inputArray;
				this.enclosingInstance = enclosingInstance;
				this.inputValues = inputValues;
			}
			private string sqlOrRequestIdOfPrepare;
			private bool autoCommit;
			private System.Object[] inputArray;
			private ClientChannelConnection enclosingInstance;
			private Hashtable inputValues;

			private int maxRows;

			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg("autocommit=" + autoCommit);
				encoder.writeArg(maxRows);
				encoder.writeArg(enclosingInstance.fetchBytes);

				if (enclosingInstance.settings.NoMetadata) {
					encoder.writeArg("true");
				}
				encoder.writeRow();
				encoder.writeString(sqlOrRequestIdOfPrepare);//clob
				encoder.writeRow();

				for (int x = 0; x < inputArray.Length; x++) {
					if (x % 2 == 0) {
						// These are all integer index indentifiers.
						encoder.writeObject((System.Object) inputArray[x]);
					}
					else {
						System.Object value_Renamed = inputArray[x];
						if (value_Renamed is System.DateTime) {
							int parameterIndex = (((System.Int32) inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							switch (dbType) {
								case (int)CompositeDbType.DATE:
									encoder.writeDate((DateTime) value_Renamed);
									break;
								case (int)CompositeDbType.TIME:
									encoder.writeTime((DateTime) value_Renamed);
									break;
								case (int)CompositeDbType.TIMESTAMP:
									encoder.writeTimestamp((DateTime) value_Renamed);
									break;
								default:
									encoder.writeTimestamp((DateTime) value_Renamed);
									break;
							}
						}
						else if (value_Renamed is byte[]) {
							int parameterIndex = (((System.Int32) inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							if (dbType == (int)CompositeDbType.BLOB) {
								encoder.writeBlob((byte[]) value_Renamed);
							}
							else {
								encoder.writeObject(value_Renamed);
							}
						}
						else if (value_Renamed is string) {
							int parameterIndex = (((System.Int32) inputArray[x - 1]));
							int dbType = ((ParameterImpl)inputValues[parameterIndex]).GetCompositeDbType();
							if (dbType == (int)CompositeDbType.CLOB) {
								encoder.writeClob((string) value_Renamed);
							} else {
								encoder.writeObject(value_Renamed);
							}
						}
						else {
							encoder.writeObject(value_Renamed);
						}
					}
				}
			}

			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // Execplan2DataEncoder

		private class CredDataEncoder : DataEncoder {
			private void InitBlock(string dataSource, string user, string password, ClientChannelConnection enclosingInstance) {
				this.dataSource = dataSource;
				this.user = user;
				this.password = password;
				this.enclosingInstance = enclosingInstance;
			}
			private string dataSource;
			private string user;
			private string password;
			private ClientChannelConnection enclosingInstance;
			public CredDataEncoder(string dataSource, string user, string password, ClientChannelConnection enclosingInstance) {
				InitBlock(dataSource, user, password, enclosingInstance);
			}
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}
 
			public virtual void encode(WireEncoder encoder) {
				encoder.writeRow();
				encoder.writeString("dataSource");
				encoder.writeString(dataSource);
				
				encoder.writeRow();
				encoder.writeString("user");
				encoder.writeString(user);

				encoder.writeRow();
				encoder.writeString("password");
				encoder.writeString(password);
			}

			public virtual string getRequestIdOfExec() {
				return null;
			}
		} // CredDataEncoder



		private class CancelDataEncoder : DataEncoder {
			private void InitBlock(string requestIdToCancel, ClientChannelConnection enclosingInstance) {
				this.requestIdToCancel = requestIdToCancel;
				this.enclosingInstance = enclosingInstance;
			}
			private string requestIdToCancel;
			private ClientChannelConnection enclosingInstance;
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}
			public CancelDataEncoder(string requestIdToCancel, ClientChannelConnection enclosingInstance) {
				InitBlock(requestIdToCancel, enclosingInstance);
			}
 
			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg(requestIdToCancel);
			}

			public virtual string getRequestIdOfExec() {
				return requestIdToCancel;
			}
		} // CancelDataEncoder



		private class CancelNoCloseDataEncoder : DataEncoder {
			private void InitBlock(string requestIdToCancel, ClientChannelConnection enclosingInstance) {
				this.requestIdToCancel = requestIdToCancel;
				this.enclosingInstance = enclosingInstance;
			}
			private string requestIdToCancel;
			private ClientChannelConnection enclosingInstance;
			public ClientChannelConnection Enclosing_Instance {
				get { return enclosingInstance; }
			}

			public CancelNoCloseDataEncoder(string requestIdToCancel, ClientChannelConnection enclosingInstance) {
				InitBlock(requestIdToCancel, enclosingInstance);
			}
 
			public virtual void encode(WireEncoder encoder) {
				encoder.writeArg(requestIdToCancel);
			}
			public virtual string getRequestIdOfExec() {
				return requestIdToCancel;
			}
		} // CancelNoCloseDataEncoder


		public virtual void sendUserTokens() {

			DataEncoder userTokensEncoder = new UserTokensClassDataEncoder(this,settings.User_Tokens);

			Result result = invokeCommand("userTokens", 0, null, userTokensEncoder);

			Object[][] rowsA =  result.getRows();

		} // sendUserTokens

		public virtual void init(int timeout, CompositeConnectionStringBuilder settings) {
			SSOAuthenticator authProvider = null;
			byte[] token, clientToken = null;
			try
			{
				DataEncoder initDataEncoder = new InitDataEncoder(settings,this);

				string ssoType = settings.getSSOType();
                if (CompositeConnectionStringBuilder.SSO_KERBEROS.Equals(ssoType, StringComparison.InvariantCultureIgnoreCase))
				{
					string spn = settings.getSPN();
					authProvider = SSOAuthenticator.GetInstance(in spn);
					token = Array.Empty<byte>();
					authProvider.Authenticate(token, out clientToken);
				}
                else if (CompositeConnectionStringBuilder.SSO_NTLM.Equals(ssoType, StringComparison.InvariantCultureIgnoreCase))
				{
					string noSpn = null;
					authProvider = SSOAuthenticator.GetInstance(in noSpn);
					token = Array.Empty<byte>();
					authProvider.Authenticate(token, out clientToken);
				}

				// An SSO token exchange runs through repeated init requests. It stops when the
				// server returns no token or the local provider produces an empty reply.
				while (true)
                {
                    if (authProvider != null && clientToken.Length != 0)
                    {
                        ((InitDataEncoder) initDataEncoder).setSSOToken(Convert.ToBase64String(clientToken));
                        ((InitDataEncoder) initDataEncoder).setClientTokenStatus(
							authProvider.IsAuthenticated ? "Complete" : "Continue");
                        if (logger.IsDebugEnabled)
                        {
                            logger.debug("Before send:tokenStatus=" + authProvider.IsAuthenticated + ", sendtokenLength=" + clientToken.Length);
                        }
                    }

					// token stays empty unless this reply carries a non-empty ssoToken, which ends
					// the loop for non-SSO logins.
					token = null;
                    Result result = invokeCommand("init", timeout, null, initDataEncoder);
                    token = Array.Empty<byte>();
                    object[][] rowsA = result.getRows();
                    if (rowsA != null)
                    {
                        for (int i = 0; i < rowsA.Length; i++)
                        {
                            string name = (string) rowsA[i][0];
                            string value = (string) rowsA[i][1];
                            if (name.Equals("requestTimeout"))
                            {
                                // The server's values override the connection string for request
                                // timeout and ping settings.
                                requestTimeout = Int32.Parse(value);
                            }
                            else if (name.Equals("dataSourceId"))
                            {
                                dataSourceId = Int32.Parse(value); // soft-delete
                            }
                            else if (name.Equals("enableNanosecond"))
                            {
                                setEnableNanosecond(Boolean.Parse(value));
                            }
                            else if (name.Equals("keyword"))
                            {
                                reservedKeywords = value;
                            }
                            else if (name.Equals("sameTimezone"))
                            {
                                setSameTimezone(Boolean.Parse(value));
                            }
                            else if (name.Equals("serverProtocolVersion"))
                            {
                                setProtocolVersion(value);
                            }
                            else if (name.Equals("serverProductVersion"))
                            {
                                serverProductVersion = value;
                            }
                            else if (name.Equals("supportPrepareOptimization"))
                            {
                                supportPrepareOptimization = value;
                            }
                            else if (name.Equals("pingInterval"))
                            {
                                pingInterval = Int32.Parse(value);
                            }
                            else if (name.Equals("pingTimeoutWindow"))
                            {
                                pingTimeoutWindow = Int32.Parse(value);
                            }
                            else if (name.Equals("canCancel"))
                            {
                                canCancel = Boolean.Parse(value);
                            }
                            else if (name.Equals("ssoToken"))
                            {
                                // if server requires login great
                                if (value.Length > 0)
                                {
                                    token = Convert.FromBase64String(value);
                                }
                            }
                            else if (name.Equals("zigzagString"))
                            {
                                setZigzagString(Boolean.Parse(value));
                            }
                            else if (name.Equals("terminateUTF"))
                            {
                                terminateUTF = Boolean.Parse(value);
                                setTerminateUTF(terminateUTF);
                            }
                            else if (name.Equals("enableRow2"))
                            {
                                enableRow2 = Boolean.Parse(value);
                                setEnableRow2(enableRow2);
                            }
                            else if (name.Equals("enableFlood"))
                            {
                                enableFlood = Boolean.Parse(value);
                                setEnableFlood(enableFlood);
                            }
                            else if (name.Equals("stripDuplicates"))
                            {
                                stripDuplicates = Boolean.Parse(value);
                                setStripDuplicates(stripDuplicates);
                            }
                        }
                    }

                    if (authProvider != null && logger.IsDebugEnabled)
                    {
                        logger.debug("AfterRcv:tokenStatus=" + authProvider.IsAuthenticated + ", rcvtokenLength=" + token.Length);
                    }

                    // if we didn't request processing or there is no more work to do
                    if (authProvider == null || token.Length == 0)
                    {
                        break;
                    }

					authProvider.Authenticate(token, out clientToken);
					if(clientToken.Length == 0) // authentication complete
						break;
					
                    if (logger.IsDebugEnabled)
                    {
                        logger.debug("AfterRcv + authentication:tokenStatus=" + authProvider.IsAuthenticated + ", sendtokenLength=" + clientToken.Length);
                    }
				}

				dataSourceName = settings.DataSource;
				
				return;
			}
			finally
			{
				// The provider holds authentication secrets. It is disposed on every path,
				// including failures.
				if (authProvider != null)
				{
					// Clear secret data
					authProvider.Dispose();
				}
			}
		} // init

		public virtual Result getparametermetadata(int timeout, bool autoCommit, string sql) {
			sql = parsesql(sql);
			return invokeCommand("getparametermetadata", timeout, null, new GetparameterDataEncoder(autoCommit, sql, this));
		} // getparametermetadata

		/// <summary>
		/// Make a close request.  I send it, setting a flag if I'm successful, then the server operator clears the command queue and shuts down sockets after
		/// the response gets back.
		/// </summary>
		public virtual void sendClose(int timeout) {
			invokeCommand("close", timeout, null, (DataEncoder) null);
		} // sendClose

		/// <summary> Exec. The client sends sql, the server processes it and returns count.
		/// Locking:
		/// writeLock
		/// </summary>
		/// <returns>Result</returns>
		public virtual Result exec(int timeout, bool autoCommit, string sql) {
			sql = parsesql(sql);
			return invokeCommand(settings.EnableFastExec ? "exec2" : "exec", timeout, null,
				new ExecDataEncoder(autoCommit, sql, this));
		} // exec

		/// <summary> Call. The client sends sql, the server processes it and returns results
		/// </summary>
		/// <returns>Result</returns>
		public virtual Result call(int timeout, bool autoCommit, string sql, object[] inputArray, object[] outputTypes, Hashtable inputValues) {
			sql = parsesql(sql);
			return invokeCommand(
				"call", timeout, null,
				new CallDataEncoder(autoCommit, sql, inputArray, outputTypes, this,inputValues));
		} // call


		/// <summary> Request that a prepared statement is made on the server connection
		/// pointed to by this client. A request Id is set on this instance of
		/// the client to be used for all calls concerning this statement.
		/// </summary>
		public virtual Result prepare(int timeout, bool autoCommit, string sql, object[] inputTypes) {
			sql = parsesql(sql);
			return invokeCommand("prepare", timeout, null, new PrepareDataEncoder(autoCommit, sql, inputTypes, this));
		} // prepare

		/// <summary> Fetches further rows of a previously executed request.
		/// </summary>
		public virtual Result getrows(int timeout, string requestIdOfExec) {
			return invokeCommand("getrows", timeout, null, new GetrowsDataEncoder(requestIdOfExec, this));
		} // getrows

		// soft-delete
		/// <summary> Gets the metadata for the given query.
		/// </summary>
		public virtual Result getmetadata(int timeout, string requestIdOfExec) {
			return invokeCommand(
				"getmetadata", timeout, null, new GetmetadataDataEncoder(requestIdOfExec, this));
		} // getmetadata

		/// <summary> execplan uses the cached execution planning, when a prepared statement
		/// is executed - getting around the need to parse and locate again.
		/// </summary>
		public virtual Result execplan(int timeout, bool autoCommit, string sqlOrRequestIdOfPrepare, object[] inputArray, Hashtable inputValues) {
			return invokeCommand(
				"execplan", timeout, null,
				new ExecplanDataEncoder(sqlOrRequestIdOfPrepare, autoCommit, inputArray, this, inputValues));
		} // execplan

		/// <summary> execplan2 uses the cached execution planning, when a prepared statement
		/// is executed - getting around the need to parse and locate again.
		/// </summary>
		public virtual Result execplan2(int timeout, bool autoCommit, string sqlOrRequestIdOfPrepare, object[] inputArray, Hashtable inputValues) {
			return invokeCommand(
				"execplan2", timeout, null,
				new Execplan2DataEncoder(sqlOrRequestIdOfPrepare, autoCommit, inputArray, this, inputValues));
		} // execplan2

		/// <summary> Set the authentication credentials that are attached to this connection</summary>
		public virtual Result setcred(int timeout, string dataSource, string user, string password) {
			return invokeCommand(
				"setcred", timeout, null, new CredDataEncoder(dataSource, user, password, this));
		} // setcred

		/// <summary> Clear any authentication credentials that are attached to this connection</summary>
		public virtual Result clrcreds(int timeout) {
			return invokeCommand("clrcreds", timeout, null, (DataEncoder) null);
		} // clrcreds

		/// <summary> Request that a previous request be cancelled by id. The server decides whether
		/// honors the request.
		/// </summary>
		public virtual void cancel(int timeout, string requestIdToCancel) {
			cancel(timeout, requestIdToCancel, (string) null);
		} // cancel

		/// <summary> Request that a previous request be cancelled by id. The server decides whether
		/// honors the request.
		/// </summary>
		public virtual void cancel(int timeout, string requestIdToCancel, string cancelMessage) {
			Result result;
			lock (requestMap.SyncRoot) {
				// remove the request from the requestMap so that old applications don't blow up if the server
				// restarts and doesn't respond for a while.
				Object pending = requestMap[requestIdToCancel];
				requestMap.Remove(requestIdToCancel);
				result = (Result) pending;
			}
			if (result != null) {
				lock (result) {
					// If result.setCancelled is Ok (i.e. no exception), waitForResult throws on wakeup.
					result.setCancelled(cancelMessage);
					Monitor.Pulse(result);
				}
			}

			invokeCommand(
				"cancel", timeout, null, new CancelDataEncoder(requestIdToCancel, this));
		} // cancel

		/// <summary> Cancel with no close.</summary>
		public virtual void cancelnoclose(int timeout, string requestIdToCancel) {
			// When the server has not reported canCancel, this falls back to a plain cancel.
			if (!canCancel) {
				cancel(timeout, requestIdToCancel);
				return;
			}
			invokeCommand(
				"cancelnoclose", timeout, null, new CancelNoCloseDataEncoder(requestIdToCancel, this));
		} // cancelnoclose

		/// <summary> Commit the current work.</summary>
		/// <remarks> no encoders or stuff to worry about, so come in here blind.</remarks>
		public virtual void commit(int timeout) {
			invokeCommand("commit", timeout, null, (DataEncoder) null);
		} // commit

		/// <summary> Roll back the current unit of work.</summary>
		/// <remarks> No encoders or stuff to worry about, so come in here blind.</remarks>
		public virtual void rollback(int timeout) {
			invokeCommand("rollback", timeout, null, (DataEncoder) null);
		} // rollback


		public void SetDatabase(string dbName)
		{
			if (dbName == null)
			{
				throw new ArgumentNullException("dbName");
			}
			if (dbName == string.Empty)
			{
				throw new ArgumentOutOfRangeException("Exception_InvalidDbName");
			}
			// Changing the database closes this connection. The new data source applies only to a
			// later connection built from these settings.
			this.close();
			this.Settings.DataSource = dbName;
		}

		/// <summary> Ping server. Mainly used for keep alive purpose</summary>
		public virtual bool ping(int timeout) {
			try {
				invokeCommand("ping", timeout, null, (DataEncoder) null);
				return true;
			}
			catch (Exception) {
				return false;
			}
		} // ping

		private string parsesql(string sql) {
			// Every square bracket is removed from the SQL, including ones inside string literals.
			// After a removal the loop skips the character that moves into the freed index, so in
			// "[[" the second bracket stays.
			for (int i = 0; i < sql.Length; i++) {
				if (sql[i] == '[' || sql[i] == ']') {
					sql = sql.Remove(i, 1);
				}
			}
			return sql;
		}
	} // class ClientChannelConnection
} // namespace
