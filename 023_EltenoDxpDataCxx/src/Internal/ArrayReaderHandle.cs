using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native array reader.
	/// </summary>
	internal sealed class ArrayReaderHandle
	{
		private readonly IntPtr pointer;

		public ArrayReaderHandle(IntPtr pointer)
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
