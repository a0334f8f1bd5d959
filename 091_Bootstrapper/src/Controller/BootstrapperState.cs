using System;
using System.Collections.Generic;
using Bootstrapper.Model;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper.Controller
{
    /// <summary>
    /// Used for Excplit changes of the BootStrapperState.CurrentBootstrapperPhase property
    /// </summary>
    public class ChangeViewEvent : EventArgs
    {
        /// <summary>
        /// This holds the live state object, not a snapshot, so handlers see later changes too.
        /// </summary>
        public BootstrapperState State { get; private set; }

        public ChangeViewEvent(BootstrapperState state)
        {
            State = state;
        }
    }

    /// <summary>
    /// Used to keep track of the state of the Bootstrapper application.
    ///This state is stored here betwen pages to avoid global properties.
    /// </summary>
    public class BootstrapperState
    {
        private BootstrapperPhase currentBootstrapperPhase;
        public LaunchAction Action { get; set; }                                 // What is the purpose of this bootstrapper?
        public PackageState Present { get; set; }                                // Is the "main"-package of the bundle installed?
        public List<string> NeededPrerequisites { get; set; }                    // A "list" of the names of the prerequisites that needs to be installed
        public string Message { get; set; }                                      // Message string intended to be shown to the user
        public int LatestExitCode { get; set; }                                  // The exit code returned by burn upon exit
        public bool MinorUpdate { get; set; }                                    // Is this a minor update?
        public bool Downgrading { get; set; }                                    // Are we downgrading?
        public string ExitMessage { get; set; }
        
        public event EventHandler<ChangeViewEvent> PropertyChanged;
        public BootstrapperPhase CurrentBootstrapperPhase 
        {
            get
            {
                return currentBootstrapperPhase;
            }
            set
            {
                // Setting the current phase again raises no event and writes no log entry.
                if (currentBootstrapperPhase != value)
                {
                    currentBootstrapperPhase = value;
                    OnPropertyChanged();
                }
            }
        }
        public override string ToString() // A string concatenating all the variables as like to have them logged
        {
            return "BootstrapperPhase: " + CurrentBootstrapperPhase.ToString() +
                ", LaunchAction: " + Action.ToString() +
                ", Present: " + Present.ToString() +
                ", MinorUpdate: " + MinorUpdate.ToString() +
                ", ExitMessage: " + ExitMessage +
                ", prerequisites: " + String.Join(string.Empty, NeededPrerequisites.ToArray()) +
                ", Msg: " + Message;
        }


        public BootstrapperState() // Constructor. Sets the default values.
        {
            // A phase change calls ToString, which reads NeededPrerequisites. That list is only
            // assigned further down, so keep this order in mind when editing.
            CurrentBootstrapperPhase = BootstrapperPhase.Uninitialized;
            Action = LaunchAction.Unknown;
            Present = PackageState.Unknown;
            NeededPrerequisites = new List<string>();
            Message = String.Empty;
            LatestExitCode = 0;
            MinorUpdate = false;
            ExitMessage = String.Empty;
        }

        private void OnPropertyChanged() // Invoke event PropertyChanged and log the current state.
        {
            // The local copy keeps the handler from becoming null between the check and the call.
            EventHandler<ChangeViewEvent> handler = PropertyChanged;
            handler?.Invoke(this, new ChangeViewEvent(this));
            // Handlers run first, on the setter's thread, before the new state is logged.
            Logger.Log("New state: " + this.ToString());
        }
    }
}
