using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native column builder; the table builder or free column modifier that the column is added to takes it over.
	/// </summary>
	internal sealed class ColumnBuilderHandle
	{
		private readonly IntPtr pointer;

		public ColumnBuilderHandle(IntPtr pointer)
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
