/*
 * Collects, without duplicates, the qualified names of column objects whose table name equals the
 * one given to the constructor.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    [DoNotUseOutsideAssembly]
    internal class AllColumnsForTableFinder : ParsedSqlAstVisitor
    {
        private readonly string tableName;
        private readonly HashSet<QualifiedName> columns = new HashSet<QualifiedName>();

        public AllColumnsForTableFinder(string tableName)
        {
            this.tableName = tableName;
        }

        public HashSet<QualifiedName> Columns
        {
            get
            {
                return this.columns;
            }
        }

        public override void Visit(ParsedColumnObject columnObject)
        {
            // String equality here is ordinal and case-sensitive, and a null table name matches
            // only columns whose table name is null.
            if (this.tableName == columnObject.QualifiedColumnName.TableName)
            {
                this.columns.Add(columnObject.QualifiedColumnName);
            }
        }
    }
}
