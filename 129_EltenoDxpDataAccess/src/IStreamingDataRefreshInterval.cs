using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Represents the timer interval for refreshing on a streaming data set.
	/// </summary>
	internal interface IStreamingDataRefreshInterval {
		/// <summary>
		/// Gets a value indicating if this data set is dynamic or not.
		/// </summary>
		bool IsDynamic { get; }

		/// <summary>
		/// Gets the number of milliseconds to delay in between querying the streaming data source for rows.
		/// </summary>
		int DelayMilliseconds { get; }
	}
}
