/*
 * Snapshots a FileStack's count, position and free position at construction, so later pushes or
 * pops on that stack do not change it. The three values round-trip through ISerializable.
 * PagedCommandStack's restoring constructor hands this snapshot to FileStack along with the copied
 * file bytes.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// A container object that holds state for dumping the FileStack
    /// </summary>
    [Serializable]
    [NotPersisted]
    [DoNotUseOutsideAssembly]
    internal class PersistedFileStack : ISerializable
    {
        private readonly int count;

        private readonly long freePosition;

        private readonly long position;

        /// <summary>
        /// Copies the values now rather than keeping the FileStack, so the snapshot reflects the
        /// stack at this moment.
        /// </summary>
        public PersistedFileStack(FileStack fileStack)
        {
            this.count = fileStack.Count;
            this.position = fileStack.Position;
            this.freePosition = fileStack.FreePosition;
        }

        /// <summary>
        /// Count is read as Int32 and both positions as Int64, matching the types that
        /// GetObjectData writes.
        /// </summary>
        public PersistedFileStack(SerializationInfo info, StreamingContext context)
        {
            this.count = info.GetInt32("Count");
            this.position = info.GetInt64("Position");
            this.freePosition = info.GetInt64("FreePosition");
        }

        public int Count
        {
            get { return this.count; }
        }

        public long FreePosition
        {
            get { return this.freePosition; }
        }

        public long Position
        {
            get { return this.position; }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Count", this.count);
            info.AddValue("Position", this.position);
            info.AddValue("FreePosition", this.freePosition);
        }
    }
}
