using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx;

/// <summary>
/// Pre-processor of a codegenerated SqlQuery before it is feeded to the MDXtranslator
///
/// Changes that will be done to the SQL-tree:
///   *Replace SUM(SN(Foo)) with SUM(Foo)
/// </summary>
internal class MdxSqlQueryTransformation : CopyVisitor {
    private MdxSqlQueryTransformation() { }

    /// <summary>
    /// Visit the nodes in the AST and apply transformations
    /// </summary>
    public static SqlQuery Transform(SqlQuery query) {
        var transformation = new MdxSqlQueryTransformation();
        query.Accept(transformation);
        return (SqlQuery)transformation.Result;
    }

    /// <summary>
    /// Replace IS NULL by false
    /// </summary>
    public override void Visit(SqlIsNullExpression sqlIsNullExpression) {
        // Every IS NULL becomes the constant false, whatever its operand; the operand is neither
        // visited nor pushed.
        var convertedExpression = SqlQueryFactory.CreateTruthValue(false, DataValueType.Bool, null);
        Stack.Push(convertedExpression);
    }

    /// <summary>
    /// Replace IS NOT NULL by true
    /// </summary>
    public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression) {
        // Every IS NOT NULL becomes the constant true in the same way.
        var convertedExpression = SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, null);
        Stack.Push(convertedExpression);
    }

    /// <summary>
    /// Replace SUM(SN(Foo)) with SUM(Foo)
    /// </summary>
    public override void Visit(SqlFunctionCall sqlFunctionCall) {
        // SN is removed wherever it appears, not just inside SUM, and only its first argument is
        // kept.
        if (sqlFunctionCall.Name.ToUpperInvariant() == "SN") {
            // We can assume SUM(SN(Foo)) transforms into just SUM(Foo)

            sqlFunctionCall.Parameters[0].Accept(this);
        } else {
            base.Visit(sqlFunctionCall);
        }
    }
}
