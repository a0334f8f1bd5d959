/*
 * Scope queries for a styler: whether named tables, columns, hierarchies, methods and properties
 * are in scope, the default table name, and whether preprocessor syntax is allowed.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.SyntaxHighlight
{
    internal interface INcfeStylerContext
    {
        string DefaultTableName { get; }
        bool IsInScope(string tableName, string columnOrHierarchyName);
        bool IsInPostAggregateScope(string columnOrHierarchyName);
        bool IsMethodInScope(string methodName, bool useGlobalMethodRegistry);
        bool IsPropertyInScope(DataPropertyClass propertyClass, string propertyName);
        bool IsTableInScope(string tableName);
        bool AllowPreprocessorSyntax { get; }
    }
}
