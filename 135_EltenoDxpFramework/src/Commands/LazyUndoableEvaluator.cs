using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// This class takes care of forcing lazy undoable values on a separate worker thread.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class LazyUndoableEvaluator
    {
        private readonly LinkedList<LazyUndoableValueContainerBase> valueContainers;
        private readonly UndoRedoManager undoRedoManager;
        private readonly ApplicationThread applicationThread;
        private bool hasWorker;
        private Exception workerThreadException;

        /// <summary>
        /// Initializes a new instance of the LazyUndoableEvaluator class.
        /// </summary>
        public LazyUndoableEvaluator(UndoRedoManager undoRedoManager)
        {
            this.undoRedoManager = undoRedoManager;

            this.valueContainers = new LinkedList<LazyUndoableValueContainerBase>();
            this.hasWorker = false;

            this.applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;

            this.workerThreadException = null;
        }

        /// <summary>
        /// Adds a lazy undoable to the queue of lazy undoables to be forced. At some point in the future, the lazy undoable will be forced.
        /// </summary>
        /// <param name="valueContainer">The lazy undoable.</param>
        public void Add(LazyUndoableValueContainerBase valueContainer)
        {
            bool startWorker;
            lock (this)
            {
                // A failure on the worker is reported to the next caller, and every later Add
                // keeps throwing because the stored exception is never cleared.
                if (this.workerThreadException != null)
                {
                    throw ExceptionHelper.TargetInvocation("The lazy undoable forcer thread has thrown an exception.",
                                                           this.workerThreadException);
                }

                // New work goes to the front and the worker takes from the back, so values are
                // forced first in, first out.
                this.valueContainers.AddFirst(valueContainer);

                // Only the caller that flips hasWorker from false starts a thread, so at most one
                // worker runs at a time.
                startWorker = !this.hasWorker;
                this.hasWorker = true;
            }

            if (startWorker)
            {
                // The thread is started outside the lock so the worker can take the lock right
                // away without waiting on this caller.
                this.applicationThread.ExecuteOnWorkerThread("Lazy undoable forcer", this.WorkerLoop);
            }
        }

        private void WorkerLoop()
        {
            while (true) /* keep doing work until all tasks are done */
            {
                LazyUndoableValueContainerBase work;
                lock (this)
                {
                    if (this.valueContainers.Count > 0) /* we do have work to do */
                    {
                        work = this.valueContainers.Last.Value;
                        this.valueContainers.RemoveLast();
                    }
                    else
                    {
                        // kill the worker if the work queue is empty
                        this.hasWorker = false;
                        break;
                    }
                }

                try
                {
                    // Force runs outside the lock so new work can be queued while a slow value is
                    // being computed.
                    work.Force();
                }
                catch (Exception exception)
                {
                    lock (this)
                    {
                        // After a failure the worker stops, and queued items stay unforced.
                        this.workerThreadException = exception;
                        this.hasWorker = false;
                    }
                    break;
                }

                {
                    // Both paged stacks are told after each forced value, and either one may be
                    // null.
                    PagedCommandStack pagedUndoStack = this.undoRedoManager.PagedUndoStack;
                    if (pagedUndoStack != null)
                    {
                        pagedUndoStack.OnLazyUndoableForced();
                    }
                }

                {
                    PagedCommandStack pagedRedoStack = this.undoRedoManager.PagedRedoStack;
                    if (pagedRedoStack != null)
                    {
                        pagedRedoStack.OnLazyUndoableForced();
                    }
                }
            }
        }
    }
}
