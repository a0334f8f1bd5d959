/*
 * Runs one job on a server from the command line and turns its outcome into a process exit code.
 * Run connects and starts the job, then either returns at once or polls the job's status with a
 * growing interval. Polling stops when the status leaves Queued/InProgress;
 * WriteFinishedAndGetExitCode then maps it to an exit code and JobFinished prints the result.
 * Ctrl+C and an optional configured time limit share one check that throws
 * OperationCanceledException, which Run catches to abort the job on the server. Any other
 * exception ends with ClientExecutionError.
 */
namespace Elteno.Dxp.Automation.ClientJobSender
{
    using Elteno.Dxp.Automation.JobBuilder;
    using Elteno.Dxp.Web.Worker.Automation;
    using Elteno.Dxp.Automation.ClientJobSender.Properties;
    using System;
    using System.Threading;

    internal static class JobExecutionHandler
    {
        //Poll server for job execution status
        private static readonly int MinPollInterval = Settings.GetAppConfigSetting("Elteno.MinPollIntervalMs", 500);
        /// <summary>
        /// This is the upper bound for the doubling. With the defaults the interval goes 500, 1000,
        /// 2000, 4000, 8000 ms and then stays there, because doubling stops once it is no longer
        /// below this value.
        /// </summary>
        private static readonly int MaxPollInterval = Settings.GetAppConfigSetting("Elteno.MaxPollIntervalMs", 8000);
        private const string ProgressIndicator = ".";

