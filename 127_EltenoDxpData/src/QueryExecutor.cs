/*
 * Obsolete script delegate that runs a query with a service provider and returns a DataReader;
 * QueryExecutor2 returns a DataRowReader instead.
 */
using System;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[Obsolete("Use Elteno.Dxp.Data.QueryExecutor2 instead.")]
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public delegate DataReader QueryExecutor(IServiceProvider serviceProvider);
}
