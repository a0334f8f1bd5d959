using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Modes for executing data sources within the process of the host.
	/// </summary>
	internal enum DataSourceOutOfProcessExecutionMode
	{
		/// <summary>
		/// Only allow 32 bit data sources to execute within the process of the host.
		/// </summary>
		Only32Bit = 1,

		/// <summary>
		/// Run all data sources (32 and 64 bit) within the process of the host.
		/// </summary>
		SameBitnessAsHostProcess = 2,
	}
}