        public static Program.ExitCode Run(CommandLineManager cmd)
        {
            Global.ValidateArgumentNotNull("cmd", cmd);
            ExecutionStatus status = null;
            EltenoServerJobExecutor executor = null;

            try
            {
                bool cancelJob = false;

                // Connect
                DateTime startTime = DateTime.Now;
                // Set default to no time out except if value set in configuration file
                // In that case time out after relative time or at local clock time if given local clock time
                int maxtime = Settings.GetAppConfigSetting("Elteno.MaxJobExecutionTimeSeconds", -1);
                // A value of zero or below (default -1) means no limit, since DateTime.MaxValue is
                // never passed. With 3600, the limit is one hour after startTime on the local
                // clock.
                DateTime absoluteExitTime = maxtime > 0 ? startTime + TimeSpan.FromSeconds(maxtime) : DateTime.MaxValue;
                // The first Ctrl+C only sets the flag and keeps the process alive, so the job can
                // be aborted on the server. A second Ctrl+C is not canceled and ends the process.
                // The handler runs on another thread and shares cancelJob with the check below.
                Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs args)
                {
                    if (cancelJob)
                    {
                        args.Cancel = false;
                    }
                    else
                    {
                        args.Cancel = true;
                        cancelJob = true;
                    }
                };

                Logger.Console(Resources.ConnectingToServer, cmd.ServerUrl);
                Logger.ConsoleOnly(Global.FormatInvariant(Resources.CancelJobCommand, "Ctrl+C"));

                // This is the single point where cancel and timeout become
                // OperationCanceledException. It is handed to the connection, called once after
                // the start, and called between the short sleeps of the poll loop.
                Action ThrowOnCancelOrTimeout = () =>
                {
                    if (DateTime.Now > absoluteExitTime)
                    {
                        Logger.Console(string.Format("Maximum execution time {0} exceeded.", (absoluteExitTime - startTime)), Logger.Level.Error);
                    }
                    if (cancelJob || DateTime.Now > absoluteExitTime)
                    {
                        throw new OperationCanceledException();
                    }
                };

                ServerConnectionManager connection = ServerConnectionManager.Connect(new Uri(cmd.ServerUrl), Settings.GetAppConfigSetting("Elteno.Server.RequestTimeoutSeconds", 600), ThrowOnCancelOrTimeout);

                Logger.Debug("JobExecutionHandler", "Create Server Execution Handler {0}", cmd.ServerUrl);
                // Every executor request goes through the connection's authenticated retrying call
                // captured in this lambda.
                executor = new EltenoServerJobExecutor((relativeUri, requestApply, allowDuplicates) => connection.ExecuteAuthenticatedServerRequestWithRetry(relativeUri, requestApply, allowDuplicates));

                // Start execution
                Logger.Console(Resources.StartingJob, cmd.JobFilePath);
                // Library jobs send an empty content string plus the path with the flag set, while
                // other jobs send the file content.
                if (cmd.UseLibraryPath || cmd.UseLibraryId)
                {
                    Logger.Debug("JobExecutionHandler", "Starting library job.");
                    status = executor.StartJob(string.Empty, cmd.JobFilePath, true);
                }
                else
                {
                    Logger.Debug("JobExecutionHandler", "Starting job.");
                    status = executor.StartJob(cmd.JobFileContent, cmd.JobFilePath, false);
                }

                // Asynchronous mode reports Success right after the start call, without waiting
                // for a final status.
                if (cmd.MakeCallAsynchronous)
                {
                    Logger.Console(Resources.JobLaunched, Logger.Level.Info);
                    return Program.ExitCode.Success;
                }
                else
                {
                    ThrowOnCancelOrTimeout();
                    Logger.Console(status.Message, Logger.Level.Info);

                    // Poll for execution status
                    int pollIntervalMs = MinPollInterval;
                    // previousStatus starts as the same object as status, so on the first pass the
                    // messages match. A dot is printed and, with the defaults, the first wait is
                    // already doubled to 1000 ms.
                    ExecutionStatus previousStatus = status;
                    while (true)
                    {
                        switch (status.StatusCode)
                        {
                            case ExecutionStatusCode.Queued:
                            case ExecutionStatusCode.InProgress:
                                // An empty or null message is replaced with a default text, so the
                                // comparison below gets a non-null value.
                                if (string.IsNullOrEmpty(status.Message))
                                {
                                    status.Message = status.StatusCode == ExecutionStatusCode.InProgress ? Resources.Executing : Resources.JobQueued;
                                }

                                // An unchanged message counts as no news: a dot is printed and the
                                // wait doubles. A new message is printed and the wait drops back
                                // to the minimum.
                                if (previousStatus.Message.Equals(status.Message, StringComparison.OrdinalIgnoreCase))
                                {
                                    Console.Write(ProgressIndicator);
                                    if (pollIntervalMs < MaxPollInterval)
                                    {
                                        pollIntervalMs *= 2;
                                    }
                                }
                                else
                                {
                                    pollIntervalMs = MinPollInterval;
                                    Logger.Console(status.Message, Logger.Level.Info);
                                }
                                break;

                            // Any code other than Queued or InProgress ends polling and decides
                            // the exit code.
                            default:
                                return WriteFinishedAndGetExitCode(status);
                        }

                        // The wait is cut into ten slices so that cancel and timeout are noticed
                        // within a tenth of it, for example every 800 ms at 8000 ms.
                        for (int i = 0; i < 10; ++i)
                        {
                            Thread.Sleep(pollIntervalMs / 10);
                            ThrowOnCancelOrTimeout();
                        }

                        Logger.Debug("JobExecutionHandler", "Getting status of job {0}.", status.JobId);
                        previousStatus = status;
                        status = executor.GetStatus(status.JobId);
                        Logger.Debug("JobExecutionHandler", "Got status from server {0}, {1}, {2}.", status.JobId, status.StatusCode, status.Message);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Both executor and status are set only once the job has started, and only then is
                // there a job id to abort. The exit code is ServerExecutionError either way.
                if (executor != null && status != null)
                {
                    Logger.Console(Resources.JobCancelingServer, Logger.Level.Error);
                    status = executor.AbortJob(status.JobId, Resources.JobCanceledByUser);
                    Logger.Info("JobExecutionHandler", "Cancel job result {0}: {1} ({2}).", status.JobId, status.StatusCode, status.Message);
                }
                else
                {
                    Logger.Console(Resources.JobCanceling, Logger.Level.Error);
                }

                return JobFinished(Program.ExitCode.ServerExecutionError, Resources.JobCanceledByUser, string.Empty);
            }
            catch (Exception ex)
            {
                // Failures other than cancel or timeout end with ClientExecutionError, with the
                // full exception text written to the console.
                Logger.Console(Global.FormatInvariant(Resources.ErrorExecutingJob, cmd.JobFilePath), Logger.Level.Error);
                Logger.Console(ex.ToString(), Logger.Level.Error);
                return Program.ExitCode.ClientExecutionError;
            }
        }

        /// <summary>
        /// Maps a final status to an exit code. Only Finished gives Success; every other final code
        /// gives ServerExecutionError. Queued and InProgress are not final and throw, because Run
        /// calls this only for other codes.
        /// </summary>
        private static Program.ExitCode WriteFinishedAndGetExitCode(ExecutionStatus status)
        {
            Global.ValidateArgumentNotNull("status", status);
            switch (status.StatusCode)
            {
                case ExecutionStatusCode.Queued:
                case ExecutionStatusCode.InProgress:
                    throw new InvalidOperationException("Status cannot be " + status.StatusCode + " when exit.");

                case ExecutionStatusCode.NotSet:
                    return JobFinished(Program.ExitCode.ServerExecutionError, Global.FormatInvariant(Resources.ExecutionResultUnknownFormat, status.Message), string.Empty);

                case ExecutionStatusCode.Finished:
                    return JobFinished(Program.ExitCode.Success, Resources.ExecutionResultSuccess, status.StatusCode + Environment.NewLine + status.Message);

                case ExecutionStatusCode.Failed:
                    return JobFinished(Program.ExitCode.ServerExecutionError, Global.FormatInvariant(Resources.ExecutionResultFailed, status.StatusCode), status.Message);

                case ExecutionStatusCode.Canceled:
                    return JobFinished(Program.ExitCode.ServerExecutionError, Resources.JobCanceledOnServer, status.Message);

                case ExecutionStatusCode.Busy:
                    return JobFinished(Program.ExitCode.ServerExecutionError, Global.FormatInvariant(Resources.ExecutionResultBusy, status.StatusCode), status.Message);

                case ExecutionStatusCode.Missing:
                    return JobFinished(Program.ExitCode.ServerExecutionError, Resources.ExecutionResultJobNotRunning, status.Message);

                default:
                    return JobFinished(Program.ExitCode.ServerExecutionError, Global.FormatInvariant(Resources.ExecutionResultUnknownStatus, status.StatusCode), status.Message);
            }
        }

        /// <summary>
        /// Prints the message and error on one line, at Info level for Success and Error level
        /// otherwise. It returns the exit code so callers can return the result directly.
        /// </summary>
        private static Program.ExitCode JobFinished(Program.ExitCode exitCodeToSet, string message, string error)
        {
            Logger.Debug("JobExecutionHandler", "Job finished {0}. {1}. {2}.", exitCodeToSet, message, error);
            Logger.Console(message + " " + error, exitCodeToSet == Program.ExitCode.Success ? Logger.Level.Info : Logger.Level.Error);
            return exitCodeToSet;
        }
    }
}
