using System;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Services
{
    /// <summary>
    /// Base class for services that should be mutable before they are expected to be read.
    /// This can be used for for services that should initialized multiple places before it is 
    /// read. The intention is that extension should register a service factory that can create the
    /// service. The service will start in a persistent state so that it is possible to modify it.
    /// After all service factories have been called the service will close for modification.
    /// After that it is impossible to change the state.
    /// </summary>
    [EltenoInternal]
    public abstract class ReadOnlyService 
    {
        private readonly Thread creatingThread;
        /// <summary>
        /// Starts true and only ever moves to false; there is no way to reopen a service.
        /// </summary>
        private bool isOpenForModification;

        internal ReadOnlyService()
        {
            isOpenForModification = true;
            // Remembered so that all access during the open phase can be pinned to this thread.
            creatingThread = Thread.CurrentThread;
        }

        internal void CloseForModification()
        {
            // Closing is itself a modification, so it must happen on the creating thread.
            ValidateOnCreatingThread();
            isOpenForModification = false;
            // The flag is cleared before the hook runs, so anything the hook does sees the service
            // as read only.
            OnClosedForModification();
        }

        internal virtual void OnClosedForModification()
        {
        }

        /// <summary>
        /// Validates that member may be modified. Modification is only allowed before the service
        /// has been closed, and only on the thread that created the service.
        /// </summary>
        /// <exception cref="InvalidOperationException">If modification is not allowed.</exception>
        [Protected]
        internal void ValidateModificationAllowed()
        {
            if (!isOpenForModification)
            {
                throw ExceptionHelper.InvalidOperation(
                    "Attempt to modify the state of a read only service after it has been closed for modifications.");
            }
            // Order matters: a closed service reports being closed even when called from another
            // thread.
            ValidateOnCreatingThread();
        }

        /// <summary>
        /// Validates that member may be read. While the service is still open for modification,
        /// reading is only allowed on the thread that created the service.
        /// </summary>
        /// <exception cref="InvalidOperationException">If reading is not allowed.</exception>
        [Protected]
        internal void ValidateReadingAllowed()
        {
            // Once closed, reads are allowed from any thread, because the state can no longer
            // change.
            if (isOpenForModification)
            {
                ValidateOnCreatingThread();
            }
        }

        private void ValidateOnCreatingThread()
        {
            if (creatingThread != Thread.CurrentThread)
            {
                throw new InvalidOperationException(Localization.Format("Attempt to interact with a service of type '{0}' from a different thread than it was constructed on while the service is still open for modification. The service was created on a thread named '{1}' but the access is from a thread named '{2}'.", GetType().FullName, creatingThread.Name, Thread.CurrentThread.Name));
            }
        }
    }
}
