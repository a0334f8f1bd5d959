/*
 * Rewrites column and hierarchy references in a parsed expression so their names match the
 * spelling the given table uses. A name the table already contains is kept. Otherwise every column
 * is compared with NameString.AreEquivalentNameStrings, and the name is replaced only when exactly
 * one column matches; zero or several equivalent columns leave the node as written. Column
 * references are matched only against non-hierarchy columns, and hierarchy references only against
 * hierarchy columns. Axis hierarchy references skip the table and are normalized by capitalizing
 * each dot-separated part.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Expressions;
using System.Text;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class CaseSensitivityFixer : ParsedCreator
	{
		private readonly IDataTable table;

		public CaseSensitivityFixer(IDataTable table)
		{
			this.table = table;
		}

		public override ParsedCreator GetNewCreator()
		{
			return new CaseSensitivityFixer(this.table);
		}

		/// <summary>
		/// A column qualified with a different table (ordinal comparison) is left alone;
		/// unqualified references and references to this table go on to the lookup.
		/// </summary>
		protected override ParsedSqlAst Replace(ParsedColumnObject old)
		{
			if (old.QualifiedColumnName.HasTableName && !Elteno.Dxp.Internal.StringExtensionMethods.EqualsOrdinal(this.table.Name, old.QualifiedColumnName.TableName))
			{
				return old;
			}
			if (this.table.Contains(old.QualifiedColumnName.Name))
			{
				return old;
			}
			string matchingName = null;
			bool isAmbiguous = false;
			foreach (IDataColumn dataColumn in this.table.FindAll("*"))
			{
				if (dataColumn.Properties.ColumnType != DataColumnType.Hierarchy)
				{
					string name = dataColumn.Properties.Name;
					// A name the comparison rejects with ArgumentException counts as not matching
					// and is skipped.
					try
					{
						if (NameString.AreEquivalentNameStrings(name, old.QualifiedColumnName.Name))
						{
							if (matchingName == null)
							{
								matchingName = name;
							}
							else
							{
								isAmbiguous = true;
							}
						}
					}
					catch (ArgumentException)
					{
					}
				}
			}
			// The rename keeps the table qualifier as written; only the column part changes.
			if (matchingName != null && !isAmbiguous)
			{
				return old.Rename(new QualifiedName(matchingName, old.QualifiedColumnName.TableName));
			}
			return old;
		}

		protected override ParsedSqlAst Replace(ParsedHierarchyObject old)
		{
			// Axis hierarchy names are normalized part by part: each part gets a capital first
			// letter and keeps the rest as written. For example, "x" becomes "X" and
			// "DrawingOrder" stays as it is.
			if (old.IsAxisHierarchy && old.Name.Name.Length > 0)
			{
				string fixedName = FixExpressionParts(old.Name.Name);
				// A name already written this way keeps the old node; any change of case builds a
				// new object.
				if (old.Name.Name.Equals(fixedName, StringComparison.Ordinal))
				{
					return old;
				}
				return new ParsedHierarchyObject(old.Namespace, new QualifiedName(fixedName, old.Name.TableName), old.Alias, old.LayoutInformation);
			}
			bool isAmbiguous;
			// A hierarchy reference qualified with this table's exact name (ordinal comparison) is
			// returned as written, without any lookup.
			if(Elteno.Dxp.Internal.StringExtensionMethods.EqualsOrdinal(table.Name, old.Name.TableName))
				return old;
			
			if (table.Contains(old.Name.Name))
			{
				return old;
			}
			string matchingName = null;
			isAmbiguous = false;
			foreach (IDataColumn dataColumn in this.table.FindAll("*"))
			{
				if (dataColumn.Properties.ColumnType == DataColumnType.Hierarchy)
				{
					string name = dataColumn.Properties.Name;
					try
					{
						if (NameString.AreEquivalentNameStrings(name, old.Name.Name))
						{
							if (matchingName == null)
							{
								matchingName = name;
							}
							else
							{
								isAmbiguous = true;
							}
						}
					}
					catch (ArgumentException)
					{
					}
				}
			}
			if (matchingName != null && !isAmbiguous)
			{
				return new ParsedHierarchyObject(old.Namespace, new QualifiedName(matchingName, old.Name.TableName), old.Alias, old.LayoutInformation);
			}
			return old;
		}

		private static string FixExpressionParts(string expression)
		{
			// Empty parts survive, so "a..b" becomes "A..B". The separator appended after the last
			// part is removed at the end.
			string[] parts = expression.Split(new char[]{'.'});
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string part in parts)
			{
				if (part.Length > 0)
				{
					stringBuilder.Append(Char.ToUpperInvariant(part[0]));
					if (part.Length > 1)
					{
						stringBuilder.Append(part.Substring(1));
					}
				}
				stringBuilder.Append('.');
			}
			stringBuilder.Remove(stringBuilder.Length - 1, 1);
			return stringBuilder.ToString();
		}
	}
}
