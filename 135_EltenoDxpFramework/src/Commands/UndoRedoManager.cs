/*
 * Keeps a document's undo and redo history. Each visible transaction becomes an UndoRedoEntry on a
 * paged stack, and a matching display name on a HistoryStack marks one user-visible step.
 * Invisible transactions that contain commands wait in a list until the next visible push flushes
 * them, or until an undo or redo discards them. Undo and redo run inside CommandHistory delegates,
 * which move entries between the paged stacks and names between the HistoryStacks while stateId
 * follows the current state. Until Start or the persisted constructor creates the paged stacks,
 * pushes are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;

using log4net;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssembly]
    internal class UndoRedoManager : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UndoRedoManager));

        /// <summary>
        /// This flag is passed to every PagedCommandStack this manager creates.
        /// </summary>
        private readonly bool serializeUsingWorkerThread;
        /// <summary>
        /// Identifies the current document state. Every visible push and every Clear replaces it
        /// with a new guid, and undo or redo set it back to ids stored in entries.
        /// </summary>
        private Guid stateId = Guid.Empty;

        /// <summary>
        /// These hold only display names, and their counts define how many undo or redo steps
        /// exist. A merged sticky push adds an entry to the paged stack but no name, so the paged
        /// stacks can hold more entries than there are names.
        /// </summary>
        private readonly HistoryStack undoStack;
        private readonly HistoryStack redoStack;

        /// <summary>
        /// These stay null until Start or the persisted constructor runs, and IsStarted tests
        /// exactly this.
        /// </summary>
        private PagedCommandStack pagedUndoStack;
        private PagedCommandStack pagedRedoStack;

        /// <summary>
        /// Newest transaction first, because PushTransaction adds with AddFirst. A push drains it
        /// from the back so older transactions land deeper on the paged stack, and undo drains it
        /// from the front so the newest is unexecuted first.
        /// </summary>
        private readonly LinkedList<Transaction> invisibleTransactionStack;
        private CommandHistory commandHistory;

        /// <summary>
        /// These remember whether the last visible push was sticky and with which guid, so the next
        /// sticky push with the same guid can join the same undo step.
        /// </summary>
        private bool pushedSticky;
        private Guid stickyGuid;

        /// <summary>
        /// This must be set before Start, UndoCommand or RedoCommand, since all of them dereference
        /// it.
        /// </summary>
        public CommandHistory CommandHistory
        {
            set { commandHistory = value; }
        }

        [DoNotUseOutsideAssembly]
        internal UndoRedoManager(bool serializeUsingWorkerThread)
        {
            this.serializeUsingWorkerThread = serializeUsingWorkerThread;
            undoStack = new HistoryStack();
            redoStack = new HistoryStack();
            pagedUndoStack = null;
            pagedRedoStack = null;
            invisibleTransactionStack = new LinkedList<Transaction>();
            stateId = Guid.Empty;
            pushedSticky = false;
            stickyGuid = Guid.Empty;
        }

        /// <summary>
        /// Rebuilds a manager from persisted state. Only step counts are restored, so each
        /// HistoryStack gets one empty display name per step. The paged stacks are built from the
        /// persisted ones and the streams, which leaves the manager already started.
        /// </summary>
        internal UndoRedoManager(bool serializeUsingWorkerThread,
                                 PersistedUndoRedoManager persistedUndoRedoManager,
                                 Stream undoStream,
                                 Stream redoStream,
                                 IServiceProvider serviceProvider)
        {
            this.serializeUsingWorkerThread = serializeUsingWorkerThread;
            undoStack = new HistoryStack();
            for (int i = 0; i < persistedUndoRedoManager.UndoStackCount; ++i)
            {
                undoStack.PushDisplayName(string.Empty);
            }
            redoStack = new HistoryStack();
            for (int i = 0; i < persistedUndoRedoManager.RedoStackCount; ++i)
            {
                redoStack.PushDisplayName(string.Empty);
            }
            pagedUndoStack = new PagedCommandStack(serializeUsingWorkerThread, persistedUndoRedoManager.PagedUndoStack,
                                                   undoStream, serviceProvider);
            pagedRedoStack = new PagedCommandStack(serializeUsingWorkerThread, persistedUndoRedoManager.PagedRedoStack,
                                                   redoStream, serviceProvider);
            // The persisted list instance is used directly, not copied.
            invisibleTransactionStack = persistedUndoRedoManager.InvisibleTransactionStack;
            stateId = Guid.Empty;
            pushedSticky = false;
            stickyGuid = Guid.Empty;
        }

        public HistoryStack UndoStack
        {
            get { return undoStack; }
        }

        public HistoryStack RedoStack
        {
            get { return redoStack; }
        }

        public Guid UndoStateId
        {
            get { return stateId; }
        }

        [DoNotUseOutsideAssembly]
        internal bool IsStarted
        {
            get { return pagedUndoStack != null; }
        }

        [DoNotUseOutsideAssembly]
        internal PagedCommandStack PagedUndoStack
        {
            get { return pagedUndoStack; }
        }

        [DoNotUseOutsideAssembly]
        internal PagedCommandStack PagedRedoStack
        {
            get { return pagedRedoStack; }
        }

        /// <summary>
        /// Before Start the transaction is disposed and dropped. A visible transaction flushes the
        /// waiting invisible ones onto the paged undo stack and is pushed on top of them; then
        /// stateId is renewed and all redo history is cleared. An invisible transaction is kept
        /// only if it has commands.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void PushTransaction(string displayName, Transaction transaction, bool sticky, Guid stickyGuid)
        {
            if (!IsStarted)
            {
                transaction.Dispose();
                return;
            }
            if (transaction.Visible)
            {
                // Timing is taken only when trace logging is enabled.
                System.DateTime start = DateTime.MinValue;

                if (TraceLogger.IsTraceEnabled(log))
                {
                    start = DateTime.UtcNow;
                }

                // Example: two sticky pushes with guid G give false and then true. The second
                // entry is therefore undone together with the first, and no second display name is
                // pushed. A non-sticky push, or a different guid, starts over with false.
                bool undoRedoAnotherOne = sticky && pushedSticky && stickyGuid == this.stickyGuid;
                if (sticky)
                {
                    pushedSticky = true;
                    this.stickyGuid = stickyGuid;
                }
                else
                {
                    pushedSticky = false;
                    this.stickyGuid = Guid.Empty;
                }
                while (invisibleTransactionStack.Count != 0)
                {
                    Transaction invisibleTransaction = invisibleTransactionStack.Last.Value;
                    // Flushed invisible entries share the current stateId and the same merge flag
                    // as the visible entry that follows them.
                    UndoRedoEntry entry = new UndoRedoEntry(stateId, invisibleTransaction, undoRedoAnotherOne);
                    invisibleTransactionStack.RemoveLast();
                    pagedUndoStack.Push(entry);
                }
                // The entry keeps the state id from before this transaction, and undo restores
                // stateId from it.
                var commandEntry = new UndoRedoEntry(stateId, transaction, undoRedoAnotherOne);
                stateId = Guid.NewGuid();
                pagedUndoStack.Push(commandEntry);
                if (!undoRedoAnotherOne)
                {
                    undoStack.PushDisplayName(displayName);
                }
                // A visible push discards all redo history, both the entries and the names.
                pagedRedoStack.Clear();
                redoStack.Clear();

                if (TraceLogger.IsTraceEnabled(log))
                {
                    var elapsed = DateTime.UtcNow.Subtract(start);
                    TraceLogger.Trace(log,
                                               Localization.Format(
                                                   "Pushed {0}transaction '{1}', with {2} commands. Time elapsed: {3}",
                                                   sticky ? "sticky " : "",
                                                   displayName,
                                                   transaction.Commands.Count,
                                                   elapsed.ToString()));
                }
            }
            else if (transaction.Commands.Count > 0)
            {
                invisibleTransactionStack.AddFirst(transaction);
            }
        }

        /// <summary>
        /// Undoes n visible steps inside commandHistory.UndoTransaction. Waiting invisible
        /// transactions are unexecuted newest first and disposed afterwards rather than moved to
        /// redo. The new redo entries are collected during the delegate and pushed only after it
        /// returns.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void UndoCommand(int n)
        {
            // This throws before any state changes if fewer than n names exist. With n of zero no
            // step is undone, but waiting invisible transactions are still unexecuted and
            // discarded.
            if (undoStack.Count < n)
            {
                throw new InvalidOperationException(Localization.Format("There is not enough commands on the undo stack."));
            }

            var entriesToPushToPagedRedoStack = new List<UndoRedoEntry>();
            var transactionsToDispose = new List<Transaction>();

            commandHistory.UndoTransaction(delegate()
            {
                // Undo ends any sticky chain, so the next sticky push starts a new step.
                pushedSticky = false;
                stickyGuid = Guid.Empty;
                while (invisibleTransactionStack.Count != 0)
                {
                    Transaction transaction = invisibleTransactionStack.First.Value;
                    invisibleTransactionStack.RemoveFirst();
                    commandHistory.Unexecute(transaction);
                    transactionsToDispose.Add(transaction);
                }

                for (int i = 0; i < n; i++)
                {
                    UndoRedoEntry entry = pagedUndoStack.Pop();
                    Transaction transaction = entry.Transaction;

                    // Unexecute (to save the speculative validity)
                    while (!transaction.Visible)
                    {
                        commandHistory.Unexecute(transaction);
                        entriesToPushToPagedRedoStack.Add(entry);
                        entry = pagedUndoStack.Pop();
                        transaction = entry.Transaction;
                    }

                    // The flag is reversed along a chain, because redo pops the entries in the
                    // opposite order. Example: undo stack A(false) below B(true) yields redo
                    // entries B(false) and A(true), with A on top. Redo then pops A, sees true,
                    // re-executes A and then B, and stops because B's flag ends the loop.
                    bool undoRedoAnotherOneRedo = false;
                    while (entry.UndoRedoAnotherOne)
                    {
                        // Unexecute without validity restoration (this we had to do in either case)
                        commandHistory.Unexecute(transaction);
                        // Each redo entry stores the stateId from before it is undone, which is
                        // the state after the transaction. stateId then takes the entry's own id,
                        // the state before the transaction.
                        entriesToPushToPagedRedoStack.Add(new UndoRedoEntry(stateId, entry.Transaction, undoRedoAnotherOneRedo));
                        stateId = entry.Id;
                        entry = pagedUndoStack.Pop();
                        transaction = entry.Transaction;
                        undoRedoAnotherOneRedo = true;
                    }

                    // Unexecute to save the validity (which we either had to do, or if there is no "redo-another",
                    // we needed this validity)
                    commandHistory.Unexecute(transaction);

                    entriesToPushToPagedRedoStack.Add(new UndoRedoEntry(stateId, entry.Transaction, undoRedoAnotherOneRedo));
                    stateId = entry.Id;

                    // Only one display name moves per step, however many entries the step spans.
                    redoStack.PushDisplayName(undoStack.PopDisplayName());
                }
            });

            // Pushing in the order of undoing leaves the last-undone entry on top, so it is the
            // first one redone.
            foreach (UndoRedoEntry entry in entriesToPushToPagedRedoStack)
            {
                pagedRedoStack.Push(entry);
            }

            // Discarded invisible transactions are disposed only after the undo delegate has
            // returned.
            foreach (Transaction transaction in transactionsToDispose)
            {
                transaction.Dispose();
            }
        }

        /// <summary>
        /// Mirrors UndoCommand using Reexecute and the paged redo stack, except that the sticky
        /// state is reset before the delegate. Waiting invisible transactions are still unexecuted
        /// and disposed, not redone.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void RedoCommand(int n)
        {
            if (redoStack.Count < n)
            {
                throw new InvalidOperationException(Localization.Format("There is not enough commands on the redo stack."));
            }

            pushedSticky = false;
            stickyGuid = Guid.Empty;
            var entriesToPushToPagedUndoStack = new List<UndoRedoEntry>();
            var transactionsToDispose = new List<Transaction>();

            commandHistory.RedoTransaction(delegate()
            {
                while (invisibleTransactionStack.Count != 0)
                {
                    Transaction transaction = invisibleTransactionStack.First.Value;
                    invisibleTransactionStack.RemoveFirst();
                    commandHistory.Unexecute(transaction);
                    transactionsToDispose.Add(transaction);
                }

                for (int i = 0; i < n; i++)
                {
                    UndoRedoEntry entry = pagedRedoStack.Pop();
                    Transaction transaction = entry.Transaction;

                    // Invisible entries on the redo stack are re-executed and moved back to undo
                    // unchanged.
                    while (!transaction.Visible)
                    {
                        commandHistory.Reexecute(transaction);
                        entriesToPushToPagedUndoStack.Add(entry);
                        entry = pagedRedoStack.Pop();
                        transaction = entry.Transaction;
                    }

                    bool undoRedoAnotherOneUndo = false;
                    while (entry.UndoRedoAnotherOne)
                    {
                        commandHistory.Reexecute(transaction);
                        entriesToPushToPagedUndoStack.Add(new UndoRedoEntry(stateId, entry.Transaction, undoRedoAnotherOneUndo));
                        stateId = entry.Id;
                        entry = pagedRedoStack.Pop();
                        transaction = entry.Transaction;
                        undoRedoAnotherOneUndo = true;
                    }

                    commandHistory.Reexecute(transaction);

                    entriesToPushToPagedUndoStack.Add(new UndoRedoEntry(stateId, entry.Transaction, undoRedoAnotherOneUndo));
                    stateId = entry.Id;

                    // Each redone step moves exactly one name back to the undo stack.
                    undoStack.PushDisplayName(redoStack.PopDisplayName());
                }
            });

            foreach (UndoRedoEntry entry in entriesToPushToPagedUndoStack)
            {
                pagedUndoStack.Push(entry);
            }

            foreach (Transaction transaction in transactionsToDispose)
            {
                transaction.Dispose();
            }
        }

        /// <summary>
        /// Does nothing before Start. Otherwise it empties every stack, disposes the waiting
        /// invisible transactions and starts a new stateId, so no stored id matches the current
        /// state.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void Clear()
        {
            if (!IsStarted)
            {
                return;
            }
            undoStack.Clear();
            redoStack.Clear();
            pagedUndoStack.Clear();
            pagedRedoStack.Clear();
            foreach (var transaction in invisibleTransactionStack)
            {
                transaction.Dispose();
            }
            invisibleTransactionStack.Clear();
            stateId = Guid.NewGuid();
            pushedSticky = false;
            stickyGuid = Guid.Empty;
        }

        /// <summary>
        /// Does nothing if the manager never started. Otherwise it disposes both paged stacks and
        /// the waiting invisible transactions, and leaves the name stacks as they are.
        /// </summary>
        public void Dispose()
        {
            if (pagedUndoStack != null)
            {
                pagedUndoStack.Dispose();
                pagedRedoStack.Dispose();
                foreach (var transaction in invisibleTransactionStack)
                {
                    transaction.Dispose();
                }
                invisibleTransactionStack.Clear();
            }
        }

        /// <summary>
        /// Only the first call creates the paged stacks, taking commandHistory.ServiceProvider, so
        /// CommandHistory must already be set.
        /// </summary>
        internal void Start()
        {
            if (pagedUndoStack == null)
            {
                pagedUndoStack = new PagedCommandStack(serializeUsingWorkerThread, commandHistory.ServiceProvider);
                pagedRedoStack = new PagedCommandStack(serializeUsingWorkerThread, commandHistory.ServiceProvider);
            }
        }

        /// <summary>
        /// Returns the live list itself, so callers see and change the manager's own state.
        /// </summary>
        internal LinkedList<Transaction> InvisibleTransactionStack
        {
            get { return invisibleTransactionStack; }
        }
    }
}
