/*
 * Returns the Driver keyword's value without surrounding braces, so "{Name}" becomes "Name".
 */
using System;
using System.Data.Odbc;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal static class OdbcConnectionStringBuilderExtensions
	{
		internal static string GetDriverName(this OdbcConnectionStringBuilder builder)
		{
			return builder.Driver.TrimStart('{').TrimEnd('}');
		}
	}
}
