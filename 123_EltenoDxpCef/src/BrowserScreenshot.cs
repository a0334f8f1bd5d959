/*
 * Pairs a screenshot request's progress state with an optional bitmap that the screenshot owns and
 * frees in Dispose. Without a bitmap, the size properties report 0. ReadUnmanagedBitmapData copies
 * the rows into native memory and returns the object that frees that memory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Cef
{
    internal sealed class BrowserScreenshot : IDisposable
    {
        public enum Status
        {
            WaitForLoad,
            WaitForHandshake,
            Complete
        }

        private readonly BitmapData bitmapData;

        public BrowserScreenshot(Status status, BitmapData bitmapData = null)
        {
            this.CurrentStatus = status;
            this.bitmapData = bitmapData;
        }

        public Status CurrentStatus { get; }
        public bool HasBitmapData => this.bitmapData != null;
        public int Height => this.bitmapData?.Height ?? 0;
        public bool IsComplete => this.CurrentStatus == Status.Complete;
        public int Stride => this.bitmapData?.Stride ?? 0;
        public int Width => this.bitmapData?.Width ?? 0;

        public void Dispose()
        {
            this.bitmapData?.Dispose();
        }

        /// <summary>
        /// Fills a newly allocated native block with top-down BGRA rows of Stride bytes each; for
        /// example, 100 × 50 gives 20,000 bytes. scan0 is valid only until the returned object is
        /// disposed.
        /// </summary>
        public unsafe IDisposable ReadUnmanagedBitmapData(out IntPtr scan0)
        {
            if (!this.HasBitmapData)
            {
                throw new InvalidOperationException("No bitmap data associated with this screenshot");
            }

            var sizeInBytes = this.bitmapData.SizeInBytes;
            scan0 = Marshal.AllocHGlobal(sizeInBytes);

            var ptr = (byte*)scan0.ToPointer();

            // The stream capacity equals the allocation size, so writing the rows cannot go past
            // the block.
            using (var stream = new UnmanagedMemoryStream(ptr, sizeInBytes, sizeInBytes, FileAccess.Write))
            {
                this.bitmapData.WriteRawDataTo(stream);
            }

            return new FreeHGlobal(scan0);
        }

        /// <summary>
        /// The disposed flag keeps the block from being freed twice. The finalizer frees it if the
        /// caller never calls Dispose.
        /// </summary>
        private class FreeHGlobal : IDisposable
        {
            private readonly IntPtr ptr;
            private bool disposed;

            public FreeHGlobal(IntPtr ptr)
            {
                this.ptr = ptr;
            }

            public void Dispose()
            {
                if (!this.disposed)
                {
                    Marshal.FreeHGlobal(this.ptr);
                    this.disposed = true;
                }
            }

            ~FreeHGlobal()
            {
                this.Dispose();
            }
        }
    }
}
