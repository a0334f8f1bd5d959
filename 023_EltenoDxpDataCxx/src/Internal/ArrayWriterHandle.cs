using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native array writer.
	/// </summary>
	internal sealed class ArrayWriterHandle
	{
		private readonly IntPtr pointer;

		public ArrayWriterHandle(IntPtr pointer)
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
