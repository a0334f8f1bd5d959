/*
 * Walks an expression tree with a visitor and reports whether any column's metadata names an
 * ExternalDataType from the given list, compared case-insensitively, so "decimal" matches
 * "DECIMAL".
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	/// <summary>
	/// Used to detect external types in an expression tree.
	/// </summary>
	internal static class ExternalTypeSearcher {
		/// <summary>
		/// If no types are passed, the set stays empty and the result is false.
		/// </summary>
		public static bool ContainsExternalTypes(SqlTreeNode expression, params string[] externalTypes) {
			ExternalTypeSearcherVisitor visitor = new ExternalTypeSearcherVisitor(externalTypes);
			expression.Accept(visitor);
			return visitor.FoundExternalType;
		}

		private class ExternalTypeSearcherVisitor : CopyVisitor {
			private readonly ICollection<string> externalTypes;

			public ExternalTypeSearcherVisitor(IEnumerable<string> externalTypes) {
				this.externalTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (string externalType in externalTypes) {
					this.externalTypes.Add(externalType);
				}
			}

			public bool FoundExternalType { get; private set; }

			public override void Visit(SqlColumnName columnName) {
				string externalDataType;
				// The flag is only ever set, never cleared, and visiting goes on after a match.
				// Columns without metadata or without the attribute are passed over.
				if (columnName.Metadata != null && columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out externalDataType) && this.externalTypes.Contains(externalDataType)) {
					this.FoundExternalType = true;
				}

				base.Visit(columnName);
			}
		}
	}
}
