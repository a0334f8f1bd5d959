using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native file; it is closed with <c>NativeMethods.FileClose</c>.
	/// </summary>
	internal sealed class FileHandle
	{
		private readonly IntPtr pointer;

		public FileHandle(IntPtr pointer)
		{
			this.pointer = pointer;
		}

		internal IntPtr Pointer
		{
			get
			{
				return this.pointer;
			}
		}
	}
}
