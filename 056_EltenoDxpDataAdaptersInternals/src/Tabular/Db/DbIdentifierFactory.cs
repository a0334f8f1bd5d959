/*
 * Builds table identifiers and unique names from catalog, schema and name parts. Null or empty
 * parts are dropped, each remaining part is escaped by applying the replacements in order, and the
 * parts are joined with the separator. The default escapes "#" as "##" and joins with "#", so
 * ("a#b", null, "t") becomes "a##b#t".
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db {
	internal class DbIdentifierFactory {
		private readonly string separator;
		private readonly IReadOnlyList<(string name, string replacement)> replacements;

		public DbIdentifierFactory() : this("#", ("#", "##")) {
		}

		public DbIdentifierFactory(string separator, params (string name, string replacement)[] replacements) {
			this.separator = separator;
			this.replacements = replacements.ToList();
		}
		public virtual TableIdentifier CreateTableIdentifier(string catalog, string schema, string tableName) {
			string uniqueName = CreateUniqueName(catalog, schema, tableName);

			// The display name joins catalog and schema with "." without escaping; it is empty
			// when both are missing.
			var displayName = string.Join(".", new[] { catalog, schema }.Where(s => !string.IsNullOrEmpty(s)));
			var metadata = new Dictionary<string, string> {
			};

			return new TableIdentifier(uniqueName, tableName, displayName, metadata);
		}

		public virtual string CreateUniqueName(string catalog, string schema, string name) {
			IEnumerable<string> identifierParts = new[] { catalog, schema, name }
				.Where(p => !string.IsNullOrEmpty(p))
				.Select(p => replacements.Aggregate(p, (acc, x) => acc.ReplaceOrdinal(x.name, x.replacement)));

			return string.Join(separator, identifierParts);
		}
	}
}
