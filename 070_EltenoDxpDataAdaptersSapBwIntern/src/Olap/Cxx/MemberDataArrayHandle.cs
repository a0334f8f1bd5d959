/*
 * Owns a native table of pointers to MemberData records, together with its length. ToArray copies
 * the records into a managed array, and Dispose or finalization releases the table through
 * FreeSapBwHierarchyMembers.
 */
using System;
using System.Runtime.InteropServices;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    internal sealed class MemberDataArrayHandle : IDisposable
    {
        private readonly IntPtr arrayPointer;
        private readonly UInt32 size;
        private bool disposed;

        internal MemberDataArrayHandle(IntPtr arrayPointer, uint size)
        {
            this.arrayPointer = arrayPointer;
            this.size = size;
        }

        ~MemberDataArrayHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer
        {
            get { return this.arrayPointer; }
        }

        internal UInt32 Size
        {
            get { return this.size; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal MemberData[] ToArray()
        {
            // There is no zero-pointer check here; a size of 0 simply gives empty arrays without
            // dereferencing anything.
            var nativeMemberPointers = new IntPtr[this.size];
            for (var i = 0; i < this.size; ++i)
            {
                // Entry i is a pointer read i pointer-widths in: with size 3 in a 64-bit process,
                // the reads are at offsets 0, 8 and 16.
                nativeMemberPointers[i] = Marshal.ReadIntPtr(this.arrayPointer, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            var members = new MemberData[nativeMemberPointers.Length];
            for (var i = 0; i < nativeMemberPointers.Length; ++i)
            {
                // Each pointer is dereferenced separately, so every entry must point to a valid
                // MemberData record.
                var member = (MemberData)Marshal.PtrToStructure(nativeMemberPointers[i], typeof(MemberData));
                members[i] = member;
            }

            return members;
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            try
            {
                NativeMethods.Instance.FreeSapBwHierarchyMembers(this);
            }
            catch (Exception exception)
            {
                Logger.Warn("An exception was thrown when disposing qualified cube names", exception);
            }

            // Set even after a failed free, so the release is never attempted twice.
            this.disposed = true;
        }
    }
}
