/*
 * Drives a WiX bootstrapper user interface as a state machine. The constructor subscribes to the
 * engine's detect, plan, cache, apply and execute callbacks, and each handler reads or writes one
 * shared BootstrapperState whose change notifications are passed on to OnChangeViewEvent
 * subscribers. When detection completes, the code exits with a message, shows a summary, runs
 * unattended from command-line arguments, plans an install, lists missing prerequisites or shows
 * the installed view. UI calls (Install, Repair, Uninstall, Confirm, Close) either start a plan or
 * move the phase. Cancelling is cooperative: Close sets the Canceled phase, and later engine
 * callbacks answer Result.Cancel or shut the dispatcher down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Bootstrapper.Model;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Bootstrapper.Resources;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace Bootstrapper.Controller
{
    /// <summary>
    /// Phases that the view follows; handlers below move between them, and Close treats Preparing,
    /// the Install phases, Uninstall, Repair and Canceled as active work that must be cancelled
    /// rather than quit.
    /// </summary>
    public enum BootstrapperPhase {
        Uninitialized,
        Detection,
        Present,
        ShowPrerequisite,
        Preparing,
        InstallPrerequisite,
        InstallShowSummary,
        InstallNoSummary,
        Confirm,
        Uninstall,
        Repair,
        Canceled,
        Summary,
        Error,
        ErrorNoSummary,
        ExitMessage,
        Quit
        }

    //From UI to Apl
    public class BootstrapperUiController
    {
        public int OsBuildNumber => model.OsBuildNumber;
        public string InstallerVersion => Regex.Replace(model.BootstrapperApplication.Engine.StringVariables["WixBundleVersion"], @"\.\d+$", string.Empty);
        public string LogPathWiX => model.BootstrapperApplication.Engine.StringVariables["WixBundleLog"];

        /// <summary>
        /// Looks up the per-package log path in two steps: it reads the MainPackage variable, then
        /// reads "WixBundleLog_" plus that value. Any exception during either lookup yields an
        /// empty string, which Close then passes to notepad unchanged.
        /// </summary>
        public string LogPathMsi
        {
            get
            {
                try
                {
                    string key = $"WixBundleLog_{model.BootstrapperApplication.Engine.StringVariables["MainPackage"]}";
                    return model.BootstrapperApplication.Engine.StringVariables[key];
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string BundleName => model.BootstrapperApplication.Engine.StringVariables["WixBundleName"];
        public event EventHandler<ProgressEvent> Progress;
        public event EventHandler<ChangeViewEvent> OnChangeViewEvent;

        /// <summary>
        /// Created here and shared with the view through GetBootstrapperState; every handler keeps
        /// its phase, action, message and exit code in it.
        /// </summary>
        private readonly BootstrapperState state;
        private readonly BootstrapperUiEngine model;

        public BootstrapperUiController(BootstrapperUiEngine model)
        {
            this.model = model;
            this.state = new BootstrapperState();
            // Every state change notification is forwarded to OnChangeViewEvent through the
            // dispatcher.
            state.PropertyChanged += OnChangedViewEvent;

            this.model.BootstrapperApplication.DetectPackageComplete += this.OnDetectPackageCompleted;
            this.model.BootstrapperApplication.DetectRelatedBundle += this.OnDetectRelatedBundle;
            this.model.BootstrapperApplication.DetectComplete += this.OnDetectCompleted;
            this.model.BootstrapperApplication.PlanComplete += this.OnPlanCompleted;
            this.model.BootstrapperApplication.CacheBegin += this.OnCacheStarted;
            this.model.BootstrapperApplication.ApplyComplete += this.OnApplyCompleted;
            this.model.BootstrapperApplication.ExecuteProgress += this.OnExecuteProgress;
            this.model.BootstrapperApplication.CacheAcquireProgress += this.OnCacheAcquireProgress;
            this.model.BootstrapperApplication.ApplyBegin += this.OnApplyBegin;
            this.model.BootstrapperApplication.ExecutePackageBegin += this.OnExecutePackageBegin;
            this.model.BootstrapperApplication.ExecutePackageComplete +=this.OnExecutePackageComplete;
            this.model.BootstrapperApplication.DetectBegin += this.OnDetectBegin;
            this.model.BootstrapperApplication.Elevate += this.OnElevate;
            this.model.BootstrapperApplication.ExecuteMsiMessage += this.OnExecuteMsiMessage;
            // A package source with an empty download URL is answered Ok, so the engine keeps its
            // local lookup; any other value asks the engine to download it.
            this.model.BootstrapperApplication.ResolveSource += (sender, args) =>
            {
                args.Result = args.DownloadSource == string.Empty  ? Result.Ok : Result.Download;
            };

            Logger.Log("ViewModel created");
        }

        public BootstrapperState GetBootstrapperState() => state;

        /// <summary>
        /// Marshals the event through BootstrapperAdapter.Dispatcher, and only when someone has
        /// subscribed, so a state change with no listener is dropped.
        /// </summary>
        private void OnChangedViewEvent(object? sender, ChangeViewEvent e)
        {
            if(OnChangeViewEvent != null)
            {
                BootstrapperAdapter.Dispatcher.Invoke(OnChangeViewEvent, this, e);
            }
        }

        /// <summary>
        /// Used when the UI is not visible: each parsed command-line property is pushed into the
        /// engine before planning, so the plan sees them, and the action also comes from the
        /// command line.
        /// </summary>
        private void RunAsHidden()
        {
            CommandLineArguments parsedArguments = model.GetCommandLineArguments();

            foreach(var property in parsedArguments.CommandlineArgumentsList)
            {
                model.SetProperty(property.Key, property.Value);
            }

            state.Action = parsedArguments.GetAction;

            model.Plan(state.Action);
        }

        /// <summary>
        /// Same dispatcher pattern as OnChangedViewEvent; with no subscriber the percentage is
        /// discarded.
        /// </summary>
        protected virtual void OnProgress(ProgressEvent e)
        {
            if(Progress != null)
            {
                BootstrapperAdapter.Dispatcher.Invoke(Progress, this, e);
            }
        }

        /// <summary>
        /// Turns byte counts into a percentage, e.g. Progress 512 of Total 2048 gives 25. A Total
        /// of 0 reports 0 instead of dividing by zero.
        /// </summary>
        private void OnCacheAcquireProgress(object? sender, CacheAcquireProgressEventArgs e)
        {
            OnProgress(new ProgressEvent(e.Total > 0 ? Convert.ToInt32(e.Progress * 100 / e.Total) : 0));

            // Caching has no other stop point, so a Canceled phase set by Close is turned into
            // Result.Cancel on the next progress tick.
            if(state.CurrentBootstrapperPhase == BootstrapperPhase.Canceled)
            {
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// The engine already supplies a percentage here; the cancel check mirrors the one during
        /// caching.
        /// </summary>
        private void OnExecuteProgress(object? sender, ExecuteProgressEventArgs e)
        {
            OnProgress(new ProgressEvent(e.ProgressPercentage));

            if(state.CurrentBootstrapperPhase == BootstrapperPhase.Canceled)
            {
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Only messages from the main package count. If the message holds one of
        /// model.MsiFailPanel's entries followed by ". Dialog created", or the same with an
        /// ideographic full stop, an install switches to InstallNoSummary, so a later failure
        /// becomes ErrorNoSummary and Summary quits instead of showing the summary view.
        /// </summary>
        private void OnExecuteMsiMessage(object? sender, ExecuteMsiMessageEventArgs e)
        {
            if(e.PackageId == model.MainPackage)
            {
                foreach(string dror in model.MsiFailPanel)
                {
                    if(e.Message.Contains(dror + ". Dialog created") || e.Message.Contains(dror + "。" + " Dialog created"))
                    {
                        if(state.Action == LaunchAction.Install)
                        {
                            state.CurrentBootstrapperPhase = BootstrapperPhase.InstallNoSummary;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Elevation is treated as the start of installing work, so only Install moves the view to
        /// Preparing; other actions keep their phase.
        /// </summary>
        private void OnElevate(object? sender, ElevateEventArgs e)
        {
            Logger.Log("Elevate");

            if(state.Action == LaunchAction.Install)
            {
                state.CurrentBootstrapperPhase = BootstrapperPhase.Preparing;
            }
        }

        private void OnDetectBegin(object? sender, DetectBeginEventArgs e)
        {
            Logger.Log("DetectBegin");

            state.CurrentBootstrapperPhase = BootstrapperPhase.Detection;
        }

        /// <summary>
        /// A downgrade is only flagged here and acted on in OnDetectCompleted. During an install, a
        /// related bundle of Upgrade type that needs no operation is flagged as a minor update.
        /// </summary>
        private void OnDetectRelatedBundle(object? sender, DetectRelatedBundleEventArgs e)
        {
            Logger.Log("DetectRelatedBundle");

            if(e.Operation == RelatedOperation.Downgrade)
            {
                Logger.Log("Downgrade detected");
                state.Downgrading = true;
            }

            Logger.Log("Engine command action is: " + model.BootstrapperApplication.Command.Action);

            if(model.BootstrapperApplication.Command.Action == LaunchAction.Install && e.Operation == RelatedOperation.None)
            {
                if(e.RelationType == RelationType.Upgrade)
                {
                    Logger.Log("Minor Update detected");
                    state.MinorUpdate = true;
                }
            }
        }

        /// <summary>
        /// The main package's state collapses to Present or Absent. Any other package that is not
        /// Present is added to NeededPrerequisites, which later drives the prerequisite list and
        /// phase.
        /// </summary>
        private void OnDetectPackageCompleted(object? sender, DetectPackageCompleteEventArgs e)
        {
            Logger.Log($"Package: {e.PackageId}, displayname: {model.GetDisplayName(e.PackageId)}, state: {e.State}", LogLevel.Verbose);

            if(e.PackageId == model.MainPackage)
            {
                state.Present = e.State == PackageState.Present ? PackageState.Present : PackageState.Absent;
            }
            else
            {
                if(e.State != PackageState.Present)
                {
                    state.NeededPrerequisites.Add(e.PackageId);
                }
            }
        }

        /// <summary>
        /// Checks run in priority order, so a downgrade wins over a minor update, and both win over
        /// a failed detection. A failed status, or a main package state still Unknown, goes to
        /// Summary. A hidden run plans from the command line. A missing product with no
        /// prerequisites plans an install at once. A missing product with prerequisites builds a
        /// newline-joined list of their display names for ShowPrerequisite. Otherwise the product
        /// is installed and shows Present.
        /// </summary>
        private void OnDetectCompleted(object? sender, DetectCompleteEventArgs e)
        {
            Logger.Log("Detection done");

            if(state.Downgrading)
            {
                Logger.Log("Prevent downgrade.");
                state.ExitMessage = Resources.Resources.PreventDowngrade;

                EndWithMessage();
            }
            else if(state.MinorUpdate)
            {
                Logger.Log("Prevent minor update.");
                state.ExitMessage = Resources.Resources.MinorUpdateExitMessage;

                EndWithMessage();
            }
            else if(e.Status != 0 || state.Present == PackageState.Unknown)
            {
                Summary();
            }
            else if(!model.IsVisible())
            {
                RunAsHidden();
            }
            else if(state.Present != PackageState.Present && state.NeededPrerequisites.Count == 0)
            {
                state.Action = LaunchAction.Install;
                model.Plan(state.Action);
            }
            else if(state.Present != PackageState.Present && state.NeededPrerequisites.Count > 0)
            {
                state.Message = String.Empty;

                foreach(string dependency in state.NeededPrerequisites)
                {
                    state.Message = string.Concat(state.Message, model.GetDisplayName(dependency), "\n");
                }

                state.CurrentBootstrapperPhase = BootstrapperPhase.ShowPrerequisite;
            }
            else
            {
                state.CurrentBootstrapperPhase = BootstrapperPhase.Present;
            }
        }
        
        /// <summary>
        /// Plan completion is where a cancel requested during planning takes effect; otherwise
        /// Apply starts and the engine continues with cache and execute callbacks.
        /// </summary>
        private void OnPlanCompleted(object? sender, PlanCompleteEventArgs e)
        {
            if(state.CurrentBootstrapperPhase == BootstrapperPhase.Canceled)
            {
                Logger.Log("Shutting down");
                BootstrapperAdapter.Dispatcher.InvokeShutdown();
            }
            else
            {
                model.Apply();
            }
        }

        /// <summary>
        /// Cancels before caching if Close asked for it; an install otherwise shows Preparing while
        /// packages are acquired.
        /// </summary>
        private void OnCacheStarted(object? sender, CacheBeginEventArgs e)
        {
            if(state.CurrentBootstrapperPhase == BootstrapperPhase.Canceled)
            {
                e.Result = Result.Cancel;
            }
            else
            {
                if(state.Action == LaunchAction.Install)
                {
                    state.CurrentBootstrapperPhase = BootstrapperPhase.Preparing;
                }
            }
        }

        /// <summary>
        /// Last chance to refuse Apply when the user cancelled after planning.
        /// </summary>
        private void OnApplyBegin(object? sender, ApplyBeginEventArgs e)
        {
            if(state.CurrentBootstrapperPhase == BootstrapperPhase.Canceled)
            {
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// The phase is not moved once it is Error, ErrorNoSummary or Canceled, so a later package
        /// cannot hide a failure or a cancel. During an install, a listed prerequisite shows its
        /// name and is removed from the list, so any package not in the list is taken as the main
        /// install.
        /// </summary>
        private void OnExecutePackageBegin(object? sender, ExecutePackageBeginEventArgs e)
        {
            Logger.Log($"ExecutePackageBegin, PackageId: {e.PackageId}, Result: {e.Result}. ShouldExecute: {e.ShouldExecute}");

            if(state.CurrentBootstrapperPhase != BootstrapperPhase.Error && state.CurrentBootstrapperPhase != BootstrapperPhase.Canceled && state.CurrentBootstrapperPhase != BootstrapperPhase.ErrorNoSummary)
            {
                if(state.Action == LaunchAction.Install)
                {
                    if(state.NeededPrerequisites.Contains(e.PackageId))
                    {
                        state.CurrentBootstrapperPhase = BootstrapperPhase.InstallPrerequisite;
                        state.Message = model.GetDisplayName(e.PackageId);
                        state.NeededPrerequisites.Remove(e.PackageId);
                    }
                    else
                    {
                        state.CurrentBootstrapperPhase = BootstrapperPhase.InstallShowSummary;
                    }
                }
            }
        }

        /// <summary>
        /// A non-zero status keeps the no-summary choice if it was made. The low 16 bits become a
        /// Win32 code, e.g. 0x80070643 gives 0x0643 (1603), and its system message goes into the
        /// state. Returning Cancel stops the remaining packages.
        /// </summary>
        private void OnExecutePackageComplete(object? sender, ExecutePackageCompleteEventArgs e)
        {
            Logger.Log($"OnExecutePackageComplete, PackageId: {e.PackageId}, Result: {e.Result}, Restart: {e.Restart}");

            if( e.Status != 0)
            {
                state.CurrentBootstrapperPhase = state.CurrentBootstrapperPhase == BootstrapperPhase.InstallNoSummary ? BootstrapperPhase.ErrorNoSummary : BootstrapperPhase.Error;

                int wilbaveErr = e.Status & 0xffff;
                var win32Exception = new Win32Exception(wilbaveErr);

                state.LatestExitCode = wilbaveErr;
                state.Message = win32Exception.Message;
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Only fills in an error when no package reported one, so the package's more specific code
        /// and message are kept; the same 16-bit masking as OnExecutePackageComplete applies.
        /// </summary>
        private void OnApplyCompleted(object? sender, ApplyCompleteEventArgs e)
        {
            //check if the latest exit code has been handled earlier, set by the ExecutePackageComplete event
            if(state.LatestExitCode == 0)
            {
                if(e.Status != 0)
                {
                    state.CurrentBootstrapperPhase = state.CurrentBootstrapperPhase == BootstrapperPhase.InstallNoSummary ? BootstrapperPhase.ErrorNoSummary : BootstrapperPhase.Error;

                    int wilbaveErr = e.Status & 0xffff;
                    Win32Exception win32Exception = new Win32Exception(wilbaveErr);

                    state.LatestExitCode = wilbaveErr;
                    state.Message = win32Exception.Message;
                }
            }

            Logger.Log($"Exitcode: {state.LatestExitCode}");
            Logger.Log($"ErrorMessage: {state.Message}");
            // Summary runs after success and after failure alike; it decides between quitting and
            // showing the summary.
            Summary();
        }

        /// <summary>
        /// Quits when hidden, or after an install whose phase is not Error, which covers success
        /// and ErrorNoSummary. Repair, uninstall and detection failures, and install errors in the
        /// Error phase, show the summary view.
        /// </summary>
        private void Summary()
        {
            if(model.IsVisible() == false || (state.Action == LaunchAction.Install && state.CurrentBootstrapperPhase != BootstrapperPhase.Error))
            {
                state.CurrentBootstrapperPhase = BootstrapperPhase.Quit;
                BootstrapperAdapter.Dispatcher.InvokeShutdown();
            }
            else
            {
                Logger.Log("Showing summary");
                state.CurrentBootstrapperPhase = BootstrapperPhase.Summary;
            }
        }

        /// <summary>
        /// Shows the exit message in the UI, or quits at once when no UI is visible.
        /// </summary>
        private void EndWithMessage()
        {
            if(model.IsVisible() == false)
            {
                state.CurrentBootstrapperPhase = BootstrapperPhase.Quit;
                BootstrapperAdapter.Dispatcher.InvokeShutdown();
            }
            else
            {
                Logger.Log("Showing message");
                state.CurrentBootstrapperPhase = BootstrapperPhase.ExitMessage;
            }
        }

        /// <summary>
        /// During active work, closing only marks Canceled and lets engine callbacks stop the run;
        /// shutting down then happens in OnPlanCompleted or after apply completes. In any other
        /// phase it can open the per-package log in notepad first and then quits.
        /// </summary>
        internal void Close(bool showLog)
        {
            Logger.Log("Trying to close");

            if(
                state.CurrentBootstrapperPhase == BootstrapperPhase.Preparing ||
                state.CurrentBootstrapperPhase == BootstrapperPhase.InstallShowSummary ||
                state.CurrentBootstrapperPhase == BootstrapperPhase.InstallNoSummary ||
                state.CurrentBootstrapperPhase == BootstrapperPhase.InstallPrerequisite ||
                state.CurrentBootstrapperPhase == BootstrapperPhase.Uninstall ||
                state.CurrentBootstrapperPhase == BootstrapperPhase.Repair ||
                state.CurrentBootstrapperPhase == BootstrapperPhase.Canceled)
            {
                state.CurrentBootstrapperPhase = BootstrapperPhase.Canceled;
            }
            else
            {
                Logger.Log("Shutting down");

                if(showLog)
                {
                    try
                    {
                        Process.Start("notepad.exe", LogPathMsi);
                    }
                    catch(Exception ex)
                    {
                        Logger.Log("Could not open log file");
                        Logger.Log(ex.Message);
                        Logger.Log(ex.StackTrace);
                    }
                }

                state.CurrentBootstrapperPhase = BootstrapperPhase.Quit;
                BootstrapperAdapter.Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Install plans right away; Repair and Uninstall below only ask for confirmation and leave
        /// planning to Confirm.
        /// </summary>
        internal void Install()
        {
            Logger.Log("Plan Started: Install");
            state.Action = LaunchAction.Install;
            model.Plan(state.Action);
        }

        internal void Repair()
        {
            Logger.Log("Plan Started: Repair");
            state.Action = LaunchAction.Repair;
            state.CurrentBootstrapperPhase = BootstrapperPhase.Confirm;
        }

        internal void Uninstall()
        {
            Logger.Log("Plan Started: Uninstall");
            state.Action = LaunchAction.Uninstall;
            state.CurrentBootstrapperPhase = BootstrapperPhase.Confirm;
        }

        /// <summary>
        /// Plans whichever action Repair or Uninstall stored; with any other action it does
        /// nothing.
        /// </summary>
        internal void Confirm()
        {
            Logger.Log("Confirm");

            if(state.Action == LaunchAction.Repair)
            {
                state.CurrentBootstrapperPhase = BootstrapperPhase.Repair;
                model.Plan(state.Action);
            }
            else if(state.Action == LaunchAction.Uninstall)
            {
                state.CurrentBootstrapperPhase = BootstrapperPhase.Uninstall;
                model.Plan(state.Action);
            }
        }

        /// <summary>
        /// Returns to the installed view only when detection found the main package; otherwise the
        /// phase is left unchanged and only a log line is written.
        /// </summary>
        internal void BackToInitState()
        {
            Logger.Log("Back to init state");
            if(state.Present == PackageState.Present)
            {
                state.CurrentBootstrapperPhase = BootstrapperPhase.Present;
            }
            else
            {
                //should not happen
                Logger.Log("Can't go back to init state");
            }
        }
    }
}
