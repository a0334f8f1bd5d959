using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using log4net;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Signals the intention to close the document.
    /// </summary>
    /// <typeparam name="T">The wrapper type of the document to be closed.</typeparam>
    [ApiVersion("2.0")]
    public class ClosingEventArgs<T> : EventArgs where T : DocumentNode
    {
        private readonly static ILog Logger = LogManager.GetLogger(typeof(ClosingEventArgs<T>));

        /// <summary>
        /// A new instance starts not cancelled and with no close actions. Instances can only be
        /// created inside the assembly.
        /// </summary>
        internal ClosingEventArgs()
        {
            isCanceled = false;
            closeActions = new List<CloseAction>();
        }

        /// <summary>
        /// Method to cancel the close event
        /// </summary>
        [ApiVersion("2.0")]
        public void Cancel()
        {
            // Once set, the flag is never cleared, so calling Cancel several times is the same as
            // calling it once.
            isCanceled = true;
        }

        /// <summary>
        /// Add a close action that will be performed after close finished.
        /// The close action is performed in the UI thread, no un the context of Close e.g.
        /// So don't rely on the thread context if you must modify the document in the close actions
        /// </summary>
        [ApiVersion("2.0")]
        public void AddCloseAction(CloseAction closeAction)
        {
            // Duplicates are not filtered out, so an action added twice runs twice. A null action
            // is stored too, and when invoked it throws, which is logged as a warning.
            closeActions.Add(closeAction);
        }

        internal void InvokeCloseActions()
        {
            // Runs the actions in the order they were added. A throwing action is logged and
            // skipped, so the actions after it still run and nothing reaches the caller.
            foreach (var d in closeActions)
            {
                try
                {
                    d();
                }
                catch (Exception ex)
                {
                    Logger.Warn("Exception when invoking close action", ex);
                }
            }
        }

        internal bool IsCanceled
        {
            get { return isCanceled; }
        }

        /// <summary>
        /// Action to be performed after document close
        /// </summary>
        [ApiVersion("2.0")]
        public delegate void CloseAction();
        bool isCanceled;
        private readonly List<CloseAction> closeActions;
    }
}
