/*
 * Shows modal prompts through an IPromptUserService taken from the service provider, only on the
 * application thread and only when checks on the prompt mode and the thread's open transaction
 * pass. A background thread can't prompt directly. PromptFromBackgroundThread hands its model to a
 * handler installed with WithAsyncPromptServiceHandler, which queues it and blocks that thread.
 * The thread stays blocked until the application thread calls ConsumePromptRequests, which runs
 * each queued prompt and stores its result or exception. Disposing the handler answers
 * still-queued requests with Cancel, and later requests then return Cancel at once.
 * ExecuteInPromptMode swaps the prompt mode for the length of one call.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// Prompt service.
    ///
    /// Use <see cref="Prompt(object)"/> to show a modal prompt dialog with the
    /// specified model. The model can provide properties, set on create or
    /// updatable, that are displayed in the prompt dialog.
    /// </summary>
    [ApiVersion(ApiVersions.V20)]
    [ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.None, "Prompting is not allowed when executing action mod scripts.")]
    public sealed class PromptService : DedicatedThreadService
    {
        /// <summary>
        /// Looked up on each use to find the IPromptUserService, and the ProgressService for the
        /// transaction check.
        /// </summary>
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Only the PromptMode getter reads this, and it reports NotAllowed instead whenever the
        /// caller is off the application thread or no IPromptUserService is registered.
        /// </summary>
        private PromptMode promptMode = PromptMode.Allowed;
        /// <summary>
        /// Guards the handler field, because background threads read it while the application
        /// thread sets and clears it.
        /// </summary>
        private readonly object asyncPromptServiceHandlerLock = new object();
        private AsyncPromptServiceHandler asyncPromptServiceHandler;

        internal PromptService(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Gets the prompt mode.
        /// </summary>
        [ApiVersion(ApiVersions.V20)]
        public PromptMode PromptMode
        {
            [ApiVersion(ApiVersions.V20)]
            get
            {
                // Off the application thread the stored mode is ignored, so
                // GetPromptingNotAllowedReason also returns a reason there.
                if (!IsOnApplicationThread)
                {
                    return PromptMode.NotAllowed;
                }

                return GetIPromptUserService() != null ? promptMode : PromptMode.NotAllowed;
            }
        }

        [ApiVersion(ApiVersions.V20)]
        public bool IsPromptingAllowed
        {
            [ApiVersion(ApiVersions.V20)]
            get
            {
                // The thread test short-circuits first. The reason check would also fail
                // off-thread, because PromptMode reports NotAllowed there.
                return IsOnApplicationThread && GetPromptingNotAllowedReason() == null;
            }
        }

        /// <summary>
        /// Prompt user with a model. 
        /// </summary>
        /// <param name="promptModel">prompt model.</param>
        [ApiVersion(ApiVersions.V20)]
        public PromptResult Prompt(object promptModel)
        {
            Robustness.ValidateArgumentNotNull(nameof(promptModel), promptModel);

            // The runtime type of the model is passed on as the model type.
            return Prompt(promptModel, promptModel.GetType());
        }

        private PromptResult Prompt(object promptModel, Type modelType)
        {
            Robustness.ValidateArgumentNotNull(nameof(promptModel), promptModel);
            Robustness.ValidateArgumentNotNull(nameof(modelType), modelType);
            // The thread check throws before any reason is computed, so an off-thread caller gets
            // the thread error, not the NotAllowed message.
            ValidateOnApplicationThread();
            string reason = GetPromptingNotAllowedReason();
            if (reason != null)
            {
                throw ExceptionHelper.InvalidOperation(reason);
            }

            // A null reason means PromptMode was not NotAllowed, which needed the service lookup
            // to be non-null during that check.
            return GetIPromptUserService().Prompt(promptModel, modelType);
        }

        private IPromptUserService GetIPromptUserService()
        {
            return serviceProvider.GetService<IPromptUserService>();
        }

        private string GetPromptingNotAllowedReason()
        {
            // This one test covers three cases: off-thread, no registered IPromptUserService, and
            // the field set to NotAllowed.
            if (PromptMode == PromptMode.NotAllowed)
            {
                return "Prompting is not allowed since the PromptMode is set to PromptMode.NotAllowed.";
            }

            // Inside an open transaction, prompting needs all of these: a live (non-snapshot)
            // transaction, no runtime property being evaluated, and a running progress operation.
            // For example, a live transaction with no progress operation falls through to the last
            // message.
            if (ThreadTransactionInfo.HasOpenTransaction)
            {
                ThreadTransactionInfo threadInfo = ThreadTransactionInfo.CurrentInfo;
                if (!threadInfo.OperatesOnLive)
                {
                    return "Prompting is not allowed in snapshot transactions.";
                }

                if  (threadInfo.IsEvaluatingRuntimeProperty)
                {
                    return "Prompting is not allowed while a runtime property is being evaluated.";
                }

                // ProgressService.InProgress is true while ExecuteWithProgressCore runs its
                // operation through Spawn.
                if (!serviceProvider.GetService<ProgressService>().InProgress)
                {
                    return "Prompting inside a transaction is only allowed when the transaction is contained in a progress operation.";
                }
            }

            return null;
        }

        internal void ExecuteInPromptMode(PromptMode promptMode, [InstantHandle] Executor executor)
        {
            Robustness.ValidateArgumentNotNull(nameof(executor), executor);
            ValidateOnApplicationThread();
            // The old mode is restored in finally, so nested calls unwind in order and an
            // exception from the executor can't leave the new mode in place.
            PromptMode oldPromptMode = this.promptMode;
            this.promptMode = promptMode;
            try
            {
                executor();
            }
            finally
            {
                this.promptMode = oldPromptMode;
            }
        }

        internal bool IsPromptSupported()
        {
            IPromptUserService s = GetIPromptUserService();
            // With no registered service this reports false, not an error.
            return s != null ? s.IsPromptSupported() : false;
        }

        internal PromptResult PromptFromBackgroundThread(object promptModel)
        {
            // On the application thread the normal checks apply, so this can throw instead of
            // returning Cancel.
            if (IsOnApplicationThread)
            {
                return Prompt(promptModel);
            }

            AsyncPromptServiceHandler handler;
            // Only a snapshot is taken under the lock. The handler's Prompt, which blocks, then
            // runs with the lock released.
            lock (asyncPromptServiceHandlerLock)
            {
                handler = asyncPromptServiceHandler;
            }

            if (handler == null)
            {
                // With no handler installed, a background prompt is answered with Cancel rather
                // than an exception.
                return PromptResult.Cancel;
            }

            return handler.Prompt(promptModel);
        }

        internal IAsyncPromptServiceHandler GetAsyncPromptServiceHandler()
        {
            lock (asyncPromptServiceHandlerLock)
            {
                return asyncPromptServiceHandler;
            }
        }

        /// <summary>
        /// <para>
        /// Starts handling of prompt request from non-application threads. While this instance exist,
        /// all such prompt requests are assumed to be handled and will not fail with an exception. To
        /// make sure that the prompt requests are indeed handler the <see cref="IAsyncPromptServiceHandler.ConsumePromptRequests"/>
        /// method must be called periodically.
        /// </para>
        /// </summary>
        /// <param name="onNewPromptRequest">is called when a new prompt request has been received</param>
        /// <returns>disposable object which disposes the handler when done</returns>
        internal IDisposable WithAsyncPromptServiceHandler(Action onNewPromptRequest = null)
        {
            ValidateOnApplicationThread();

            lock (asyncPromptServiceHandlerLock)
            {
                // Only one handler may exist at a time. A second call throws until the first one's
                // disposable has run.
                if (asyncPromptServiceHandler != null)
                {
                    throw new InvalidOperationException("Async prompt service handler already set");
                }

                asyncPromptServiceHandler = new AsyncPromptServiceHandler(this, onNewPromptRequest);
                // The field is cleared under the lock and the old handler is disposed outside it.
                // Its Dispose validates the application thread, so this disposable must be
                // disposed there.
                return new DisposableAction(() =>
                {
                    AsyncPromptServiceHandler oldHandler;
                    lock (asyncPromptServiceHandlerLock)
                    {
                        oldHandler = asyncPromptServiceHandler;
                        asyncPromptServiceHandler = null;
                    }

                    oldHandler.Dispose();
                });
            }
        }

        /// <summary>
        /// Queue of prompts posted by background threads. Each caller blocks on its own request
        /// until the application thread answers it in ConsumePromptRequests or Dispose.
        /// </summary>
        private class AsyncPromptServiceHandler : IAsyncPromptServiceHandler, IDisposable
        {
            private readonly object lockObject = new object();
            private readonly PromptService promptService;
            private readonly List<WaitablePromptRequest> pendingPromptRequests;
            private bool disposed;
            private readonly Action onNewPromptRequest;

            internal AsyncPromptServiceHandler(PromptService promptService, Action onNewPromptRequest)
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();
                this.promptService = promptService;
                this.pendingPromptRequests = new List<WaitablePromptRequest>();
                this.onNewPromptRequest = onNewPromptRequest;
            }

            public PromptResult Prompt(object promptModel)
            {
                var waitablePromptRequest = new WaitablePromptRequest(promptModel);
                lock (lockObject)
                {
                    // The disposed check and the Add share the lock with Dispose. So a request is
                    // either queued before disposal, and later cancelled there, or sees the flag
                    // and returns Cancel.
                    if (disposed)
                    {
                        return PromptResult.Cancel;
                    }

                    pendingPromptRequests.Add(waitablePromptRequest);
                }

                // Runs on the requesting background thread, outside the lock, so the callback can
                // signal the application thread to consume.
                onNewPromptRequest?.Invoke();

                // Blocks with no timeout until SetResult or SetException is called for this
                // request.
                waitablePromptRequest.WaitUntilConsumed();
                return waitablePromptRequest.GetPromptResultOrThrowException();
            }

            public void ConsumePromptRequests()
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();
                IList<WaitablePromptRequest> consumedRequests;
                lock (lockObject)
                {
                    // The queue is copied and cleared under the lock, and the prompts run outside
                    // it. Background threads can then still enqueue while a dialog is open; those
                    // requests wait for the next consume.
                    consumedRequests = new List<WaitablePromptRequest>(pendingPromptRequests);
                    pendingPromptRequests.Clear();
                }

                foreach (WaitablePromptRequest request in consumedRequests)
                {
                    try
                    {
                        // Goes through the full Prompt checks. If prompting is not allowed, the
                        // InvalidOperationException is stored and rethrown on the waiting
                        // background thread.
                        PromptResult result = promptService.Prompt(request.PromptModel);
                        request.SetResult(result);
                    }
                    catch (Exception e)
                    {
                        request.SetException(e);
                    }
                }
            }

            public void Dispose()
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();

                // The flag makes a second Dispose a no-op.
                lock (lockObject)
                {
                    if (!disposed)
                    {
                        disposed = true;
                        foreach (WaitablePromptRequest promptRequest in pendingPromptRequests)
                        {
                            // Only requests still queued are cancelled here. Requests already
                            // taken by ConsumePromptRequests get their own result from that call.
                            promptRequest.SetResult(PromptResult.Cancel);
                        }

                        pendingPromptRequests.Clear();
                    }
                }
            }

            /// <summary>
            /// One-shot answer slot. It locks on itself, and a waiting thread sleeps with
            /// Monitor.Wait until a setter marks it handled and pulses.
            /// </summary>
            private class WaitablePromptRequest
            {
                private readonly object promptModel;
                private PromptResult result;
                private Exception exception;
                private bool handled;

                internal WaitablePromptRequest(object promptModel)
                {
                    this.promptModel = promptModel;
                }

                internal object PromptModel => promptModel;

                internal void SetResult(PromptResult result)
                {
                    lock (this)
                    {
                        if (handled)
                        {
                            throw new InvalidOperationException("Prompt request already handled");
                        }

                        this.result = result;
                        handled = true;
                        // PulseAll wakes every thread waiting on this instance.
                        Monitor.PulseAll(this);
                    }
                }

                internal void SetException(Exception e)
                {
                    lock (this)
                    {
                        if (handled)
                        {
                            throw new InvalidOperationException("Prompt request already handled");
                        }

                        // Setting handled together with the exception, under the same lock, means
                        // a woken waiter sees a complete answer.
                        this.exception = e;
                        handled = true;
                        Monitor.PulseAll(this);
                    }
                }

                internal PromptResult GetPromptResultOrThrowException()
                {
                    lock (this)
                    {
                        if (!handled)
                        {
                            throw new InvalidOperationException("Prompt request not handled");
                        }

                        if (exception != null)
                        {
                            // Wrapping the stored exception means background callers always see a
                            // TargetInvocationException, with the original as its inner exception.
                            throw new TargetInvocationException(exception);
                        }

                        return result;
                    }
                }

                internal void WaitUntilConsumed()
                {
                    lock (this)
                    {
                        // Testing handled under the lock avoids losing a pulse that arrived before
                        // the wait, and the loop re-checks after each wake-up.
                        while (!handled)
                        {
                            Monitor.Wait(this);
                        }
                    }
                }
            }
        }
    }
}
