/*
 * Rewrites the column references of an expression that relates two tables, replacing them with the
 * tables' current table and column names. Each reference must be qualified with a table name, and
 * that name must equal leftTableName or rightTableName; otherwise an exception is thrown through
 * ExceptionHelper.InvalidOperation. The table part becomes the name of the table that tableMapper
 * returns. The column part becomes the name of the column that the matching side's NameMapper
 * returns. Where a mapper yields null, the name is kept as written.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class DataRelationMapNamesVisitor : ParsedCreator
	{
		private readonly string leftTableName;
		private readonly NameMapper leftMapper;

		private readonly string rightTableName;
		private readonly NameMapper rightMapper;

		private readonly TableMapper tableMapper;

		public DataRelationMapNamesVisitor(string leftTableName, NameMapper leftMapper, string rightTableName, NameMapper rightMapper, TableMapper tableMapper)
		{
			this.leftTableName = leftTableName;
			this.leftMapper = leftMapper;
			this.rightTableName = rightTableName;
			this.rightMapper = rightMapper;
			this.tableMapper = tableMapper;
		}

		public override ParsedCreator GetNewCreator()
		{
			return new DataRelationMapNamesVisitor(leftTableName, leftMapper, rightTableName, rightMapper, tableMapper);
		}

		protected override ParsedSqlAst Replace(ParsedColumnObject old)
		{
			if (!old.QualifiedColumnName.HasTableName)
			{
				throw ExceptionHelper.InvalidOperation("Not a fully qualified name: {0}", old.QualifiedColumnName);
			}

			string tableName = old.QualifiedColumnName.TableName;
			string realTableName;
			// tableMapper is looked up with the written name; null means no mapping, and the
			// written table name is kept.
			DataTable dataTable = tableMapper[tableName];
			if (dataTable != null)
			{
				realTableName = dataTable.Name;
			}
			else
			{
				realTableName = old.QualifiedColumnName.TableName;
			}

			NameMapper mapper;
			// The side is chosen by the written table name, not the mapped one, using ordinal
			// string comparison; when the left and right names are equal, the left mapper is used.
			if (leftTableName == tableName)
			{
				mapper = leftMapper;
			}
			else if (rightTableName == tableName)
			{
				mapper = rightMapper;
			}
			else
			{
				throw ExceptionHelper.InvalidOperation("Invalid table name '{0}', should be '{1}' or '{2}'", tableName, leftTableName, rightTableName);
			}

			string realColumnName;
			IDataColumn column = mapper.GetColumn(TypeCheckCategory.Column, old.QualifiedColumnName.Name);
			if (column != null)
			{
				realColumnName = column.Properties.Name;
			}
			else
			{
				realColumnName = old.QualifiedColumnName.Name;
			}

			return old.Rename(new QualifiedName(realColumnName, realTableName));
		}
	}
}
