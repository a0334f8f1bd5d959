namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Which performance counters are installed, in rising order: Uninstall removes the categories
	/// and installs none, All installs the counters for every installation, DevelopmentOnly also
	/// installs the counters meant for development.
	/// </summary>
	internal enum AvailabilityLevel
	{
		Uninstall,
		All,
		DevelopmentOnly
	}
}
