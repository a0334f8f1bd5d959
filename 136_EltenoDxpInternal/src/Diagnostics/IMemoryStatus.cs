namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// The machine's physical memory, in bytes.
	/// </summary>
	internal interface IMemoryStatus
	{
		/// <summary>
		/// Total physical memory.
		/// </summary>
		ulong TotalPhys { get; }

		/// <summary>
		/// Physical memory available now.
		/// </summary>
		ulong AvailPhys { get; }
	}
}
