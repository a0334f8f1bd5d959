using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Transactions;
using Elteno.Dxp.Internal.Transactions.SchedulingTransactions;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// Marks work whose results are neither cached nor shared.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class NoCachingBehavior : CachingBehavior
	{
	}
}
