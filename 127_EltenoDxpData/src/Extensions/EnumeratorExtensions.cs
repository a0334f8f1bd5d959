/*
 * Advances a prompt-request enumerator and turns any exception from MoveNext into a false result
 * plus the caught exception. On a normal end the exception is null, so callers can tell completion
 * from failure.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

#nullable enable
namespace Elteno.Dxp.Data.Extensions;

[DoNotUseOutsideAssembly]
internal static class EnumeratorExtensions
{
	internal static bool MoveNext(this IEnumerator<PromptRequest> enumerator, out Exception? exception)
	{
		exception = null;
		try
		{
			return enumerator.MoveNext();
		}
		catch (Exception e)
		{
			exception = e;
			return false;
		}
	}
}
