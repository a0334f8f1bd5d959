using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Producers {
	/// <summary>
	/// Producer whose data comes straight from a source, so it keeps a load time stamp.
	/// </summary>
	internal interface ISourceDataProducer {
		/// <summary>
		/// Gets timestamp for the last time data was updated (initial load is included).
		/// </summary>
		DateTime DataLoadTimeStamp { get; }

	}
}
