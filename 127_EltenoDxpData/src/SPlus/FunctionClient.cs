/*
 * Runs a single analytic function on a remote TSSS statistics server over HTTP and waits for its
 * result. Eval posts the request as XML with async=true, then polls the job status with
 * exponential backoff. One UDP listener for the whole process shares a single socket across all
 * clients and wakes a waiting poll early when the server sends a status datagram for that job.
 * Server configuration and extended server info are fetched on first use and cached per instance;
 * they feed the engine-type, server-type and diagnostics properties. All HTTP calls go through
 * CreateWebRequestOnly, which needs a current principal and copies its cookies onto the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Data.SPlus;
using SplusDataResult = Tibco.SplusServer.Api.Domain.SplusDataResult;
using SplusDataRequest = Tibco.SplusServer.Api.Domain.SplusDataRequest;
using SplusStatus = Tibco.SplusServer.Api.Domain.SplusStatus;
using EngineType = Tibco.SplusServer.Api.Domain.Configuration.EngineType;
using ConfigurationInfo = Tibco.SplusServer.Api.Domain.Configuration.ConfigurationInfo;
using JobAdminAction = Tibco.SplusServer.Api.Domain.JobAdminAction;
using JobAdminRequest = Tibco.SplusServer.Api.Domain.JobAdminRequest;
using JobAdminResult = Tibco.SplusServer.Api.Domain.JobAdminResult;
using StatusValue = Tibco.SplusServer.Api.Domain.Value;

namespace Elteno.Dxp.Data.SPlus
{
    // Implementation of TSSS function client protocol 7,12,8, version 8.0, protocol version 1.3.0.
    // This is the minimal implementation needed to exeucte the Elteno Analytic calulcation service.
    // Differences from TSSS impl:
    // - Error handling is missing.
    // - Unnecessary response headers are ignored, which means for example that all requests will be executed irrespective of "Expect" request headers.
    internal class FunctionClient
    {
        // Use fixed TSSS server path
        public const string ServerPath = "/SplusServer";

        // TSSS impl uses 100-1500 millisecond windows linearly to poll the job status.
        // Here, we use an exponential backoff polling starting from same initial interval, with same upper bound on bakcoff interval and no jitter.
        private const int MinMillisecondsWait = 100;
        /// <summary>
        /// Eval doubles the wait after every unfinished status poll, starting from the minimum and
        /// capping at this value: 100, 200, 400, 800, then 1500 milliseconds for every later poll.
        /// </summary>
        private const int MaxMilliSecondsWait = 1500;

        /// <summary>
        /// Eval calls this repeatedly while it waits between polls, at least every 15 milliseconds.
        /// If it throws, Eval sends an interrupt for the job and rethrows the same exception.
        /// </summary>
        public delegate void CheckForCancel();

        // TSSS impl uses UDP packets to get faster notification about job status updates.
        // We still poll the job status, receiving UDP packets only means the poll is possibly
        // executed sooner than otherwise.
        // The code below is copied from TSSS impl and minimally refactored to a static instance instead of instance referenced from static collection.
        private static System.Net.Sockets.UdpClient udpClient = null;
        /// <summary>
        /// The bound local endpoint; its port is sent to the server in every function request so
        /// that status datagrams can reach this process.
        /// </summary>
        private static IPEndPoint local;
        /// <summary>
        /// Maps a job id to the callbacks of the Eval calls waiting on that job. Only the keys of
        /// the inner dictionary are used, so it acts as a set. Every read and write happens under a
        /// lock on this object.
        /// </summary>
        private static Dictionary<string, Dictionary<WaitCallback, object>> udpCallbacks = new Dictionary<string, Dictionary<WaitCallback, object>>();
        /// <summary>
        /// Re-arms the receive before it parses the current datagram, so the next one can arrive
        /// while this one is handled. A SocketException leaves receivedBytes null and the datagram
        /// is dropped. A datagram holds ';'-separated notifications of '|'-separated key=value
        /// fields. For example "S+SN|jid=42|t=JobStatus" yields job id 42 and type JobStatus.
        /// Fields without exactly one '=', such as "S+SN", are ignored.
        /// </summary>
        private static void UdpReceiveLoop()
        {
            udpClient.BeginReceive(
                delegate (IAsyncResult asr)
                {
                    IPEndPoint remoteEP = null;
                    byte[] receivedBytes = null;

                    try
                    {
                        receivedBytes = udpClient.EndReceive(asr, ref remoteEP);
                    }
                    catch (SocketException)
                    {
                    }

                    // Start receiving new notifications
                    UdpReceiveLoop();

                    if (receivedBytes == null)
                    {
                        return;
                    }

                    string notification = System.Text.Encoding.ASCII.GetString(receivedBytes);
                    string[] parts = notification.Split(';');

                    // interpret notification - url-like format
                    foreach (string part in parts)
                    {
                        string jobID = String.Empty;
                        string notificationType = String.Empty;

                        string[] fields = part.Split('|');
                        foreach (string field in fields)
                        {
                            string[] tokens = field.Split('=');
                            if (tokens.Length == 2)
                            {
                                if (string.Compare(tokens[0], "jid", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    jobID = tokens[1];
                                }
                                else if (string.Compare(tokens[0], "t", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    notificationType = tokens[1];
                                }
                            }
                        }

                        // Handle job status notification
                        if (string.Compare(notificationType, "JobStatus", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // The callbacks run while this lock is held. Eval adds and removes
                            // callbacks under the same lock, so the set cannot change during the
                            // loop. Each callback only sets a flag and pulses, which keeps the
                            // time spent under the lock short.
                            lock (udpCallbacks)
                            {
                                Dictionary<WaitCallback, object> callbacks = null;
                                if (udpCallbacks.TryGetValue(jobID, out callbacks))
                                {
                                    foreach (WaitCallback callback in callbacks.Keys)
                                    {
                                        callback(null);
                                    }
                                }
                            }
                        }
                    }
                },
                null
            );
        }
        // end TSSS impl copy


        private readonly ICredentials credentials;
        private readonly string serviceUrl;
        /// <summary>
        /// Filled on the first GetServerInfo call and then kept for the lifetime of this instance.
        /// </summary>
        private OrderedDictionary serverInfo;
        /// <summary>
        /// Filled on the first GetConfigurationInfo call and never refreshed, so the server-type
        /// and engine-type properties always reflect the first answer.
        /// </summary>
        private ConfigurationInfo configurationInfo;
        private ArtifactManager artifactManager;

        public FunctionClient(string serviceUrl) : this(serviceUrl, null) {}

        /// <summary>
        /// The URL is normalized first, so the paths appended later never meet a trailing slash.
        /// The ping result is discarded, but a failed request throws out of the constructor; this
        /// includes a missing current principal, which is wrapped in a WebException.
        /// </summary>
        public FunctionClient(string serviceUrl, ICredentials credentials)
        {
            this.serviceUrl = NormalizeUrl(serviceUrl);
            this.credentials = credentials;
            Ping();
        }

        public string URL { get { return serviceUrl; } }

        /// <summary>
        /// The first access fetches the server configuration. The comparison ignores case.
        /// </summary>
        public bool IsStandardServer { get { return string.Equals(GetConfigurationInfo().ServerType, "Standard", StringComparison.InvariantCultureIgnoreCase); } }

        /// <summary>
        /// Created on first access with this client's URL and credentials, and reused after that.
        /// </summary>
        public ArtifactManager ArtifactManager
        {
            get
            {
                if (artifactManager == null)
                {
                    artifactManager = new ArtifactManager(serviceUrl, credentials);
                }
                return artifactManager;
            }
        }

        public EngineType EngineType
        {
            get
            {
                EngineType engineType;
                // The name is upper-cased and parsed ignoring case. The IsDefined check rejects
                // input that TryParse accepts but that names no single member, such as a numeric
                // string or a comma-separated combination.
                if (!Enum.TryParse(GetConfigurationInfo().EngineType.ToUpperInvariant(), true, out engineType) || !Enum.IsDefined(typeof(EngineType), engineType))
                {
                    throw new InvalidOperationException("Unknown engine type.");
                }
                return engineType;
            }
        }

        public bool IsREngine { get { return EngineType == EngineType.R; } }
        public bool IsSplusEngine { get { return EngineType == EngineType.Splus; } }
        public bool IsSNextEngine { get { return EngineType == EngineType.SNEXT; } }
        public bool IsSasEngine { get { return EngineType == EngineType.SAS; } }
        public bool IsMatlabEngine { get { return EngineType == EngineType.MATLAB; } }

        /// <summary>
        /// A null input returns null, and an input made only of slashes returns an empty string. A
        /// parsable URL is rebuilt from the lower-cased scheme and host, an explicit port, and its
        /// path and query, which drops any user info and fragment. Input that Uri cannot parse,
        /// such as a relative path, is returned with only its trailing slashes removed.
        /// </summary>
        public static string NormalizeUrl(string inputUrl)
        {
            if (inputUrl == null)
            {
                return null;
            }
            inputUrl = inputUrl.TrimEnd('/');
            if (string.IsNullOrEmpty(inputUrl))
            {
                return string.Empty;
            }
            try
            {
                var parsedUrl = new Uri(inputUrl);
                var sb = new StringBuilder();
                sb.Append(parsedUrl.Scheme.ToLowerInvariant()); // Normalize
                sb.Append("://");
                sb.Append(parsedUrl.Host.ToLowerInvariant()); // Normalize
                sb.Append(':');
                sb.Append(parsedUrl.Port.ToString(System.Globalization.CultureInfo.InvariantCulture)); // Add default port
                sb.Append(parsedUrl.PathAndQuery);
                // Parse once more to ensure valid URL. This also percent encodes path segments correctly for the standard.
                // http://tools.ietf.org/html/rfc3986#section-3.3
                return new Uri(sb.ToString()).ToString(); // This is also the only place we use Uri.ToString() in the code base
            }
            catch (UriFormatException)
            {
            }
            return inputUrl;
        }

        /// <summary>
        /// Returns true when the ExtendedServerInfo request succeeds and false on HTTP 401. Any
        /// other WebException is rethrown as it is, and any other exception is wrapped in a
        /// WebException. serviceUrl must not be null, because it is trimmed before the try block.
        /// </summary>
        public static bool ValidateCredentials(string serviceUrl, TimeSpan requestTimeout, ICredentials credentials)
        {
            serviceUrl = serviceUrl.TrimEnd('/');
            try
            {
                using (EltenoRequest.ExecuteNonEltenoServerRequestWithoutRetry(requestTimeout, () => CreateWebRequestOnly(serviceUrl, "/api/v8/administration/ExtendedServerInfo", "GET", credentials)))
                {
                }
                return true;
            }
            catch (WebException e)
            {
                if (HttpClient.GetStatusCode(e.Response) == HttpStatusCode.Unauthorized)
                {
                    return false;
                }
                throw;
            }
            catch (Exception e)
            {
                throw new WebException("Failed to connect to TSSS server.", e);
            }
        }

        /// <summary>
        /// Returns true only when the body, after trimming, parses as the boolean true (the parse
        /// ignores case). An unreadable body or any other text gives false.
        /// </summary>
        public bool Ping()
        {
            using (HttpWebResponse response = ExecuteRequest("/api/public/ping"))
            {
                string responseText;
                if (!HttpClient.TryGetResponseText(response, out responseText))
                {
                    return false;
                }
                bool serverIsAlive;
                return bool.TryParse(responseText.Trim(), out serverIsAlive) && serverIsAlive;
            }
        }

        public SplusDataResult ExecEltenoAnalytic(SplusDataRequest inputData, CheckForCancel checkForCancel)
        {
            return Eval("execEltenoAnalytic", "EltenoConnector", inputData, checkForCancel);
        }

        public IList<Diagnostic> GetDiagnostics()
        {
            var info = new List<Diagnostic>();
            // Entries keep the server's line order, followed by the four configuration entries
            // that GetServerInfo appends.
            foreach (DictionaryEntry entry in GetServerInfo())
            {
                info.Add(new Diagnostic((string) entry.Key, (string) entry.Value));
            }
            return info;
        }

        /// <summary>
        /// Do not use. This signature is brittle and prone to cause consumers to specify different/wrong combinations of flags.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static HttpWebRequest CreateWebRequestOnly(string serviceUrl, string resourcePath, string method, ICredentials credentials)
        {
            // The URL is built by plain concatenation, so serviceUrl should carry no trailing
            // slash and resourcePath should start with one.
            HttpWebRequest request = EltenoRequest.CreateWithProxyAndDefaultWindowsCredentialsIfAllowed(new Uri(serviceUrl + resourcePath));
            request.Credentials = credentials;
            EltenoPrincipal principal = EltenoPrincipal.Current;
            // The check runs before any cookie is applied, so a call without a current principal
            // fails before anything is sent.
            if (principal == null)
            {
                throw new InvalidOperationException("The current principal is on set.");
            }
            principal.CookieContext.ApplyCookiesToNonEltenoServerRequest(EltenoHttpRequest.Wrap(request));
            // A null or empty method leaves the request's default method in place.
            if (!string.IsNullOrEmpty(method))
            {
                request.Method = method;
            }
            return request;
        }

        /// <summary>
        /// Do not use. This signature is brittle and prone to cause consumers to specify different/wrong combinations of flags.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static HttpWebResponse ExecuteRequest(Func<HttpWebRequest> requestCreator)
        {
            return EltenoRequest.ExecuteNonEltenoServerRequestWithRetry(requestCreator);
        }

        /// <summary>
        /// Disposes the response on every path. The text encoding is taken from the Content-Type
        /// header. XmlSerializer reports XML that does not fit T as InvalidOperationException,
        /// which is wrapped here with a clearer message.
        /// </summary>
        private static T DeserializeAndClose<T>(WebResponse response)
        {
            using (response)
            using (Stream stream = response.GetResponseStream())
            using (var streamReader = new StreamReader(stream, XmlHelper.ParseContentEncoding(response.ContentType)))
            {
                try
                {
                    return (T)SafeXmlHelper.Deserialize(streamReader, new System.Xml.Serialization.XmlSerializer(typeof (T)));
                }
                catch (InvalidOperationException e)
                {
                    throw new InvalidOperationException("Could not deserialize response. Make sure that the correct version of Elteno Statistics Services is installed.", e);
                }
            }
        }

        /// <summary>
        /// The sequence is: ensure the UDP listener exists, post the job with a notification
        /// address (host name upper-cased, plus the UDP port), register a wake-up callback, and
        /// poll until the status leaves Running and Waiting. After that the callback is removed, an
        /// acknowledgement is sent, and the result is fetched. Any failure during polling
        /// interrupts the job on the server before the exception propagates.
        /// </summary>
        private SplusDataResult Eval(string functionName, string packageName, SplusDataRequest inputData, CheckForCancel checkForCancel)
        {
            // Create listener
            lock (udpCallbacks)
            {
                // The check runs under the udpCallbacks lock, so concurrent first calls create
                // only one socket. Port 0 lets the system pick a free port.
                if (udpClient == null)
                {
                    udpClient = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Any, 0));
                    local = udpClient.Client.LocalEndPoint as IPEndPoint;
                    UdpReceiveLoop();
                }
            }

            // Create function request URL
            string functionUrl = "/api/v8/function/" + (string.IsNullOrEmpty(packageName) ? String.Empty : packageName + "/") + functionName +
                                 "?nr=" + (WebLink.EncodeUrl(String.Format(System.Globalization.CultureInfo.InvariantCulture, "S+SN|ip={0}|p={1}|t=JobStatus", Dns.GetHostName().ToUpperInvariant(), local.Port))) + "&async=true";

            // Request job execution
            string jobId = DeserializeAndClose<SplusDataResult>(ExecuteRequestAndAddXmlData(functionUrl, "POST", inputData)).JobId;


            // Poll every t seconds to ask for job status..
            int millisecondsWaited = MinMillisecondsWait;

            // We need an interruptible wait method. Monitor.Wait is used instead of sleep to poll only until there is an update over UDP.
            // Podsible spurious wakeups are masked by a while true loop testing a boolean.
            // if udp response won't work then the method also provides timeout within regular Monitor.Wait intervals and returns also on timeout.
            bool interruptWait = false;
            // Guards interruptWait and serves as the monitor for both the waiting loop and the UDP
            // callback.
            object interruptWaitLock = new object();
            // Sets the flag only if it is clear. Repeated notifications before the waiter wakes
            // therefore collapse into one interrupt.
            WaitCallback waitCallback = state =>
            {
                lock (interruptWaitLock)
                {
                    if (!interruptWait)
                    {
                        interruptWait = true;
                        Monitor.PulseAll(interruptWaitLock);
                    }
                }
            };

            // Several Eval calls can wait on the same job id and share one inner dictionary. Each
            // call registers its own new lambda, so Add never meets a duplicate key.
            Dictionary<WaitCallback, object> callbackDictionary = null;
            lock (udpCallbacks)
            {
                if (!udpCallbacks.TryGetValue(jobId, out callbackDictionary))
                {
                    callbackDictionary = new Dictionary<WaitCallback, object>();
                    udpCallbacks.Add(jobId, callbackDictionary);
                }
                callbackDictionary.Add(waitCallback, null);
            }

            SplusStatus status;

            try
            {
                while (true)
                {
                    // Wait
                    int maxMillisecondsLeft = millisecondsWaited;
                    // Elapsed time is measured as the difference between TickCount readings. The
                    // int subtraction gives the right interval even when TickCount wraps.
                    int lastTickCount = Environment.TickCount;
                    while (maxMillisecondsLeft > 0)
                    {
                        lock (interruptWaitLock)
                        {
                            if (!interruptWait)
                            {
                                // The wait is sliced to at most 15 milliseconds so that
                                // checkForCancel runs often. The flag is checked first so a pulse
                                // that came before the wait is not lost.
                                Monitor.Wait(interruptWaitLock, Math.Min(15, maxMillisecondsLeft));
                            }
                            if (interruptWait)
                            {
                                // Clearing the flag lets a later notification cut short the next
                                // wait as well. The break skips the rest of the delay and goes
                                // straight to the status request.
                                interruptWait = false;
                                break;
                            }
                        }
                        int tickCount = Environment.TickCount;
                        maxMillisecondsLeft -= (tickCount - lastTickCount);
                        lastTickCount = tickCount;

                        if (checkForCancel != null)
                        {
                            checkForCancel();
                        }
                    }

                    // Request status
                    string statusValue = DeserializeAndClose<StatusValue>(ExecuteRequest("/api/public/JobStatus/" + jobId)).ValueContent;

                    // Convert to better typed value
                    status = (SplusStatus)int.Parse(statusValue, System.Globalization.CultureInfo.InvariantCulture);
                    
                    // Any other status, finished or not, ends polling. Only Done and DoneWithError
                    // lead to a result fetch below.
                    if (status != SplusStatus.Running && status != SplusStatus.Waiting)
                    {
                        break;
                    }

                    // Exponential backoff
                    millisecondsWaited = Math.Min(MaxMilliSecondsWait, millisecondsWaited * 2);
                }
            }
            catch (Exception)
            {
                // Abort job on failure
                try
                {
                    // A WebException from the interrupt request is swallowed, so the exception
                    // that is rethrown is always the one that ended polling.
                    DeserializeAndClose<JobAdminResult>(ExecuteRequestAndAddXmlData("/api/v8/jobs/" + jobId, "PUT", new JobAdminRequest(JobAdminAction.Interrupt)));
                }
                catch (WebException)
                {
                }

                throw;
            }
            finally
            {
                // The job's entry is removed once its last waiter leaves, so finished jobs do not
                // build up in the static dictionary.
                lock (udpCallbacks)
                {
                    callbackDictionary.Remove(waitCallback);
                    if (callbackDictionary.Count == 0)
                    {
                        udpCallbacks.Remove(jobId);
                    }
                }
            }


            // Send notification of having consumed the notification
            string notification = Localization.FormatInvariant("S+SN|d={0}|da={1}|jid={2}|sid={3}|t=JobStatus", DateTime.Now.Ticks, (int)status, jobId, serviceUrl);
            // Acknowledges the final status to the server with the current ticks, the numeric
            // status, the job id and the service URL. The response is disposed unread.
            using (ExecuteRequest("/api/v8/function/acknowledgeNotification" + "?nm=" + WebLink.EncodeUrl(notification)))
            {
            }

            // Get result
            if (status == SplusStatus.Done || status == SplusStatus.DoneWithError)
            {
                // For any other terminal status no result is requested and the method returns
                // null.
                return DeserializeAndClose<SplusDataResult>(ExecuteRequest("/api/v8/jobs/" + jobId));
            }

            return null;
        }

        /// <summary>
        /// The payload is serialized inside the request creator, so every retry builds a new
        /// request with its own body. The body is UTF-8 without a byte order mark.
        /// </summary>
        private HttpWebResponse ExecuteRequestAndAddXmlData(string resourcePath, string method, object payload)
        {
            return ExecuteRequest(() =>
            {
                HttpWebRequest request = CreateWebRequestOnly(serviceUrl, resourcePath, method, credentials);

                using (var requestStream = request.GetRequestStream())
                using (var writer = new StreamWriter(requestStream, new UTF8Encoding(false)))
                {
                    new System.Xml.Serialization.XmlSerializer(payload.GetType()).Serialize(writer, payload);
                }

                return request;
            });
        }

        /// <summary>
        /// Sends a GET request. WebExceptions pass through unchanged; any other failure, such as a
        /// missing current principal, is wrapped in a WebException so callers see one exception
        /// type.
        /// </summary>
        private HttpWebResponse ExecuteRequest(string resourcePath)
        {
            try
            {
                return ExecuteRequest(() => CreateWebRequestOnly(serviceUrl, resourcePath, "GET", credentials));
            }
            catch (WebException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new WebException("Failed to execute request to TSSS server.", e);
            }
        }

        /// <summary>
        /// Each line is split at its first '=', so "a=b=c" gives key "a" and value "b=c". A line
        /// without '=' (an empty line included) or a repeated key throws, and keys are compared
        /// ignoring case. The four configuration entries are then added with Add, which throws if
        /// the server text already held one of those keys.
        /// </summary>
        private OrderedDictionary GetServerInfo()
        {
            if (serverInfo == null)
            {
                var orderedDictionary = new OrderedDictionary(StringComparer.InvariantCultureIgnoreCase);
                using (HttpWebResponse response = ExecuteRequest("/api/v8/administration/ExtendedServerInfo"))
                using (Stream stream = response.GetResponseStream())
                using (var streamReader = new StreamReader(stream))
                {
                    while (!streamReader.EndOfStream)
                    {
                        string line = streamReader.ReadLine();
                        int equals = line.IndexOfOrdinal('=');
                        if (equals != -1)
                        {
                            string key = line.Substring(0, equals);
                            if (orderedDictionary.Contains(key))
                            {
                                throw new InvalidOperationException("Invalid ExtendedServerInfo");
                            }

                            orderedDictionary.Add(key, line.Substring(equals + 1));
                        }
                        else
                        {
                            throw new InvalidOperationException("Invalid ExtendedServerInfo");
                        }
                    }
                }
                ConfigurationInfo config = GetConfigurationInfo();
                orderedDictionary.Add("ServerType", config.ServerType);
                orderedDictionary.Add("ServiceId", config.ServiceId);
                orderedDictionary.Add("EngineType", config.EngineType);
                orderedDictionary.Add("IsAuthenticationEnabled", config.IsAuthenticationEnabled.ToString(System.Globalization.CultureInfo.InvariantCulture));
                serverInfo = orderedDictionary;
            }
            return serverInfo;
        }

        private ConfigurationInfo GetConfigurationInfo()
        {
            if (configurationInfo == null)
            {
                // Fetched once per instance; GetServerInfo, IsStandardServer and EngineType all
                // share this cached value.
                configurationInfo = DeserializeAndClose<ConfigurationInfo>(ExecuteRequest("/api/public/ServerConfiguration"));
            }
            return configurationInfo;
        }

        /// <summary>
        /// An immutable name/value pair for one line of server information.
        /// </summary>
        public class Diagnostic
        {
            private readonly string name;
            private readonly string value;

            public Diagnostic(string name, string value)
            {
                this.name = name;
                this.value = value;
            }

            public string Name { get { return name; } }

            public string Value { get { return value; } }
        }
    }
}
