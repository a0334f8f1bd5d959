using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native cursor meta data builder; it is owned by its meta data callbacks builder.
	/// </summary>
	internal sealed class CursorMetaDataBuilderHandle
	{
		private readonly IntPtr pointer;

		public CursorMetaDataBuilderHandle(IntPtr pointer)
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
