/*
 * Script delegate that runs a query with the given service provider and returns a DataRowReader
 * for its rows.
 */
using System;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[ApiVersion("2.1.0", Status = ScriptApiStatus.Released)]
	public delegate DataRowReader QueryExecutor2(IServiceProvider serviceProvider);
}
