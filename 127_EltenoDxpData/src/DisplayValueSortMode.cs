namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Enum representing different sorting modes for data values.
	/// </summary>
	[Serializable]
	[ApiVersion("10.9.0")]
	[PersistenceVersion(45, 0)]
	[PersistenceCompatibilityTypeAdded(45, 0)]
	public enum DisplayValueSortMode
	{
		/// <summary>
		/// Sort by the data values behind the columns used to make the display values.
		/// </summary>
		[ApiVersion("10.9.0")]
		DisplayValues = 0,
		
		/// <summary>
		/// Sort (bin) by the data values behind the columns used to make the hierarchy levels.
		/// </summary>
		[ApiVersion("10.9.0")]
		DataValues = 1,
	}
}
