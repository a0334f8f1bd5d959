/*
 * Records one transaction on a paged undo or redo stack. It also stores the state id to restore
 * when the entry is undone or redone, and a flag meaning the entry beneath it must be processed in
 * the same step.
 */
using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands {
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal class UndoRedoEntry {
        Guid id;
        Transaction transaction;
        bool undoRedoAnotherOne;

        public UndoRedoEntry(Guid id, Transaction transaction, bool undoRedoAnotherOne) {
            this.transaction = transaction;
            this.id = id;
            this.undoRedoAnotherOne = undoRedoAnotherOne;
        }

        [DoNotUseOutsideAssembly]
        internal Guid Id {
            get { return id; }
        }

        [DoNotUseOutsideAssembly]
        internal Transaction Transaction {
            get { return transaction; }
        }

        [DoNotUseOutsideAssembly]
        internal bool UndoRedoAnotherOne {
            get { return undoRedoAnotherOne; }
        }
    }
}
