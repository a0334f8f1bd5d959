/*
 * Collection of table identifiers keyed by Name. When building from a sequence, it drops any table
 * whose name repeats an earlier one and logs a warning for it when warnings are enabled.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Access.Modeling
{
	internal sealed class TableIdentifierCollection : KeyedCollection<string, TableIdentifier>
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(TableIdentifierCollection));

		public TableIdentifierCollection()
		{
		}

		/// <summary>
		/// Example: inputs named A, B, A keep the first A and B, and the second A is skipped, so
		/// the first occurrence wins.
		/// </summary>
		public TableIdentifierCollection(IEnumerable<TableIdentifier> sourceTables)
		{
			foreach(TableIdentifier table in sourceTables)
			{
				// Using the name here, rather than the QualifiedDisplayName, since the last should only be used
				// to show to the user.
				string id = table.Name;
				if(Contains(id))
				{
					// Skips the lookup and message formatting when warning logging is off.
					if(Logger.IsWarnEnabled)
					{
						TableIdentifier existingTable = this[id];
						Logger.WarnFormat("Table '{0}' (identifier '{1}') will not be added since the name is not unique (originally added as '{2}').", table.QualifiedDisplayName, id, existingTable.QualifiedDisplayName);
					}
				}
				else
				{
					Add(table);
				}
			}
		}

		/// <summary>
		/// Because Name is the key, a later Add with a name already present throws
		/// ArgumentException.
		/// </summary>
		protected override string GetKeyForItem(TableIdentifier item)
		{
			return item.Name;
		}
	}
}
