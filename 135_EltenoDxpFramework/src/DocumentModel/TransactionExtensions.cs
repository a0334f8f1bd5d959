using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Framework.Commands;
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal static class TransactionExtensions
	{
		/// <summary>
		/// Performs a generic executable
		/// </summary>
		/// <param name="func">A delegate with the executable.</param>
		public static T ExecuteTransaction<T>(this ITransactions transactions, [InstantHandle] Func<T> func)
		{
			T retval = default(T);
			// The delegate captures retval; the default value is returned if func never runs.
			transactions.ExecuteTransaction(delegate { retval = func(); });
			return retval;
		}
	}
}
