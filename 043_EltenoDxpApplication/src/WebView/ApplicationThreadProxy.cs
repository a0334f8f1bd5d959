/*
 * Wraps an ApplicationThread that may be null and may be replaced later through SetImpl or
 * CopyFrom. Callers can keep one proxy reference while the target changes. When no thread is set,
 * most members do nothing or return a neutral value (null settings, false, a handler that ignores
 * its task), and only GetImpl throws. InvokeAsynchronously is the one call that SetAsyncInvoker
 * can redirect away from the wrapped thread.
 */
namespace Elteno.Dxp.Application.WebView
{
    using System;
    using System.Threading.Tasks;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Internal.Utilities;

    internal sealed class ApplicationThreadProxy
    {
        private ApplicationThread applicationThread = null;
        private Action<ApplicationInvocation> asyncInvoker = null;

        public ApplicationThreadProxy(ApplicationThread applicationThread)
        {
            this.applicationThread = applicationThread;
        }

        public ApplicationThreadSettings ApplicationThreadSettings => this.applicationThread?.ApplicationThreadSettings;

        public bool IsCurrentThreadApplicationThread => (this.applicationThread is not null) && this.applicationThread.IsCurrentThreadApplicationThread;

        /// <summary>
        /// Unlike the other members, this does not tolerate a missing thread: it throws whatever
        /// ExceptionHelper.InvalidOperation builds.
        /// </summary>
        public ApplicationThread GetImpl()
        {
            if (this.applicationThread is null)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to get application thread instance when there is none.");
            }

            return this.applicationThread;
        }

        internal Action<Task<T>> ExecutionHandle<T>()
        {
            if (this.applicationThread is not null)
            {
                return this.applicationThread.ExecutionHandle<T>();
            }

            // With no thread set, returns a handler that ignores the task it is given.
            return (task) => { };
        }

        internal void ApplicationEnterModal()
        {
            this.applicationThread?.ApplicationEnterModal();
        }

        internal void ApplicationExitModal()
        {
            this.applicationThread?.ApplicationExitModal();
        }

        internal bool IsModal()
        {
            return this.applicationThread?.IsModal() ?? false;
        }

        /// <summary>
        /// Without a thread, the invocation is dropped rather than queued, so work passed in before
        /// SetImpl is never run.
        /// </summary>
        public void Invoke(ApplicationInvocation invocation)
        {
            this.applicationThread?.Invoke(invocation);
        }

        /// <summary>
        /// An invoker set through SetAsyncInvoker wins even when a thread is present. Setting it
        /// back to null restores the path through the wrapped thread.
        /// </summary>
        public void InvokeAsynchronously(ApplicationInvocation invocation)
        {
            if (this.asyncInvoker is not null)
            {
                this.asyncInvoker(invocation);
            }
            else
            {
                this.applicationThread?.InvokeAsynchronously(invocation);
            }
        }

        public void ExecuteOnWorkerThread(string threadName, WorkerThreadExecutor workerThreadExecutor)
        {
            this.applicationThread?.ExecuteOnWorkerThread(threadName, workerThreadExecutor);
        }

        /// <summary>
        /// Compares with ==, so a proxy with no thread reports true for a null target.
        /// </summary>
        public bool IsProxyFor(ApplicationThread target)
        {
            return this.applicationThread == target;
        }

        public void SetAsyncInvoker(Action<ApplicationInvocation> invoker)
        {
            this.asyncInvoker = invoker;
        }

        public void SetImpl(ApplicationThread impl)
        {
            this.applicationThread = impl;
        }

        public void ValidateOnApplicationThread()
        {
            this.applicationThread?.ValidateOnApplicationThread();
        }

        /// <summary>
        /// Copies both the thread and the async invoker. A later SetImpl or SetAsyncInvoker call on
        /// either proxy changes only that proxy.
        /// </summary>
        public void CopyFrom(ApplicationThreadProxy other)
        {
            this.applicationThread = other.applicationThread;
            this.asyncInvoker = other.asyncInvoker;
        }
    }
}
