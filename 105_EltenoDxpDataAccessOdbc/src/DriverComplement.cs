/*
 * Holds string, bool and int values keyed by info type in lists that start empty; the properties
 * are read-only, but the lists can be filled.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
	public class DriverComplement
	{
		public IList<KeyValue<InfoType, string>> StringValues { get; } = new List<KeyValue<InfoType, string>>();
		public IList<KeyValue<InfoType, bool>> BoolValues { get; } = new List<KeyValue<InfoType, bool>>();
		public IList<KeyValue<InfoType, int>> IntValues { get; } = new List<KeyValue<InfoType, int>>();
	}
}
