/*
 * Runs a data function on a remote analytic service over HTTP and turns the service's results into
 * outputs of the invocation. RunFunction starts a session and reads the service's /config to set
 * the trust-check, version and upload-encoding fields. It then either hands untrusted scripts to a
 * blocking wrapper or posts a multipart job of SBDF inputs plus a JSON spec to /job. Next it polls
 * the job status with growing pauses, passes the /jobresponse text to the subclass and downloads
 * each output as SBDF from /resource. Every service call goes through
 * ExecuteDirectWebRequestWithRetry, which routes either through the server or to a direct URL. A
 * static five-second cache shared by all subclasses answers availability checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using static Elteno.Dxp.Internal.Diagnostics.WebLogger;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Data.Properties;
using HttpClient = Elteno.Dxp.Services.Http.HttpClient;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    [DoNotUseOutsideAssembly]
    internal abstract class RemoteServiceClient : IFunctionClientWrapper
    {
        /// <summary>
        /// Shared by every subclass, so all log entries from any remote engine appear under this
        /// base type's logger name.
        /// </summary>
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(RemoteServiceClient));

        /// <summary>
        /// Mirrors the quoted status words that TryParseStatusString accepts. Created and
        /// InProgress keep WaitForCompletion polling, and every other value ends the wait.
        /// </summary>
        private enum JobStatus { InProgress, Done, DoneWithError, Failed, Interrupted, Timeout, NotFound, Created }

        /// <summary>
        /// Set from the service's /config response during RunFunction and kept on the instance
        /// afterwards. A later config response that lacks the key leaves the earlier value in
        /// place.
        /// </summary>
        private bool disableTrustChecks = false;

        /// <summary>
        /// Starts at 1.0 and is replaced only when /config reports service.version.
        /// CreateJobContents reads it after the config step to decide whether inputs without a
        /// value may be sent as NULL entries.
        /// </summary>
        private System.Version serviceVersion = new System.Version(1, 0);

        /// <summary>
        /// Raw accept-encoding value from /config, or null. SupportsGzip reads it to decide whether
        /// the job upload is gzip-compressed.
        /// </summary>
        private string acceptEncoding;

        // This cache is used to avoid loading remote service status multiple times, and to avoid a
        // new web request to see if remote service is up and running for each call when i.ex. a
        // prompt delegate has been added to a remote data function that only run
        private static readonly Dictionary<string, bool> remoteServiceIsAvailableCache = new Dictionary<string, bool>();
        /// <summary>
        /// Expiry time for each capability's entry in the availability cache. An entry counts as
        /// fresh only while its time is later than DateTime.Now.
        /// </summary>
        private static readonly Dictionary<string, DateTime> remoteServiceIsAvailableCacheExpire = new Dictionary<string, DateTime>();
        /// <summary>
        /// Guards both cache dictionaries. It is held for the whole availability request, so
        /// concurrent checks wait and then reuse the fresh result.
        /// </summary>
        private static readonly object remoteServiceIsAvailableCheckLock = new object();

        [DoNotUseOutsideAssembly]
        internal class Capabilities
        {
            /// <summary>
            /// Compared case-insensitively with ServiceCapability in CreateJobContents to choose
            /// the version threshold for sending NULL inputs.
            /// </summary>
            internal static readonly string DALDATRO = "DALDATRO";
            internal static readonly string PYTHON = "PYTHON";
            internal static readonly string R = "R";
        }

        // Default header names
        private const string CorrelationIdHeader = "X-Service-Correlation-Id";
        /// <summary>
        /// Sent on job status, result and cancel requests. It is also read back from the 202
        /// response of the job POST to learn the new job's id.
        /// </summary>
        private const string JobIdHeader = "X-Service-Job-Id";
        /// <summary>
        /// Added only on requests sent to a direct service URL, together with TrustOriginValue.
        /// </summary>
        private const string TrustOriginHeader = "X-Trust-Origin";
        private const string TrustOriginValue = "trusted";

        /// <summary>
        /// Both the first polling pause and the step added after each poll. jobPollingMillisMax
        /// caps the pause.
        /// </summary>
        private readonly double jobPollingMillisMin;
        private readonly double jobPollingMillisMax;
        /// <summary>
        /// Compression also requires the service to advertise gzip, so this flag alone does not
        /// compress the upload.
        /// </summary>
        private readonly bool uploadCompressed;
        private readonly bool uploadChunked;
        /// <summary>
        /// Passed to SbdfDataWriter for every input table that is written into the job upload.
        /// </summary>
        private readonly bool exportRle;
        /// <summary>
        /// When true, an untrusted or unapproved script is blocked unless the service's /config
        /// disables trust checks.
        /// </summary>
        private readonly bool checkServiceSettingForUntrustedScripts;

        protected const int MaxScriptOutputLength = 2000000;
        /// <summary>
        /// Both positive and negative availability results are reused for this many seconds before
        /// the capability endpoint is asked again.
        /// </summary>
        private const int RemoteServiceCacheExpireSeconds = 5;

        protected RemoteServiceClient(double jobPollingMillisMin, double jobPollingMillisMax, bool uploadCompressed, bool uploadChunked, bool exportRle, bool checkServiceSettingForUntrustedScripts)
        {
            this.jobPollingMillisMin = jobPollingMillisMin;
            this.jobPollingMillisMax = jobPollingMillisMax;
            this.uploadCompressed = uploadCompressed;
            this.uploadChunked = uploadChunked;
            this.exportRle = exportRle;
            this.checkServiceSettingForUntrustedScripts = checkServiceSettingForUntrustedScripts;
        }

        /// <summary>
        /// Runs one invocation from start to finish and returns an empty prompt list on success.
        /// Each failing job status, HTTP error or cancellation ends in an exception instead.
        /// </summary>
        public IEnumerable<PromptRequest> RunFunction(DataFunctionInvocation invocation)
        {
            Stopwatch overallStopWatch = new Stopwatch();
            overallStopWatch.Start();
            // Connectivity is checked before any session is started, so an offline client fails
            // immediately without making network calls.
            ConnectivityService serverService = invocation.ImportContext.GetServiceInternal<ConnectivityService>();
            if (serverService == null)
            {
                throw ExceptionHelper.InvalidOperation("Could not get connectivity service.");
            }
            if (serverService.Server == null || !serverService.IsOnline)
            {
                throw ExceptionHelper.InvalidOperation("Not connected to server.");
            }

            var sessionService = GetSessionService(invocation);
            // The session service is disposed in the finally block only when the settings require
            // a separate session. Otherwise it belongs to whoever supplied it.
            var sessionServiceToDispose = DataFunctionConstants.AlwaysRunInSeparateSession(invocation.AdditionalSettings) ? sessionService : null;

            // Read once here. The same flag adds "debug": true to the analytic spec and is passed
            // on to HandleTextOutputs.
            var debug = invocation.ImportContext.GetService<DataFunctionSettings>().EnableDebugPrefset;

            try
            {
                ProgressService.CurrentProgress.CheckCancel();
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                Logger.Debug("Starting session...");
                using (var session = sessionService.StartSession())
                {
                    Logger.DebugFormat(Localization.InvariantCulture, "Session started with correlationId={0}", session.CorrelationId);
                    // Prepare session for execution.
                    //
                    // In some schenarios the availability of a remote service is checked independent of the actual data function method invocation.  As an
                    // example the Json call DataFunction.getParameters use information outside the formal definition of the DataFunctionDefinition class (it
                    // uses the Settings property) that can indicate if a remote service is used or not.  In these cases IsAvailable will be called and checked,
                    // but the starting of a session can only really make sense when an actual invocation with collected parameter values is in progress.  Thus
                    // certain configuration information has to be retrieved now (a later release of the service might make it possible to configure these
                    // properties separatly from any behavior when executing a remote method call).
                    using (var configResponse = ExecuteDirectWebRequestWithRetry(serverService.Server, session.CorrelationId, session.ServiceDirectUrl, "/config"))
                    {
                        // Any status other than 200 leaves the trust, version and encoding fields
                        // unchanged, so the defaults or values from an earlier run apply.
                        if (HttpClient.GetStatusCode(configResponse) != System.Net.HttpStatusCode.OK)
                        {
                            //This might happen in service 1.0.0
                            Logger.Debug("Service configuration not available.  Assuming trust is required.");
                        }
                        else
                        {
                            using (var responseStream = configResponse.GetResponseStream())
                            using (var reader = new StreamReader(responseStream))
                            {
                                JsonBundle jsonBundle;
                                // The configuration bundle is optional. A body that fails to
                                // parse, or has no "configuration" key, is silently ignored, just
                                // like a non-200 status.
                                if (JsonBundle.TryDeserialize(reader.ReadToEnd(), out jsonBundle) && jsonBundle != null && jsonBundle.ContainsKey("configuration"))
                                {
                                    bool val;
                                    if (jsonBundle.GetBundle("configuration").TryGet("disable.elteno.trust.checks", out val))
                                    {
                                        disableTrustChecks = val;
                                    }
                                    string version;
                                    if (jsonBundle.GetBundle("configuration").TryGet("service.version", out version))
                                    {
                                        // An unparsable version falls back to 1.0. This disables
                                        // the null-input handling that CreateJobContents enables
                                        // for newer DALDATRO and Python services.
                                        serviceVersion = System.Version.TryParse(version, out var v) ? v : new System.Version(1, 0);
                                    }
                                    string acceptEncodingLocal;
                                    if (jsonBundle.GetBundle("configuration").TryGet("service.uploads.accept-encoding", out acceptEncodingLocal))
                                    {
                                        // The minimum server version for sending gzip uploads
                                        // through the server. It is compared only when there is no
                                        // direct service URL.
                                        System.Version minimalAllowedServerVersionForGzipUploadThroughServer = new System.Version(62, 0, 11101, 5427);
                                        // Example: with no direct URL and an older server, a
                                        // service that advertises "gzip" still gets acceptEncoding
                                        // = null, so SupportsGzip returns false and the upload
                                        // stays uncompressed.
                                        if (string.IsNullOrEmpty(session.ServiceDirectUrl) && serverService.Server.TechnicalVersion < minimalAllowedServerVersionForGzipUploadThroughServer)
                                        {
                                            // when passing RemoteService uploads through the Elteno Server it needs to be 62.0.11101.5427 or later to have HTTP POST data pass through
                                            TraceLogger.TraceFormat(Logger, "When proxing through the Elteno Server it needs to be of technical version >= {0} to allow content-encoding {1}", minimalAllowedServerVersionForGzipUploadThroughServer, acceptEncodingLocal);
                                            acceptEncoding = null;
                                        }
                                        else
                                        {
                                            acceptEncoding = acceptEncodingLocal;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // This check runs before any input is serialized or uploaded, so a blocked
                    // script never reaches the service.
                    if (checkServiceSettingForUntrustedScripts && !disableTrustChecks)
                    {
                        if (!invocation.DataFunctionDefinition.IsApprovedOrTrusted())
                        {
                            Logger.Info("Blocking script executing since the service have not disabled trust checks and the script is untrusted or not approved");
                            var notTrustedClientWrapper = new NotTrustedFunctionClientWrapper(invocation.DataFunctionDefinition);
                            // The NotTrustedFunctionClientWrapper's result becomes this method's
                            // result. The session is still disposed by the using block and the
                            // finally block.
                            return notTrustedClientWrapper.RunFunction(invocation);
                        }
                    }

                    // This first timing covers session start, the config request and the trust
                    // check. It later becomes the first of four values in the timing log.
                    var prepareServerDurationInSeconds = stopwatch.Elapsed.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                    ProgressService.CurrentProgress.ExecuteSubtask(Resources.DataFunctions_ExecutingFunction);
                    // The multipart content must stay alive until the upload lambda below has
                    // copied it. Its input streams are also registered with the invocation for
                    // disposal.
                    using (var content = CreateJobContents(invocation, debug))
                    {
                        ProgressService.CurrentProgress.CheckCancel();
                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.RemoteService_SendingData);

                        stopwatch.Restart();
                        string jobId;
                        using (var response = ExecuteDirectWebRequestWithRetry(serverService.Server, session.CorrelationId, session.ServiceDirectUrl, "/job", httpMethod: "POST", requestApply: uploadReq =>
                        {
                            // Both the client setting and a gzip entry in the service's
                            // accept-encoding are needed before the body is compressed.
                            var shouldCompressContent = uploadCompressed && SupportsGzip(acceptEncoding);
                            if (shouldCompressContent)
                            {
                                // Headers and the content type are set before GetRequestStream,
                                // because HttpWebRequest does not allow header changes once the
                                // request stream has been opened.
                                uploadReq.Headers["Content-Encoding"] = "gzip";
                            }
                            uploadReq.ContentType = content.Headers.ContentType.ToString();
                            if (uploadChunked)
                            {
                                uploadReq.SendChunked = true; //issues with server proxy when used, gets content length of 0 but still seems to post it, don't know what proxy does
                            }
                            // Disposing the GZipStream writes the gzip trailer and closes the
                            // underlying request stream, so the compressed body is complete when
                            // the using block ends.
                            using (var requestStream = shouldCompressContent
                                ? (Stream)new GZipStream(uploadReq.GetRequestStream(), CompressionLevel.Fastest)
                                : uploadReq.GetRequestStream())
                            {
                                // The async copy is waited on synchronously, so the upload
                                // finishes inside the request callback before the response is
                                // read.
                                content.CopyToAsync(requestStream).Wait();
                            }
                        }))
                        {
                            // The service must answer a job POST with 202 Accepted. Any other
                            // status, even 200, is treated as an error, and the body is turned
                            // into a message by ExtractErrorString.
                            if (HttpClient.GetStatusCode(response) != HttpStatusCode.Accepted)
                            {
                                throw ExceptionHelper.InvalidOperation("Unexpected response\r\n{0}", ExtractErrorString(response));
                            }
                            jobId = RemoteServiceClient.GetJobId(response);
                            Debug.Assert(!string.IsNullOrEmpty(jobId));
                        }

                        var sendDataDurationInSeconds = stopwatch.Elapsed.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                        stopwatch.Restart();

                        ProgressService.CurrentProgress.ExecuteSubtask(Resources.RemoteService_Waiting);
                        // Blocks, polling the service, until the job leaves the Created/InProgress
                        // states or the user cancels, which raises ProgressCanceledException.
                        var jobStatus = WaitForCompletion(serverService.Server, session.CorrelationId, jobId, session.ServiceDirectUrl);
                        switch (jobStatus)
                        {
                            case JobStatus.Timeout:
                                throw new TimeoutException(Resources.RemoteService_Error_Timeout);
                            case JobStatus.NotFound:
                                throw ExceptionHelper.InvalidOperation(Resources.RemoteService_Error_NotFound);
                            case JobStatus.Failed:
                                throw ExceptionHelper.InvalidOperation(Resources.RemoteService_Error_Failed);
                            case JobStatus.Interrupted:
                                throw ExceptionHelper.InvalidOperation(Resources.RemoteService_Error_Interrupted);
                            // Placed before the Done cases but still matches only values not named
                            // elsewhere. Created and InProgress cannot arrive here because
                            // WaitForCompletion keeps polling on them.
                            default:
                                throw ExceptionHelper.InvalidOperation(Resources.RemoteService_Error_UnknownStatus, jobStatus);
                            case JobStatus.Done:
                            // A job that finished with an error still goes on to read its text
                            // output and outputs. hasError below lets the subclass raise the
                            // script's error.
                            case JobStatus.DoneWithError:
                                var waitForCompletionDurationInSeconds = stopwatch.Elapsed.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                                stopwatch.Restart();

                                ProgressService.CurrentProgress.ExecuteSubtask(Resources.RemoteService_RetrievingResults);
                                // Load errors, warnings and script output
                                using (var response = ExecuteDirectWebRequestWithRetry(serverService.Server, session.CorrelationId, session.ServiceDirectUrl, "/jobresponse", jobId))
                                {
                                    if (HttpClient.GetStatusCode(response) != HttpStatusCode.OK)
                                    {
                                        throw ExceptionHelper.InvalidOperation("Failed to retrieve job results\r\n{0}", ExtractErrorString(response));
                                    }
                                    using (var responseStream = response.GetResponseStream())
                                    using (var reader = new StreamReader(responseStream))
                                    {
                                        string lastError;
                                        string[] warnings;
                                        string scriptOutput;
                                        JsonBundle jsonBundle;
                                        // If the payload cannot be read, placeholder strings are
                                        // passed on instead, so HandleTextOutputs is always called
                                        // with non-null values.
                                        if (JsonBundle.TryDeserialize(reader.ReadToEnd(), out jsonBundle) && jsonBundle != null && jsonBundle.ContainsKey("payload"))
                                        {
                                            var payload = jsonBundle.GetBundle("payload");
                                            payload.TryGet("lastError", out lastError);
                                            payload.TryGet("scriptOutput", out scriptOutput);
                                            warnings = payload.GetStringArray("warnings", true) ?? Array.Empty<string>();
                                            // Line endings in the script output are converted to
                                            // CRLF. A missing scriptOutput becomes an empty
                                            // string.
                                            scriptOutput = scriptOutput == null ? string.Empty : scriptOutput.ReplaceOrdinal("\n", "\r\n");
                                        }
                                        else
                                        {
                                            lastError = "Unable to deserialize error output.";
                                            warnings = new[] { "Unable to deserialize warnings output." };
                                            scriptOutput = "Unable to deserialize script output.";
                                        }

                                        var hasError = jobStatus.Equals(JobStatus.DoneWithError);
                                        // True for trusted or approved scripts, and also for
                                        // untrusted ones when the service disabled trust checks
                                        // and this client honours that setting.
                                        bool ignoreTrustIssues = invocation.DataFunctionDefinition.IsApprovedOrTrusted() || (checkServiceSettingForUntrustedScripts && disableTrustChecks && !invocation.DataFunctionDefinition.IsApprovedOrTrusted());

                                        HandleTextOutputs(invocation, hasError, ignoreTrustIssues, debug, lastError, warnings, scriptOutput);
                                    }
                                }

                                // Outputs are downloaded one at a time in definition order, and
                                // each step reports progress and checks for cancellation.
                                ProgressService.CurrentProgress.ExecuteSubtask(Resources.RemoteService_RetrievingOutputsProgressTitle, invocation.DataFunctionDefinition.OutputParameters.Count, Resources.RemoteService_InputOrOutputParameterProgress, () =>
                                {
                                    var cxxSession = invocation.ImportContext.GetService<CxxSession>();
                                    var methodRegistry = invocation.ImportContext.GetService<GlobalMethodRegistry>();
                                    // Created once and combined with the column origin of every
                                    // output, so each output column records which input columns
                                    // fed the function.
                                    var originForInputColumns = invocation.CreateInputColumnsOrigin();

                                    foreach (var output in invocation.DataFunctionDefinition.OutputParameters)
                                    {
                                        ProgressService.CurrentProgress.CheckCancel();
                                        try
                                        {
                                            ProgressService.CurrentProgress.TryReportProgress();
                                            // Each output is requested by the file name that
                                            // CreateOutputBundle announced to the service: the
                                            // output's name plus ".sbdf".
                                            var filename = output.Name + ".sbdf";
                                            using (var response = ExecuteDirectWebRequestWithRetry(serverService.Server, session.CorrelationId, session.ServiceDirectUrl, "/resource/" + filename))
                                            using (var responseStream = response.GetResponseStream())
                                            using (var reader = new SbdfDataRowReader(SeekableStream.MakeSeekable(responseStream, "rsc"), null, DataOrigin.DataFunction(invocation.DataFunctionDefinition, output),
                                                    c => ColumnOrigin.Combine(c, originForInputColumns), false))
                                            {
                                                // Loads all rows of the streamed SBDF data into the
                                                // native session under a fresh GUID name, with no
                                                // row limit.
                                                var viewResult = CxxCreateViewResult.Create(reader, cxxSession, Guid.NewGuid().ToString(), ulong.MaxValue, false);
                                                var cxxViewResult = new CxxViewResult(viewResult, reader.ResultProperties, cxxSession, methodRegistry);
                                                // The owning reader is handed to the invocation,
                                                // which then holds the loaded view for this output.
                                                invocation.SetOutput(output.Name, CxxViewReader.CreateOwningReader(cxxViewResult, null));
                                            }
                                        }
                                        catch (WebException e)
                                        {
                                            // Only web failures are translated here, and only the
                                            // error body the service sends is kept. Other read
                                            // failures go to the outer catch blocks.
                                            throw ExceptionHelper.InvalidOperation("Unable to retrieve job outputs\r\n{0}", ExtractErrorString(e.Response));
                                        }
                                    }
                                });

                                var retrieveOutputResultsDurationInSeconds = stopwatch.Elapsed.TotalSeconds.ToString(CultureInfo.InvariantCulture);

                                if (WebTimingLog.IsInfoEnabled)
                                {
                                    overallStopWatch.Stop();
                                    // Combines the session's correlation id and the job id, such
                                    // as "abc-123", so timing entries can be matched with service
                                    // logs.
                                    string executionContext = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", session.CorrelationId, jobId);
                                    string userId = EltenoPrincipal.CurrentEltenoPrincipalName;
                                    var timingLogEventData = new TimingLogEventData(
                                            GetTimingLogString(),
                                            log4net.Core.Level.Info,
                                            overallStopWatch.ElapsedMilliseconds,
                                            executionContext,
                                            userId,
                                            OperationStatus.Success,
                                            string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}-{3}", prepareServerDurationInSeconds, sendDataDurationInSeconds, waitForCompletionDurationInSeconds, retrieveOutputResultsDurationInSeconds),
                                            null);
                                    WebTimingLog.LogToTimingLog(timingLogEventData);
                                }

                                return new List<PromptRequest>();
                        }
                    }
                }
            }
            catch (CanceledException)
            {
                // Cancellation is rethrown before the general catch, so a user cancel is not
                // logged as a failed script.
                throw;
            }
            catch (WebException we)
            {
                // A 401 means the session is no longer valid and is reported with its own message.
                // Other web errors are turned into the service's error text when one can be
                // extracted.
                if (HttpClient.GetStatusCode(we) == HttpStatusCode.Unauthorized)
                {
                    throw ExceptionHelper.InvalidOperation(Resources.RemoteService_SessionClosed);
                }
                throw HandleWebException(we);
            }
            catch (Exception e)
            {
                // Logged and rethrown unchanged. Exceptions raised inside the WebException handler
                // above do not reach this catch.
                Logger.Warn("Script execution failed", e);
                throw;
            }
            finally
            {
                sessionServiceToDispose.DisposeIfNotNull();
            }
        }

        /// <summary>
        /// Remote execution never prompts for credentials, so the sequence is always empty.
        /// </summary>
        public IEnumerable<PromptRequest> PromptForCredentials()
        {
            yield break;
        }

        /// <summary>
        /// Each engine supplies its session service. Whether RunFunction disposes it depends on the
        /// separate-session setting.
        /// </summary>
        protected abstract RemoteServiceSessionService GetSessionService(DataFunctionInvocation invocation);
        protected abstract string GetTimingLogString();
        /// <summary>
        /// Called once per successful or errored job with the text read from /jobresponse, before
        /// any output is downloaded.
        /// </summary>
        protected abstract void HandleTextOutputs(DataFunctionInvocation invocation, bool hasError, bool ignoreTrustIssues, bool debug, string error, string[] warnings, string scriptOutput);
        protected abstract void ThrowEngineSpecificError(DataFunctionInvocation invocation, string error, bool ignoreTrustIssues);

        /// <summary>
        /// Called after inputs, outputs, script and debug flag are set but before analyticType, so
        /// a subclass cannot change analyticType through this hook.
        /// </summary>
        protected virtual void SetAdditionalAnalyticSpecSettings(JsonBundle analyticSpec)
        {
        }

        /// <summary>
        /// Exposes the value read from /config, so subclasses can see whether the service turned
        /// trust checks off. It stays false until a config response sets it.
        /// </summary>
        protected bool DisableTrustChecks
        {
            get { return disableTrustChecks; }
        }

        /// <summary>
        /// Used as the path segment when requests are routed through the server, and compared with
        /// the Capabilities names.
        /// </summary>
        protected abstract string ServiceCapability { get; }
        protected abstract string ServiceKindDisplayName { get; }

        /// <summary>
        /// Returns whether the named capability is available, asking the server at most once per
        /// capability every five seconds. Every failure counts as "not available" and is cached as
        /// such.
        /// </summary>
        protected static bool IsAvailableBase(ServerInformation server, string capabilityName)
        {
            lock (remoteServiceIsAvailableCheckLock)
            {
                // A fresh entry is answered from cache. A missing value counts as false.
                if (remoteServiceIsAvailableCacheExpire.TryGetValue(capabilityName, out var expireDate) && expireDate > DateTime.Now)
                {
                    var available = remoteServiceIsAvailableCache.TryGetValue(capabilityName, out var val) && val;
                    Logger.DebugFormat("{0} Service {1} (cached)", capabilityName, available ? "available" : "not available");
                    return available;
                }

                // The negative result and its expiry are stored before the request, so any early
                // return or exception leaves "not available" cached for five seconds.
                remoteServiceIsAvailableCache[capabilityName] = false;
                remoteServiceIsAvailableCacheExpire[capabilityName] = DateTime.Now.AddSeconds(RemoteServiceCacheExpireSeconds);
                try
                {
                    using (var response = ExecuteCapabilityRequest(server, capabilityName))
                    {
                        if (HttpClient.GetStatusCode(response) == HttpStatusCode.OK)
                        {
                            using (var responseStream = response.GetResponseStream())
                            {
                                if (responseStream != null)
                                {
                                    using (var reader = new StreamReader(responseStream))
                                    {
                                        // Only a first body line exactly equal to "true" counts as
                                        // available. Any other text, an empty body or a non-200
                                        // status falls through to false.
                                        if (reader.ReadLine() == "true")
                                        {
                                            remoteServiceIsAvailableCache[capabilityName] = true;
                                            Logger.Debug(capabilityName + " Service available");
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (CanceledException)
                {
                    Logger.Debug(capabilityName + " Service availability check cancelled");
                    return false;
                }
                catch (WebException e)
                {
                    // Return silently (and debug log, not info) if we get a not available response instead of trying
                    // to call it...
                    if (HttpClient.GetStatusCode(e) != HttpStatusCode.ServiceUnavailable)
                    {
                        // Any web status other than 503 is logged as a warning. A 503 is expected
                        // when the service is off and drops to the quiet debug message below.
                        Logger.Warn(capabilityName + " Service availability check failed", e);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(capabilityName + " Service availability check failed", e);
                    return false;
                }

                // Don't fail with this probably common exception (search log for R if not visible) 
                Logger.Debug(capabilityName + " Service not available");
                return false;
            }
        }

        /// <summary>
        /// Builds the job upload: one "data" part per input with a value, written as SBDF, plus one
        /// "script" part holding the JSON metadata that names every input and output.
        /// </summary>
        private MultipartFormDataContent CreateJobContents(DataFunctionInvocation invocation, bool debug = false)
        {
            var contents = new MultipartFormDataContent();
            var inputs = new List<JsonBundle>();
            ProgressService.CurrentProgress.ExecuteSubtask(Resources.RemoteService_PreparingInputsProgressTitle, invocation.DataFunctionDefinition.InputParameters.Count, Resources.RemoteService_InputOrOutputParameterProgress, () =>
            {
                foreach (var input in invocation.DataFunctionDefinition.InputParameters)
                {
                    ProgressService.CurrentProgress.CheckCancel();
                    ProgressService.CurrentProgress.TryReportProgress();
                    if (invocation.TryGetInput(input.Name, out var reader))
                    {
                        var exporter = new SbdfDataWriter(exportRle);
                        var streamToAddToRequest = new HybridStream();
                        // The stream is owned by the invocation, not by this method, because the
                        // multipart content reads it later during the upload and must find it
                        // still open.
                        invocation.AddDisposable(streamToAddToRequest);
                        exporter.Write(streamToAddToRequest, reader);
                        streamToAddToRequest.Flush();
                        // The stream is rewound after writing, or StreamContent would start at the
                        // end and send an empty part.
                        streamToAddToRequest.Seek(0, SeekOrigin.Begin);

                        inputs.Add(CreateInputBundle(input));

                        var fileContent = new StreamContent(streamToAddToRequest);
                        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        // The part file name matches the "file" field that CreateInputBundle
                        // writes, so the service can pair each data part with its entry in the
                        // spec.
                        contents.Add(fileContent, "data", input.Name + ".sbdf");
                    }
                    // DALDATRO, Python and R versions less than 1.4.0, 1.1.0 and 1.0.0 does not allow null values to pass over since they it's not sent as proper
                    // json.  Since remote function execution for script orchestration scripts do not pass parameters to the actual analytic script we can
                    // ignore parameter mismatch until we run actual on-demand computations from these scripts.
                    else if ((Capabilities.DALDATRO.Equals(ServiceCapability, StringComparison.CurrentCultureIgnoreCase) && serviceVersion >= System.Version.Parse("1.4"))
                        || (Capabilities.PYTHON.Equals(ServiceCapability, StringComparison.CurrentCultureIgnoreCase) && serviceVersion >= System.Version.Parse("1.1"))
                        || Capabilities.R.Equals(ServiceCapability, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // With base analytic the header information can be updated with null values, but since no input file will be sent for this parameter it is
                        // just logically correct when checking if any inputs does not match any parameters for actual function.
                        inputs.Add(CreateInputBundle(input, true));
                    }
                }
            });

            // Every output is listed, in definition order, whether or not the service produces it.
            // RunFunction later requests each one by the same file name.
            var outputs = invocation.DataFunctionDefinition.OutputParameters.Select(CreateOutputBundle).ToList();

            string scriptOrFunction, analyticType;
            GetScriptOrFunctionAndAnalyticType(invocation, out scriptOrFunction, out analyticType);
            string package;
            // A missing "package" setting leaves the value null, and it is still written to the
            // spec under "packages".
            invocation.DataFunctionDefinition.Settings.TryGetValue("package", out package);
            var analyticSpec = new JsonBundle
            {
                {"script", scriptOrFunction},
                {"packages", package},
                {"inputs", inputs},
                {"outputs", outputs}
            };
            if (debug)
            {
                analyticSpec["debug"] = true;
            }
            SetAdditionalAnalyticSpecSettings(analyticSpec);
            analyticSpec["analyticType"] = analyticType;
            var metadata = new JsonBundle();
            // A fresh GUID is made for each job upload and is separate from the session's
            // correlation id.
            var sessionId = Guid.NewGuid().ToString();
            metadata["sessionId"] = sessionId;
            metadata["analyticSpec"] = analyticSpec;

            // The metadata travels as a UTF-8 JSON part named "script", next to the binary "data"
            // parts.
            contents.Add(new StringContent(metadata.ToJson(), Encoding.UTF8, "application/json"), "script");

            return contents;
        }

        /// <summary>
        /// Example: with an analyticType setting of "function", the function name is sent. With any
        /// other setting, the script text is sent, or null if there is none. With no setting, a
        /// script means "script" and no script means "function" plus the function name.
        /// </summary>
        private static void GetScriptOrFunctionAndAnalyticType(DataFunctionInvocation invocation, out string scriptOrFunction, out string analyticType)
        {
            // Check if the definition has an analytic type in the definition, this is the case for "base" analytics that require setup information
            // conveyed in the analytic configuration file.
            var hasScript = invocation.DataFunctionDefinition.TryGetScript(out scriptOrFunction);
            bool functionInSettings;
            if (invocation.DataFunctionDefinition.Settings.TryGetValue("analyticType", out analyticType))
            {
                functionInSettings = analyticType == "function";
            }
            else
            {
                functionInSettings = !hasScript;
                analyticType = hasScript ? "script" : "function";
            }
            if (functionInSettings)
            {
                scriptOrFunction = invocation.DataFunctionDefinition.FunctionName;
            }
        }

        /// <summary>
        /// Polls until the job leaves Created/InProgress. It checks for cancellation before and
        /// after each poll, and each check may cancel the remote job and throw.
        /// </summary>
        private JobStatus WaitForCompletion(ServerInformation server, string correlationId, string jobId, string serviceDirectUrl)
        {
            // Example: with min 100 and max 350, the pauses are 100, 200, 300, 350, 350 ms and so
            // on, growing by min each round until capped at max.
            var sleepM = jobPollingMillisMin;
            while (true)
            {
                CheckCancel(server, correlationId, jobId, serviceDirectUrl);
                using (var response = ExecuteDirectWebRequestWithRetry(server, correlationId, serviceDirectUrl, "/job", jobId))
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    // Only the first line of the body is read, and it is expected to be a
                    // JSON-quoted status word.
                    var statusString = reader.ReadLine();
                    JobStatus status;
                    if (!TryParseStatusString(statusString, out status))
                    {
                        // An unknown status word ends polling at once with an exception, even
                        // though TryParseStatusString also sets Failed.
                        throw ExceptionHelper.InvalidOperation("Invalid status string {0}", statusString);
                    }
                    switch (status)
                    {
                        case JobStatus.Created:
                        case JobStatus.InProgress:
                            break;
                        default:
                            return status;
                    }
                }
                CheckCancel(server, correlationId, jobId, serviceDirectUrl);
                Thread.Sleep(TimeSpan.FromMilliseconds(sleepM));
                sleepM = Math.Min(sleepM + jobPollingMillisMin, jobPollingMillisMax);
            }
        }

        /// <summary>
        /// Does nothing unless the user has cancelled. If so, it asks the service to cancel the
        /// job, ignoring web errors other than logging them, and then always throws
        /// ProgressCanceledException.
        /// </summary>
        private void CheckCancel(ServerInformation server, string correlationId, string jobId, string serviceDirectUrl)
        {
            if (ProgressService.CurrentProgress.IsCanceled())
            {
                // Cancel remote call
                try
                {
                    using (ExecuteDirectWebRequestWithRetry(server, correlationId, serviceDirectUrl, "/job/cancel", jobId, "POST", request =>
                    {
                        // A POST with no body still needs an explicit zero Content-Length header.
                        request.ContentLength = 0; // The service complaints if this is missing
                    }))
                    {
                    }
                }
                catch (WebException we)
                {
                    // If we cannot cancel the job the result will be retrieved when we finally get results
                    Logger.Debug("Error while canceling job", HandleWebException(we));
                }
                throw new ProgressCanceledException();
            }
        }

        /// <summary>
        /// Matches the status words with their surrounding double quotes and is case-sensitive.
        /// Example: the line "\"DONE\"" gives Done, while an unquoted DONE is unknown.
        /// </summary>
        private static bool TryParseStatusString(string statusString, out JobStatus status)
        {
            // Return a failed status if we can't parse status in order to try getting results before giving up
            switch (statusString)
            {
                case "\"INPROGRESS\"":
                    status = JobStatus.InProgress;
                    return true;
                case "\"DONE\"":
                    status = JobStatus.Done;
                    return true;
                case "\"DONEWITHERROR\"":
                    status = JobStatus.DoneWithError;
                    return true;
                case "\"FAILED\"":
                    status = JobStatus.Failed;
                    return true;
                case "\"INTERRUPTED\"":
                    status = JobStatus.Interrupted;
                    return true;
                case "\"TIMEOUT\"":
                    status = JobStatus.Timeout;
                    return true;
                case "\"NOTFOUND\"":
                    status = JobStatus.NotFound;
                    return true;
                case "\"CREATED\"":
                    status = JobStatus.Created;
                    return true;
                default:
                    Logger.DebugFormat("Unknown job status: {0}", statusString);
                    status = JobStatus.Failed; break;
            }
            return false;
        }

        private static string GetJobId(WebResponse response)
        {
            // Returns null for a missing response or a missing header. Headers.Get yields null
            // when the name is absent.
            if (response == null) return null;
            return response.Headers.Get(JobIdHeader);
        }

        // We might do additional validation here by servers/services to determine what can be passed into a remote function, such as vectors or similar data
        private static JsonBundle CreateInputBundle(InputParameter input, bool isNull = false)
        {
            var json = new JsonBundle();
            json.Add("name", input.Name);
            json.Add("type", isNull ? "NULL" : GetParameterTypeString(input.ParameterType));
            json.Add("file", input.Name + ".sbdf");
            return json;
        }

        /// <summary>
        /// Maps the three supported parameter kinds to the service's lowercase type words. Any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetParameterTypeString(ParameterType parameterType)
        {
            switch (parameterType)
            {
                case ParameterType.Value:
                    return "value";
                case ParameterType.Column:
                    return "column";
                case ParameterType.Table:
                    return "table";
                default:
                    throw new ArgumentOutOfRangeException("parameterType", parameterType, null);
            }
        }

        private static JsonBundle CreateOutputBundle(OutputParameter output)
        {
            var json = new JsonBundle();
            json.Add("name", output.Name);
            json.Add("file", output.Name + ".sbdf");
            return json;
        }

        /// <summary>
        /// Asks the server's node manager whether the capability is present. It needs a principal
        /// on the current thread, or it throws before any request is made.
        /// </summary>
        private static HttpWebResponse ExecuteCapabilityRequest(ServerInformation server, string capabilityName)
        {
            var principal = EltenoPrincipal.Current;
            if (principal == null)
            {
                throw new InvalidOperationException("No account on thread that makes call to remote service.");
            }
            return EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(new Uri("/elteno/nodemanager/capability/" + capabilityName, UriKind.Relative), principal, server);
        }

        /// <summary>
        /// The single entry point for every session-bound service call. It adds the correlation and
        /// job id headers when given, and it runs requestApply last so callers can write the body
        /// after headers are set.
        /// </summary>
        private HttpWebResponse ExecuteDirectWebRequestWithRetry(
            ServerInformation server,
            string correlationId,
            string serviceDirectUrl,
            string serviceRelativePath,
            string jobId = null,
            string httpMethod = "GET",
            Action<HttpWebRequest> requestApply = null)
        {
            // The call fails fast if the thread has no account, because both routes need a
            // principal to authenticate.
            var principal = EltenoPrincipal.Current;
            if (principal == null)
            {
                throw new InvalidOperationException("No account on thread that makes call to remote service.");
            }
            // Without a direct URL, the request is routed through the server under
            // /elteno/s/{capability}/, and no trust-origin or username headers are added. With a
            // direct URL, the path is resolved against that URL, and those headers are sent.
            if (string.IsNullOrEmpty(serviceDirectUrl))
            {
                // A leading slash is trimmed so that "/job" becomes "/elteno/s/{capability}/job"
                // rather than a path with a double slash.
                return EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(new Uri("/elteno/s/" + ServiceCapability + "/" + serviceRelativePath.TrimStart('/'), UriKind.Relative), principal, server, request =>
                {
                    request.Method = httpMethod;
                    // Assign correlation ids to any request to get correct logging
                    if (correlationId != null)
                    {
                        request.Headers.Add(CorrelationIdHeader, correlationId);
                    }
                    if (jobId != null)
                    {
                        request.Headers.Add(JobIdHeader, jobId);
                    }
                    if (requestApply != null)
                    {
                        requestApply(request);
                    }
                });
            }
            else
            {
                return EltenoRequest.ExecuteRequestOnSpecificEltenoServerWithRetry(new Uri(new Uri(serviceDirectUrl), serviceRelativePath), principal, server, request =>
                {
                    request.Method = httpMethod;
                    request.Headers.Add(TrustOriginHeader, TrustOriginValue);
                    // Assign correlation ids to any request to get correct logging
                    if (correlationId != null)
                    {
                        request.Headers.Add(CorrelationIdHeader, correlationId);
                    }
                    if (jobId != null)
                    {
                        request.Headers.Add(JobIdHeader, jobId);
                    }
                    // Assign username if available.
                    if (principal is ITrustLoginNamePrincipal trustLoginNamePrincipal)
                    {
                        // The login name is sent as Base64 of its UTF-8 bytes, so names with
                        // non-ASCII characters can be carried in a header.
                        request.Headers.Add("X-Username-Base64", Convert.ToBase64String(Encoding.UTF8.GetBytes(trustLoginNamePrincipal.TrustLoginName)));
                    }
                    if (requestApply != null)
                    {
                        requestApply(request);
                    }
                });
            }
        }

        /// <summary>
        /// Prefers a readable error from the service's JSON body. When none can be read, the
        /// original WebException is returned so its details are kept.
        /// </summary>
        private static Exception HandleWebException(WebException e)
        {
            var error = ExtractErrorString(e.Response);
            if (!string.IsNullOrEmpty(error))
            {
                return ExceptionHelper.InvalidOperation(error);
            }
            return e;
        }

        /// <summary>
        /// Returns an empty string for a null response, an empty stream or a body that is not JSON.
        /// Otherwise it formats the body's error, status and message fields, with 0 or empty text
        /// when a field is missing.
        /// </summary>
        private static string ExtractErrorString(WebResponse r)
        {
            if (r == null) return string.Empty;

            var errorString = string.Empty;
            using (var stream = r.GetResponseStream())
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        JsonBundle jj;
                        if (JsonBundle.TryDeserialize(reader.ReadToEnd(), out jj))
                        {
                            errorString = string.Format(CultureInfo.CurrentCulture, "Error from Remote Service: {0} ({1}) - {2}", jj.GetString("error", null), jj.GetInt("status", 0), jj.GetString("message", null));
                        }
                    }
                }
                return errorString;
            }
        }

        /// <summary>
        /// Splits the header on commas and returns true as soon as one entry parses with the coding
        /// gzip, in any case. Example: "deflate, gzip;q=0.5" gives true, and null or blank gives
        /// false.
        /// </summary>
        private static bool SupportsGzip(string acceptEncoding)
        {
            if (string.IsNullOrWhiteSpace(acceptEncoding)) return false;

            var compressionTypes = acceptEncoding.Split(',');
            foreach (var compressionType in compressionTypes)
            {
                if (TransferCodingWithQualityHeaderValue.TryParse(compressionType, out var codingWithQuality))
                {
                    if ("gzip".Equals(codingWithQuality.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
