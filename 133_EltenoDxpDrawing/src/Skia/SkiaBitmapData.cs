using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// Locked pixels of a Skia bitmap, held in a buffer of the asked pixel format. The buffer is
	/// filled from the bitmap unless the lock is write-only, and written back on unlock unless it
	/// is read-only.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaBitmapData : IBitmapDataImpl, IImplOwner<SkiaBitmapData>
	{
		public SkiaBitmapData(SKImageInfo info, SfImageLockMode lockMode)
		{
			Info = info;
			LockMode = lockMode;
			Stride = info.RowBytes;
			Scan0 = Marshal.AllocHGlobal(info.BytesSize);
		}

		public int Height => Info.Height;

		public SKImageInfo Info { get; }

		public SfImageLockMode LockMode { get; }

		public nint Scan0 { get; private set; }

		public int Stride { get; }

		public int Width => Info.Width;

		SkiaBitmapData IImplOwner<SkiaBitmapData>.Impl => this;

		/// <summary>
		/// Frees the buffer; Scan0 is zero afterwards.
		/// </summary>
		public void Release()
		{
			if (Scan0 != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(Scan0);
				Scan0 = IntPtr.Zero;
			}
		}
	}
}
