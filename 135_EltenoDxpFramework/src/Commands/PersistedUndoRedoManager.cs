using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// Class that holds persisted version of fields of an UndoRedoManager.
    /// </summary>
	[Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    [NotPersisted]
	internal class PersistedUndoRedoManager : ISerializable
	{
        /// <summary>
        /// Captures a snapshot of the manager's stacks for saving. Both counts are read at
        /// construction, so later changes to the live manager are not reflected in them.
        /// </summary>
        public PersistedUndoRedoManager(UndoRedoManager undoRedoManager)
		{
		    undoStackCount = undoRedoManager.UndoStack.Count;
            redoStackCount = undoRedoManager.RedoStack.Count;
            pagedUndoStack = new PersistedPagedCommnandStack(undoRedoManager.PagedUndoStack);
            pagedRedoStack = new PersistedPagedCommnandStack(undoRedoManager.PagedRedoStack);
            invisibleTransactionStack = undoRedoManager.InvisibleTransactionStack;
		}

        /// <summary>
        /// Deserializes a PersistedUndoRedoManager
        /// </summary>
		public PersistedUndoRedoManager(SerializationInfo info, StreamingContext context)
		{
            // Keys read here must match the names written in GetObjectData exactly, or
            // deserialization fails with a missing-member error.
            undoStackCount = info.GetInt32("UndoStackCount");
            redoStackCount = info.GetInt32("RedoStackCount");

	        pagedUndoStack = (PersistedPagedCommnandStack)info.GetValue("PagedUndoStack", typeof(PersistedPagedCommnandStack));
	        pagedRedoStack = (PersistedPagedCommnandStack)info.GetValue("PagedRedoStack", typeof(PersistedPagedCommnandStack));
            
            // The invisible transaction stack is stored as-is, so every Transaction in it must
            // itself be serializable for saving to succeed.
            invisibleTransactionStack = (LinkedList<Transaction>)info.GetValue("InvisibleTransactionStack", typeof(LinkedList<Transaction>));
	    }

        /// <summary>
        /// Gets the invisible transaction stack.
        /// </summary>
        /// <value>The invisible transaction stack.</value>
        public LinkedList<Transaction> InvisibleTransactionStack
        {
            get { return invisibleTransactionStack; }
        }

        /// <summary>
        /// Gets the paged redo stack.
        /// </summary>
        /// <value>The paged redo stack.</value>
        public PersistedPagedCommnandStack PagedRedoStack
        {
            get { return pagedRedoStack; }
        }

        /// <summary>
        /// Gets the paged undo stack.
        /// </summary>
        /// <value>The paged undo stack.</value>
        public PersistedPagedCommnandStack PagedUndoStack
        {
            get { return pagedUndoStack; }
        }

        /// <summary>
        /// To be used only for metrics.
        /// </summary>
	    public int RedoStackCount
        {
            get { return redoStackCount; }
        }

        /// <summary>
        /// To be used only for metrics.
        /// </summary>
        public int UndoStackCount
        {
            get { return undoStackCount; }
        }

        /// <summary>
        /// GetObjectData method for the serializable interface
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The order and names of these entries define the saved format; renaming a key breaks
            // loading of documents saved earlier.
            info.AddValue("UndoStackCount", undoStackCount);
            info.AddValue("RedoStackCount", redoStackCount);

            info.AddValue("PagedUndoStack", pagedUndoStack);
            info.AddValue("PagedRedoStack", pagedRedoStack);
		    
            info.AddValue("InvisibleTransactionStack", invisibleTransactionStack);
		}

		private readonly LinkedList<Transaction> invisibleTransactionStack;
        private readonly PersistedPagedCommnandStack pagedRedoStack;
        private readonly PersistedPagedCommnandStack pagedUndoStack;
        private readonly int redoStackCount;
        private readonly int undoStackCount;
    }
}
