namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Which performance counters are installed, in rising order. Uninstall removes the categories
	/// and installs none; each counter is created when the level asked for is at least the level
	/// it is listed under. All installs the counters of every level below it; DevelopmentOnly also
	/// installs the counters meant for development.
	/// </summary>
	internal enum AvailabilityLevel
	{
		Uninstall,
		Minimal,
		Core,
		Essential,
		WebPlayer,
		ServerOnly,
		UseGui,
		Detailed,
		Extended,
		Full,
		All,
		DevelopmentOnly
	}
}
