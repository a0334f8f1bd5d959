/*
 * Holds a database's alias table names and the index of the active one; a null array becomes
 * empty, and the index is stored unchecked.
 */
using System;
using SysCollect = System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	internal sealed class DatabaseInformation
	{
		internal DatabaseInformation(string[] aliasTableNames, int activeAliasTableIndex)
		{
			AliasTableNames = aliasTableNames ?? Array.Empty<string>();
			ActiveAliasTableIndex = activeAliasTableIndex;
		}

		public string[] AliasTableNames { get; private set; }

		public int ActiveAliasTableIndex { get; private set; }
	}
}
