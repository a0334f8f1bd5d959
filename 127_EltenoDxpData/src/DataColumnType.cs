namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Constants to identify column types.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum DataColumnType
	{
		/// <summary>
		/// Undefined column type. Should only be used as the first value to declare an unspecified column type and must never be used nor stored.
		/// </summary>
		[ApiVersion("2.0")]
		None = 0,

		/// <summary>
		/// Column that acts as a source column in the data pipeline.
		/// </summary>
		[ApiVersion("2.0")]
		Imported = 1,

		/// <summary>
		/// Column that dynamically uses table functions and other columns in the data pipeline.
		/// </summary>
		[ApiVersion("2.0")]
		Calculated = 2,

		/// <summary>
		/// Column that has had a grid applied to its values.
		/// </summary>
		[ApiVersion("2.0")]
		Binned = 4,

		/// <summary>
		/// Column that presents the value as it appeared at some point in time.
		/// </summary>
		[ApiVersion("2.0")]
		Frozen = 8,

		/// <summary>
		/// Column that presents a result of a statistical prediction.
		/// </summary>
		[ApiVersion("2.0")]
		Result = 16,

		/// <summary>
		/// Column that is used as a result of categorize or link by tags action.
		/// </summary>
		[ApiVersion("2.0")]
		Tags = 32,

		/// <summary>
		/// Column that is a hierarchy of other columns.
		/// </summary>
		[ApiVersion("2.0")]
		Mask = 64,

		/// <summary>
		/// Column that is a hierarchy created within the document.
		/// </summary>
		[ApiVersion("2.0")]
		Hierarchy = 128,

		/// <summary>
		/// Column that identifies the rows of its table rather than holding data, such as a row
		/// id column.
		/// </summary>
		RowIdentifiers = 256,

		/// <summary>
		/// Column that holds the time stamps of the rows rather than data, such as the arrival
		/// time of streamed rows.
		/// </summary>
		Timestamps = 512
	}
}
