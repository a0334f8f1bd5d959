/*
 * Ties one remotely running job to its progress form and to an entry in a running-jobs submenu.
 * Each handler adds itself to a list shared with its creator, and removes itself after aborting
 * the job. Every access to that list is locked on the list, and the same lock guards changes to
 * the submenu. OnProgress turns status feedback into menu text and form text, and ends the form on
 * final states. Cancelling or closing the form aborts and disposes the executer on a background
 * task. The static helpers let the owner window ask before closing and then close every job form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Automation.JobBuilder.Properties;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Worker.Automation;

namespace Elteno.Dxp.Automation.JobBuilder {
    /// <summary>
    /// Handler for start and status calls to the rest interface.
    /// </summary>
    internal class RemoteJobHandler {
        /// <summary>
        /// Shared with the other handlers and the static helpers; it is also the lock object for
        /// itself and the submenu.
        /// </summary>
        private readonly List<RemoteJobHandler> runningJobs;
        private readonly JobExecuterRemote executer;
        private readonly MessageForm progressForm;
        /// <summary>
        /// Taken when the handler is created and shown in the menu item text.
        /// </summary>
        private readonly DateTime startTime;
        private readonly ToolStripMenuItem menu;
        private readonly ToolStripMenuItem menuItem;
        private readonly string name;

        public RemoteJobHandler(List<RemoteJobHandler> list, JobExecuterRemote executer, MessageForm progressForm, ToolStripMenuItem runningSubMenu, string name) {
            runningJobs = list;
            this.executer = executer;
            this.progressForm = progressForm;
            startTime = DateTime.Now;
            menu = runningSubMenu;
            this.name = name;
            lock (runningJobs) {
                runningJobs.Add(this);
            }
            // Closing the form cleans up the menu item and the executer; Abort comes from the
            // form's cancel button.
            this.progressForm.FormClosed += ProgressForm_FormClosed;
            this.progressForm.Abort += ProgressForm_Abort;

            menuItem = new ToolStripMenuItem();
            // Shown as queued until the first progress feedback arrives.
            SetMenuItemStatus(ExecutionStatusCode.Queued);
            menuItem.Click += MenuItem_Click;
            lock (runningJobs) {
                menu.DropDownItems.Add(menuItem);
                // The submenu becomes visible with its first job; ProgressForm_FormClosed hides it
                // again.
                menu.Visible = true;
            }
        }

        /// <summary>
        /// Jobs whose form is not yet done count as running. With none, this returns true without
        /// asking; otherwise it returns true only if the user answers OK. The snapshot is taken
        /// under the lock, so the question is never shown while the lock is held.
        /// </summary>
        internal static bool AskIfOkToCloseRunningJobs(Form parent, List<RemoteJobHandler> runningJobs) {
            List<RemoteJobHandler> ongoingRunningJobs;
            lock (runningJobs) {
                ongoingRunningJobs = runningJobs.FindAll(j => !j.progressForm.FinishedRunning);
            }

            if (ongoingRunningJobs.Count > 0) {
                if (MessageBoxUtilities.ShowLocalizedQuestionOkCancel(parent,Properties.Resources.AskCloseRunningRemoteJobs,
                        ongoingRunningJobs.Count) != DialogResult.OK) {
                    return false;
                }
            }

            return true;
        }

        internal static void CloseAllJobs(List<RemoteJobHandler> runningJobs) {
            RemoteJobHandler[] jobs;
            lock (runningJobs) {
                // Closing a form fires FormClosed, which removes the handler from the list on a
                // background task. Looping over a copy outside the lock keeps the loop independent
                // of those removals.
                jobs = runningJobs.ToArray();
            }
            foreach (var job in jobs) {
                job.progressForm.Close();
            }
        }

        /// <summary>
        /// Queued and InProgress keep the form running; every other status marks it done. Failed
        /// and Busy both show the failure header with the message, and codes not listed show the
        /// code itself.
        /// </summary>
        internal void OnProgress(JobExecuter.ExecutionFeedback f) {
            SetMenuItemStatus(f.Status);

            switch (f.Status) {
                case ExecutionStatusCode.Queued:
                case ExecutionStatusCode.InProgress:
                    progressForm.SetStatusText(f.Message, false);
                    break;

                case ExecutionStatusCode.Finished:
                    progressForm.SetStatusText(f.Message, true);
                    break;

                case ExecutionStatusCode.Canceled:
                    progressForm.SetStatusText(Resources.ExecutionCanceled, true);
                    break;

                case ExecutionStatusCode.Missing:
                    progressForm.SetStatusText(Resources.ExecutionStatusMissing, true);
                    break;

                case ExecutionStatusCode.Failed:
                case ExecutionStatusCode.Busy:
                    progressForm.SetStatusText(Localization.Format(Resources.ExecutionFailedLogHeader, f.Message), true);
                    break;

                default:
                    progressForm.SetStatusText(Localization.Format(Resources.TaskStatusUnknown, f.Status), true);
                    break;
            }
        }

        private static void ThreadSafeInvoke(Control target, Action action) {
            if (target != null && target.InvokeRequired) {
                target.Invoke(action);
            } else {
                action();
            }
        }

        /// <summary>
        /// Brings back a form that was hidden by run in background.
        /// </summary>
        private void MenuItem_Click(object sender, EventArgs e) {
            progressForm.Visible = true;
            progressForm.Activate();
        }

        private void ProgressForm_Abort(object sender, EventArgs e) {
            // The abort request and Dispose run on a pool thread so the UI thread does not wait on
            // the server.
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                executer.AbortJob();
                lock (runningJobs) {
                    runningJobs.Remove(this);
                    executer.Dispose();
                }
            });
        }

        private void ProgressForm_FormClosed(object sender, FormClosedEventArgs e) {
            // Unsubscribes first so this cleanup runs once per form.
            progressForm.FormClosed -= ProgressForm_FormClosed;
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                executer.AbortJob();
                lock (runningJobs) {
                    runningJobs.Remove(this);
                    executer.Dispose();
                }
            });

            menuItem.Click -= MenuItem_Click;

            lock (runningJobs) {
                menu.DropDownItems.Remove(menuItem);
                if (!menuItem.IsDisposed) {
                    menuItem.Dispose();
                }
                // When only one item remains after the removal, the submenu is hidden.
                if (menu.DropDownItems.Count == 1) {
                    menu.Visible = false;
                }
            }
        }

        private void SetMenuItemStatus(ExecutionStatusCode status) {
            // Codes not listed below keep their enum name. The result reads like "name @ start
            // time - Done".
            var statusText = status.ToString();
            switch (status) {
                case ExecutionStatusCode.InProgress:
                    statusText = Properties.Resources.StatusRunning;
                    break;

                case ExecutionStatusCode.Queued:
                    statusText = Properties.Resources.StatusQueued;
                    break;

                case ExecutionStatusCode.Busy:
                    statusText = Properties.Resources.StatusBusyNoMessage;
                    break;

                case ExecutionStatusCode.Finished:
                case ExecutionStatusCode.Missing:
                    statusText = Properties.Resources.Done;
                    break;

                case ExecutionStatusCode.Canceled:
                    statusText = Properties.Resources.StatusCanceled;
                    break;

                case ExecutionStatusCode.Failed:
                    statusText = Properties.Resources.StatusError;
                    break;
            }

            // Marshalled to the thread that owns the menu's parent strip; with no parent, it runs
            // on the calling thread.
            ThreadSafeInvoke(menu.GetCurrentParent(), () => { menuItem.Text = Localization.Format("{0} @ {1} - {2}", this.name, this.startTime, statusText); });
        }
    }
}
