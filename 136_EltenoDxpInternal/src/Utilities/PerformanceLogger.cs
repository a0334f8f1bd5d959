using System;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Marks performance-relevant blocks of work in the timing log (see <see cref="Timing"/>).
	/// </summary>
	internal static class PerformanceLogger
	{
		/// <summary>
		/// Records the start of the block <paramref name="what"/>; disposing the result records its
		/// end. Nothing is recorded while timing logging is off.
		/// </summary>
		/// <param name="what">The name of the block.</param>
		/// <returns>The handle that ends the block.</returns>
		internal static IDisposable Begin(string what)
		{
			return Timing.BeginBlock(what);
		}
	}
}
