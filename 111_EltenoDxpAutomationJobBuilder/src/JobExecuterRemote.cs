/*
 * Runs a job on an analysis server and follows its progress by polling, passing each update to a
 * feedback callback. RunJob serializes the job to XML and starts it on the server known to the
 * connectivity service. Unless the reply says the job is finished, it starts a WinForms timer
 * whose ticks ask the server for status. Every reply passes through RespondToResultFromServer into
 * ReportStatus. That method either appends a dot to the last message and slows polling, or posts a
 * new message and resets the poll interval. Exceptions from server calls are turned into Failed
 * statuses, and any status other than InProgress, NotSet or Queued disposes the runner, which
 * stops polling.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Web.Worker.Automation;

namespace Elteno.Dxp.Automation.JobBuilder
{
    internal class JobExecuterRemote : JobExecuter, IDisposable
    {
        /// <summary>
        /// Poll intervals are in milliseconds. A new message resets the interval to the minimum,
        /// and a repeated message doubles it toward the maximum: 250, 500, 1000, 2000, 2000 and so
        /// on.
        /// </summary>
        private const int MinPollInterval = 250;
        private const int MaxPollInterval = 2000;

        private static readonly ILog Log = LogManager.GetLogger(typeof(JobExecuterRemote));

        private Timer timer = null;
        private EltenoServerJobExecutor serverJobExecutor = null;
        private ExecutionFeedback lastFeedback = null;
        private Action<ExecutionFeedback> feedbackAction = null;
        private string jobIdOnServer = null;

        public void RunJob(AnalysisApplication application, Job job, Action<ExecutionFeedback> feedback, string jobFilePath)
        {
            Robustness.ValidateArgumentNotNull("application", application);
            Robustness.ValidateArgumentNotNull("job", job);
            Robustness.ValidateArgumentNotNull("feedback", feedback);
            // A non-null timer means polling from an earlier RunJob is still active; Dispose is
            // what clears it.
            Robustness.Validate(this.timer == null, "The JobExecuterRemote object is already running a job.");

            this.feedbackAction = feedback;
            // Queued is not a terminal status, so this first report does not dispose the runner.
            this.ReportStatus(Properties.Resources.StatusConnectingToServer, ExecutionStatusCode.Queued);

            // Serialization happens outside ExecuteServiceCall, so an exception here leaves RunJob
            // instead of becoming a Failed status.
            string jobXml = GetJobXml(application, job);

            var result = this.ExecuteServiceCall(() =>
            {
                // Could not get connectivity service.
                // Null reference
                var connectivityService = application.GetService<ConnectivityService>();
                // The InvalidOperationExceptions thrown in this block are caught by
                // ExecuteServiceCall and returned as Failed with the server-access messages.
                if (connectivityService == null)
                {
                    throw new InvalidOperationException("Could not get connectivity service.");
                }

                // The server is null.
                // Null reference
                // The analysis app is offline
                // Invalid operation
                if (connectivityService.Server == null || connectivityService.IsOnline is false)
                {
                    throw new InvalidOperationException("Not connected to server.");
                }
                // Each request the executor makes goes to the connected server with retries;
                // allowDuplicates decides whether a retry may send the same request twice.
                this.serverJobExecutor = new EltenoServerJobExecutor((relativeUri, requestApply, allowDuplicates) =>
                { 
                    return EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(relativeUri, EltenoPrincipal.Current, connectivityService.Server, requestApply, new RetryOptions() { AllowRetryToCauseDuplicateRequests = allowDuplicates });
                });

                return this.serverJobExecutor.StartJob(jobXml, jobFilePath, false);
            }, "execute job");

            // The start reply is reported like any later status, so a terminal status disposes the
            // runner here, before any polling starts.
            this.RespondToResultFromServer(result);

            // When the start reply's Finished flag is set, no timer is created and no server id is
            // kept.
            if (result.Finished)
            {
                return;
            }

            this.jobIdOnServer = result.JobId;
            // This is a WinForms timer, so Tick is raised through the message loop of the thread
            // that started it, and GetStatusFromServer and ReportStatus run there.
            this.timer = new Timer();
            this.timer.Interval = MinPollInterval;
            this.timer.Tick += this.GetStatusFromServer;
            this.timer.Start();
        }

        public void AbortJob()
        {
            // There is nothing to abort before the server has returned a job id, or after Dispose
            // has cleared it.
            if (this.serverJobExecutor == null || string.IsNullOrEmpty(this.jobIdOnServer))
            {
                return;
            }

            if (this.timer != null)
            {
                // Polling stops before the abort request. The abort reply is then reported like
                // any status, and a terminal status disposes the runner.
                this.timer.Stop();
            }

            this.RespondToResultFromServer(this.ExecuteServiceCall(() =>
                {
                    return this.serverJobExecutor.AbortJob(this.jobIdOnServer, Properties.Resources.ExecutionCanceled);
                }, "abort"));
        }

        // IDisposable implementation.
        public void Dispose()
        {
            // Dispose can run from ReportStatus during a timer tick; stopping and disposing the
            // timer there ends polling, and GetStatusFromServer returns early once the executor is
            // cleared.
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer.Dispose();
                this.timer = null;
            }

            this.serverJobExecutor = null;
            this.jobIdOnServer = null;
        }

        private static void LogWebException(string error, WebException e)
        {
            Log.Error(error, e);

            // Response details are logged only for protocol errors, where the server sent an HTTP
            // response.
            if (e.Status == WebExceptionStatus.ProtocolError)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (null != response)
                {
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "Status: {0} ({1})", response.StatusDescription, response.StatusCode);
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "Cookies: {0}", GetCookiesLogString(response.Cookies));
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "Content: {0}, {1}, {2}", response.ContentLength, response.ContentType, response.ContentEncoding);
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "Headers: {0}", GetHeaderCollection(response.Headers));
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "IsMutuallyAuthenticated: {0}", response.IsMutuallyAuthenticated);
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "Response: from {0}, using {1}, v {2}, uri {3}", response.Server, response.Method, response.ProtocolVersion, response.ResponseUri);
                }
            }
        }

        private static string GetCookiesLogString(CookieCollection cookies)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Cookie cookie in cookies)
            {
                if (sb.Length != 0) sb.Append(',');
                // Only cookie names are logged, with every value replaced, comma separated, for
                // example "a=***,b=***".
                sb.AppendFormat("{0}={1}", cookie.Name, @"***");
            }
            return sb.ToString();
        }

        private static string GetHeaderCollection(WebHeaderCollection headers)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < headers.Count; ++i)
            {
                string header = headers.GetKey(i);
                sb.Append(header + @": ");
                var values = headers.GetValues(i);
                if (null != values)
                    sb.Append(string.Equals(header, @"Set-Cookie", StringComparison.OrdinalIgnoreCase) ? @"***" : string.Join(@"; ", values));
                sb.AppendLine(string.Empty);
            }

            return sb.ToString();
        }

        private static string GetJobXml(AnalysisApplication application, Job job)
        {
            using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
            {
                // Create a stream with Job serialized as XML.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = false;
                // This is UTF-16 little-endian without a byte order mark; the reader below uses
                // the same encoding object, so the text reads back unchanged.
                settings.Encoding = new UnicodeEncoding(false, false);  // Don't use BOM.
                settings.OmitXmlDeclaration = true;

                // Disposing the writer at the end of this statement flushes its output, and since
                // CloseOutput stays at its default of false, the stream remains open for reading.
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    Job.Serialize(job, writer, application);

                // Convert the stream to a string.
                stream.Position = 0;
                // The stream is rewound just above, because the writer leaves it at the end, where
                // ReadToEnd would return an empty string.
                using (StreamReader jobXmlReader = new StreamReader(stream, settings.Encoding))
                    return jobXmlReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Turns exceptions from a server call into a Failed status carrying the current server job
        /// id, which the caller then reports. functionName only shapes the log text; "get status"
        /// gives "Failed to get status job.".
        /// </summary>
        private ExecutionStatus ExecuteServiceCall(Func<ExecutionStatus> func, string functionName)
        {
            try
            {
                return func();
            }
            catch (WebException webException)
            {
                string errorMessage = $"Failed to {functionName} job.";
                LogWebException(errorMessage, webException);
                return new ExecutionStatus(this.jobIdOnServer, ExecutionStatusCode.Failed, webException.ToString());
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // Could not get connectivity service, Could not access server, Analysis app is disconnected from the server
                Log.Error($"Failed to {functionName} job.", invalidOperationException);
                // The server-access messages are placed before the exception text, which covers
                // failures raised by the connectivity checks in RunJob.
                return new ExecutionStatus(this.jobIdOnServer, ExecutionStatusCode.Failed, Properties.Resources.ErrorExecutingJobOnServer + Environment.NewLine +
                                                                  Properties.Resources.ErrorAccessServer + Environment.NewLine + invalidOperationException);
            }
            catch (Exception exception)
            {
                this.ReportStatus(exception.ToString(), ExecutionStatusCode.Failed);
                string errorMessage = $"Failed to {functionName} job.";
                // General unhandled exception
                Log.Error(errorMessage, exception);
                return new ExecutionStatus(this.jobIdOnServer, ExecutionStatusCode.Failed, exception.ToString());
            }
        }

        private void GetStatusFromServer(object sender, EventArgs e)
        {
            // Ticks that arrive after Dispose has cleared the executor do nothing.
            if (this.serverJobExecutor == null)
            {
                return;
            }

            this.RespondToResultFromServer(this.ExecuteServiceCall(() =>
                {
                    return this.serverJobExecutor.GetStatus(this.jobIdOnServer);
                }, "get status"));
        }

        private void RespondToResultFromServer(ExecutionStatus response)
        {
            // Most codes pass their message through unchanged. Queued, InProgress and Busy get a
            // resource text when the message is empty, and NotSet or unlisted codes are reported
            // as Failed.
            switch (response.StatusCode)
            {
                case ExecutionStatusCode.NotSet:
                    // NotSet is reported as Failed, which also disposes the runner.
                    this.ReportStatus(Properties.Resources.UnknownResultFromStatusService + response.Message, ExecutionStatusCode.Failed);
                    break;
                case ExecutionStatusCode.Queued:
                    this.ReportStatus(string.IsNullOrEmpty(response.Message) ? Properties.Resources.StatusQueuedNoMessage :
                                                                               response.Message, response.StatusCode);
                    break;
                case ExecutionStatusCode.InProgress:
                    this.ReportStatus(string.IsNullOrEmpty(response.Message) ? Properties.Resources.StatusRunningNoMessage :
                                                                               response.Message, response.StatusCode);
                    break;
                case ExecutionStatusCode.Finished:
                    this.ReportStatus(response.Message,
                                      response.StatusCode);
                    break;
                case ExecutionStatusCode.Failed:
                    this.ReportStatus(response.Message,
                                      response.StatusCode);
                    break;
                case ExecutionStatusCode.Missing:
                    this.ReportStatus(response.Message,
                                      response.StatusCode);
                    break;
                case ExecutionStatusCode.Busy:
                    this.ReportStatus(string.IsNullOrEmpty(response.Message) ? Properties.Resources.StatusBusyNoMessage :
                                                                               response.Message, response.StatusCode);
                    break;
                case ExecutionStatusCode.Canceled:
                    this.ReportStatus(response.Message,
                                      response.StatusCode);
                    break;
                default:
                    // Any code not listed is named in the message and reported as Failed.
                    this.ReportStatus(Localization.Format(Properties.Resources.TaskStatusUnknown, response.StatusCode),
                                ExecutionStatusCode.Failed);
                    break;
            }
        }

        private void ReportStatus(string message, ExecutionStatusCode status)
        {
            // A dot update needs an earlier message, an InProgress or NotSet status, and a new
            // message that the last one starts with. Example: a last message "Running job"
            // followed by "Running job" again becomes "Running job.", and the interval doubles
            // from 250 to 500.
            bool updateDotsOnly = null != this.lastFeedback
                && (status == ExecutionStatusCode.InProgress || status == ExecutionStatusCode.NotSet) // just update the dots, do not create a new message.
                && this.lastFeedback.Message.StartsWith(message, StringComparison.Ordinal);

            if (updateDotsOnly)
            {
                // The earlier status is kept; only the text grows.
                this.lastFeedback = new ExecutionFeedback(this.lastFeedback.Message + ".", this.lastFeedback.Status);

                if (this.timer != null)
                {
                    // The timer is null until RunJob starts polling, so reports made before then
                    // leave no interval to adjust.
                    this.timer.Interval *= 2;
                    if (this.timer.Interval >= MaxPollInterval)
                        this.timer.Interval = MaxPollInterval;
                }
            }
            else
            {
                this.lastFeedback = new ExecutionFeedback(message, status);
                if (this.timer != null)
                    this.timer.Interval = MinPollInterval;
            }

            // The callback receives every update, including dot updates, before any dispose below.
            this.feedbackAction(this.lastFeedback);

            // dispose this object so that it cannot be used again
            if (status != ExecutionStatusCode.InProgress && status != ExecutionStatusCode.NotSet
                && status != ExecutionStatusCode.Queued)
                this.Dispose();
        }
    }
}
