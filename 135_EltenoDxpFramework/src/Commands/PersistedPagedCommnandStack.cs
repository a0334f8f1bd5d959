/*
 * Captures what a PagedCommandStack needs besides its file bytes: its association table, a
 * snapshot of its file stack, and its entry count. These are written through ISerializable. The
 * restoring PagedCommandStack constructor takes this object together with a stream holding the
 * file contents. Entries still queued in memory and non-serialized objects are not included.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// A container object that holds state for dumping the CommandStack i.e. the undo/redo stack.
    /// </summary>
    [Serializable]
    [NotPersisted]
    [DoNotUseOutsideAssembly]
    internal class PersistedPagedCommnandStack : ISerializable
    {
        private readonly AssociationTable associationTable;

        private readonly int fileCount;

        private readonly PersistedFileStack fileStack;

        public PersistedPagedCommnandStack(PagedCommandStack pagedCommandStack)
        {
            // Keeps the live table by reference, so it is serialized as it stands when
            // GetObjectData runs, while the file stack values are copied now.
            this.associationTable = pagedCommandStack.AssociationTable;
            this.fileStack = new PersistedFileStack(pagedCommandStack.FileStack);
            // Counts entries rather than blobs, matching the value the restoring constructor puts
            // back into fileCount.
            this.fileCount = pagedCommandStack.FileCount;
        }

        public PersistedPagedCommnandStack(SerializationInfo info, StreamingContext context)
        {
            this.associationTable = (AssociationTable)info.GetValue("AssociationTable", typeof(AssociationTable));
            this.fileStack = (PersistedFileStack)info.GetValue("FileStack", typeof(PersistedFileStack));
            this.fileCount = info.GetInt32("FileCount");
        }

        public AssociationTable AssociationTable
        {
            get { return this.associationTable; }
        }

        public int FileCount
        {
            get { return this.fileCount; }
        }

        public PersistedFileStack FileStack
        {
            get { return this.fileStack; }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Names must match those read by the deserialization constructor.
            info.AddValue("AssociationTable", this.associationTable);
            info.AddValue("FileStack", this.fileStack);
            info.AddValue("FileCount", this.fileCount);
        }
    }
}
