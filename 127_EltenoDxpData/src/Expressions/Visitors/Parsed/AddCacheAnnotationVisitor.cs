/*
 * Marks function calls in a parsed expression tree as cached. Visit rebuilds each call from its
 * visited alias and arguments, keeping the original separators, and hands the rebuilt node to
 * Replace, which sets the Cache flag. Calls named RowId or BaseRowId keep their flag as it was.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    internal class AddCacheAnnotationVisitor : ParsedCreator
    {
        public override ParsedCreator GetNewCreator()
        {
            return new AddCacheAnnotationVisitor();
        }

        public override void Visit(ParsedFunctionCall fc)
        {
            var alias = VisitChild(fc.Alias);
            var builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
            foreach(var p in fc.Arguments)
            {
                builder.Add(VisitChild(p));
            }
            builder.AddSeparators(fc.Arguments.Separators);
            // OVER expressions are passed through without being visited, so calls nested inside
            // them are not rebuilt here.
            fc = new ParsedFunctionCall(fc.Namespace, fc.FunctionName, fc.LeftParenLayout, fc.DistinctLayout, builder.Build(), fc.RightParenLayout, fc.OverExpressions, fc.OverLayout, alias, fc.LayoutInformation, fc.Cache, fc.DisableOverOptimizations);
            Result = Replace(fc);
        }

        protected override ParsedSqlAst Replace(ParsedFunctionCall old)
        {
            // The name test ignores case, so "rowid" and "BASEROWID" are also left untouched.
            if (old.FunctionName.Equals("RowId", System.StringComparison.OrdinalIgnoreCase) ||
                old.FunctionName.Equals("BaseRowId", System.StringComparison.OrdinalIgnoreCase))
            {
                return old;
            }
            return new ParsedFunctionCall(old.Namespace, old.FunctionName, old.LeftParenLayout, old.DistinctLayout, old.Arguments, old.RightParenLayout, old.OverExpressions, old.OverLayout, old.Alias, old.LayoutInformation, true, old.DisableOverOptimizations);
        }
    }
}
