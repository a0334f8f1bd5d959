using System;

namespace Elteno.Dxp.Data.Access.AddData
{
	/// <summary>
	/// Bit flags, so values can be combined. All is the union of the three single capabilities.
	/// </summary>
	[Flags]
	internal enum SupportedImportCapabilities
	{
		None = 0,
		Import = 1 << 0,
		InDb = 1 << 1,
		OnDemand = 1 << 2,

		/// <summary>
		/// The data can go into a table that already exists; not part of <see cref="All"/>.
		/// </summary>
		ExistingTable = 1 << 3,

		All = SupportedImportCapabilities.Import | SupportedImportCapabilities.InDb | SupportedImportCapabilities.OnDemand
	}
}
