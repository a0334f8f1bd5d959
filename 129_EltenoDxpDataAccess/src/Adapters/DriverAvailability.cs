using System;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Adapters {

	/// <summary>
	/// CanBeInstalled is obsolete; report Unavailable instead.
	/// </summary>
	[DataAccessApi]
	public enum DriverAvailability {
		Unavailable,
		/// <summary>
		/// Use <see cref="Unavailable"/> instead.
		/// </summary>
		[Obsolete("Use Unavailable instead.")]
		CanBeInstalled,
		Installed,
		Requires64Bit
	}

}
