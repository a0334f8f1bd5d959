/*
 * Runs a job's tasks one after another inside the desktop application and reports progress and
 * outcome through a feedback callback. A private execution context answers the tasks' requests for
 * preferences and server links by prompting the user. Each prompt is prefilled with the last value
 * stored in JobBuilderPreferences, and the confirmed value is stored again. Each task runs under
 * the progress service, and after it succeeds the runner waits for background jobs to finish
 * before starting the next one. The first failing task ends the run with Failed feedback, a user
 * cancel is rethrown, and Finished is sent only after every task has succeeded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Web.Worker.Automation;

namespace Elteno.Dxp.Automation.JobBuilder
{
    internal class JobExecuterLocal : JobExecuter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JobExecuterLocal));

        internal class PreferencePromptModel
        {
            /// <summary>
            /// PreferenceName and TextToSelect are fixed at construction; Value is the only
            /// property the prompt can change, and GetPromptedValue reads it back after an Ok
            /// result.
            /// </summary>
            public PreferencePromptModel(string preferenceName, string value, string textToSelect)
            {
                PreferenceName = preferenceName;
                TextToSelect = textToSelect;
                Value = value;
            }

            public string PreferenceName { get; private set; }

            public string TextToSelect { get; private set; }

            public string Value { get; set; }
        }

        private class RunLocalContext : TaskExecutionContext
        {
            public RunLocalContext(AnalysisApplication application, string jobFilePath) : base(application, Location.Local, jobFilePath)
            {
            }

            public override string GetPreference(string preferenceName, string defaultValue)
            {
                // Every preference a task asks for is shown to the user, even when a value is
                // already stored; the stored value only fills in the prompt.
                return this.GetPromptedValue(preferenceName, JobExecuter.GetPreferences(Application), defaultValue);
            }

            public override string CreateLibraryLink(AnalysisApplication application, string path, string name)
            {
                Uri serverUri = MelbeNoLink.GetEltenoServerPublicUri(application.GetService<ConnectivityService>());
                string serverUrl;
                if (null != serverUri)
                {
                    serverUrl = serverUri.ToString();
                }
                else
                {
                    serverUrl = this.GetPromptedValue(Properties.Resources.ServerUrlCaption, JobExecuter.GetPreferences(application), "http://server");
                }

                string itemIdHex = LibraryPathToId(application, path + name);
                // A trailing slash is trimmed so the joined link never contains a double slash
                // before "/elteno".
                serverUrl = serverUrl.TrimEnd('/');
                return serverUrl + @"/elteno/library?guid=" + itemIdHex;
            }

            public override string CreateWebPlayerLibraryLink(AnalysisApplication application, string path, string name)
            {
                var manager = application.GetService<InternalLibraryManager>();
                // Unlike CreateLibraryLink, this never prompts; the library manager builds the web
                // link from the combined path and name.
                var serverUrl = manager.CreateWebClientLibraryFileLink(LibraryEntry.CombinePath(path, name),true);
                return serverUrl;
            }

            private string GetPromptedValue(string preferenceName, JobBuilderPreferences preferences, string defaultValue, string stringToSelect = null)
            {
                string value = defaultValue;
                if (null != preferences)
                {
                    value = preferences.GetTaskPreference(preferenceName, value);
                }

                PreferencePromptModel model = new PreferencePromptModel(preferenceName, value, stringToSelect);
                // Any result other than Ok throws ProgressCanceledException, which RunJobInternal
                // rethrows, so the whole run stops instead of reporting a failed task.
                if (Application.GetService<PromptService>().Prompt(model) != PromptResult.Ok)
                    throw new ProgressCanceledException();

                value = model.Value; // Use value from the prompt.
                if (null != preferences)
                {
                    preferences.SetTaskPreference(preferenceName, value);
                    // Storing and saving after each confirmation makes this entry the prefilled
                    // default the next time the same name is prompted.
                    preferences.Save();
                }
                return value;
            }
        }

        public static void RunJob(AnalysisApplication application, Job job, string jobFilePath, Action<ExecutionFeedback> feedback)
        {
            TaskExecutionContext context = new RunLocalContext(application, jobFilePath);
            RunJobInternal(job, context, feedback);
        }

        private static void RunJobInternal(Job job, TaskExecutionContext context, Action<ExecutionFeedback> feedback)
        {
            int stageCount = 0;
            // Example: a job with three tasks reports stages with counts 1 of 3, 2 of 3 and 3 of
            // 3, in the wording of the resource format.
            int stageTotal = job.Tasks.Count;
            ProgressService progress = context.Application.GetService<ProgressService>();

            foreach (Task t in job.Tasks)
            {
                stageCount++;
                string message = Localization.Format(Properties.Resources.RunStageProgress, t.Title, stageCount, stageTotal);
                if (null != feedback)
                    feedback(new ExecutionFeedback(message, ExecutionStatusCode.InProgress));

                try
                {
                    // Starts as a success status and is replaced by the task's own result inside
                    // the progress callback.
                    TaskExecutionStatus execresult = new TaskExecutionStatus(true);

                    Task taskInner = t;
                    Log.DebugFormat("Executing automation task {0} ({1}).", taskInner.Title, context.Id);
                    progress.ExecuteWithProgress(Properties.Resources.LocalProgressExecuteLocally, message, () => { execresult = taskInner.Execute(context); });

                    // A failed status stops the run at this task, so the remaining tasks are never
                    // executed.
                    if (!execresult.Ok)
                    {
                        Log.ErrorFormat("Automation task {0} failed with {1} ({2}).", taskInner.Title, execresult.ErrorMessage, context.Id);
                        feedback(new ExecutionFeedback(Localization.Format(Properties.Resources.ErrorExecutingTask, t.Title) + Environment.NewLine + execresult.ErrorMessage, ExecutionStatusCode.Failed));
                        return;
                    }

                    var jobTracker = context.Application.GetService<BackgroundJobTrackerService>();
                    // The wait between checks doubles and is capped: 100, 200, 400, 800 and then
                    // 1000 ms for every later pass, since 800 * 2 = 1600 exceeds 1000.
                    int sleep = 100;
                    while (jobTracker.HasCurrentJobs)
                    {
                        Log.DebugFormat(CultureInfo.InvariantCulture, "Waiting '{0}' for background progress to finish ({1}).", sleep, context.Id);
                        Thread.Sleep(sleep);
                        sleep = sleep * 2;
                        if (sleep > 1000)
                            sleep = 1000;
                        // Window messages are pumped on each pass, with the current document view
                        // in use, while this thread waits for background jobs.
                        using (DocumentView.BeginUse(DocumentView.Current))
                            System.Windows.Forms.Application.DoEvents(); // Done between each interation otherwise spinner is incomplete and other stuff accumulates in memory.
                    }
                }
                catch (ProgressCanceledException)
                {
                    // Cancellation goes to the caller instead of becoming Failed feedback.
                    throw;
                }
                catch (Exception e)
                {
                    // Any other exception, including one raised while waiting for background jobs,
                    // becomes Failed feedback with the full exception text and ends the run.
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "Automation task {0} failed with {1} ({2}).", t.Title, e, context.Id);
                    feedback(new ExecutionFeedback(Localization.Format(Properties.Resources.ErrorExecutingTask, t.Title) + Environment.NewLine + e, ExecutionStatusCode.Failed));
                    return;
                }
            }

            // Reached only when every task returned Ok; a job with no tasks reports Finished at
            // once.
            feedback(new ExecutionFeedback(string.Empty, ExecutionStatusCode.Finished));
        }
    }
}
