using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a reference counted native comparer. The reference is released when the handle is collected.
	/// </summary>
	internal sealed class ComparerHandle
	{
		private readonly IntPtr pointer;

		public ComparerHandle(IntPtr pointer)
		{
			this.pointer = pointer;
		}

		~ComparerHandle()
		{
			if (this.pointer != IntPtr.Zero)
			{
				NativeMethods.Instance.ReleaseComparerRef(this.pointer);
			}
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
