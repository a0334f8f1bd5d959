using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Transactions;
using Elteno.Dxp.Internal.Transactions.SchedulingTransactions;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// Selects the global-level cache provider.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GlobalCachingBehavior : CachingBehavior
	{
	}
}
