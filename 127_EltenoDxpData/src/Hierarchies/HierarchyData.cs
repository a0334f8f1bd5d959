/*
 * Describes one level of a nested hierarchy as a column name, optionally with a time level
 * applied, and turns a list of such levels into the text of a CREATE Nested HIERARCHY expression.
 * Each part becomes one entry with an escaped column and a unique escaped alias.
 */
namespace Elteno.Dxp.Data.Hierarchies {
	using System.Collections.Generic;


	using Elteno.Dxp.Data.Expressions;

	internal class HierarchyData {
		private readonly string columnName;
		private readonly TimeHierarchyLevel timeLevel;
		private readonly bool hasLevel;

		public HierarchyData(string columnName) {
			this.columnName = columnName;
			// Year is only a filler: hasLevel is false for this constructor, and GetExpression
			// then ignores the time level.
			this.timeLevel = TimeHierarchyLevel.Year;
			this.hasLevel = false;
		}

		public HierarchyData(string columnName, TimeHierarchyLevel timeLevel) {
			this.columnName = columnName;
			this.timeLevel = timeLevel;
			this.hasLevel = true;
		}

		public string ColumnName {
			get { return this.columnName; }
		}

		public bool HasLevel {
			get { return hasLevel; }
		}

		public TimeHierarchyLevel TimeLevel {
			get { return this.timeLevel; }
		}

		/// <summary>
		/// Starts with CREATE Nested HIERARCHY and the escaped name on one line, then lists the
		/// parts separated by a comma and a new line.
		/// </summary>
		internal static string GetExpression(string name, IList<HierarchyData> parts) {
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("CREATE");
			builder.Append(' ');
			builder.Append("Nested");
			builder.Append(' ');
			builder.Append("HIERARCHY");
			builder.Append(' ');
			builder.Append(ExpressionUtilities.EscapeIdentifier(name));
			builder.Append(System.Environment.NewLine);
			string delim = string.Empty;
			// One generator serves the whole list, so two parts with the same display name or
			// column name still get distinct aliases.
			UniqueNameGenerator gen = new UniqueNameGenerator((System.StringComparer)null);
			foreach (HierarchyData part in parts) {
				string columnName = part.ColumnName;
				builder.Append(delim);
				delim = ", " + System.Environment.NewLine;
				if (part.HasLevel) {
					TimeHierarchyLevel level = part.TimeLevel;
					// Appends the enum member's name, giving a call of the form Year(column).
					builder.Append(level);
					builder.Append('(');
					builder.Append(ExpressionUtilities.EscapeIdentifier(columnName));
					builder.Append(") AS ");
					string alias = TimeHierarchy.GetDisplayName(level);
					alias = gen.CreateUniqueName(alias);
					builder.Append(ExpressionUtilities.EscapeIdentifier(alias));
				} else {
					// Plain columns start with a space and are aliased by their own name.
					builder.Append(' ');
					builder.Append(ExpressionUtilities.EscapeIdentifier(columnName));
					builder.Append(" AS ");
					string alias = columnName;
					alias = gen.CreateUniqueName(alias);
					builder.Append(ExpressionUtilities.EscapeIdentifier(alias));
				}
			}
			return builder.ToString();
		}
	}
}
