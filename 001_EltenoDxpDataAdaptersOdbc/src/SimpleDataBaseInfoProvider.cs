/*
 * Supplies fixed source details for a data adapter: its type identifier, and its server, database
 * and user name as read-only attributes. GetSourceInfo includes only values that are neither null
 * nor empty, so an empty Database leaves no Database key.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc {
	internal sealed class SimpleDataBaseInfoProvider : IDataBaseInfoProvider {
		public SimpleDataBaseInfoProvider(DataAdapterTypeIdentifier adapterId, string server, string database, string username) {
			this.AdapterId = adapterId;
			this.Server = server;
			this.Database = database;
			this.Username = username;
		}

		internal DataAdapterTypeIdentifier AdapterId { get; }
		internal string Server { get; }
		internal string Database { get; }
		internal string Username { get; }

		public DataAdapterTypeIdentifier GetSourceType() {
			return this.AdapterId;
		}

		public ReadOnlyAttributes GetSourceInfo() {
			Dictionary<string, string> map = new();
			if (!string.IsNullOrEmpty(this.Server)) {
				map["Server"] = this.Server;
			}
			if (!string.IsNullOrEmpty(this.Database)) {
				map["Database"] = this.Database;
			}
			if (!string.IsNullOrEmpty(this.Username)) {
				map["Username"] = this.Username;
			}
			return new ReadOnlyAttributes(map);
		}

		/// <summary>
		/// Pairs each known key with a GetSourceInfo key name; DatabaseUser pairs with Username.
		/// </summary>
		public ReadOnlyAttributes GetKnownKeyLookup() {
			return new ReadOnlyAttributes(new Dictionary<string, string> {
				{ "Server", "Server" },
				{ "Database", "Database" },
				{ "DatabaseUser", "Username" }
			});
		}
	}
}
