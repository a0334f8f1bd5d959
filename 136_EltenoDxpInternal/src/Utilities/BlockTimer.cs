using System;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A timed block begun by <see cref="Timing.BeginBlock"/>: disposing it records the block's end
	/// (once; a block begun while timing was off records nothing).
	/// </summary>
	internal sealed class BlockTimer : IDisposable
	{
		private string name;

		internal BlockTimer(string name)
		{
			this.name = name;
		}

		public void Dispose()
		{
			if (name != null)
			{
				Timing.EndBlock(name);
				name = null;
			}
		}
	}
}
