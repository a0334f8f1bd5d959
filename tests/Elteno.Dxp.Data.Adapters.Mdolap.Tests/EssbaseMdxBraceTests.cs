using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Essbase.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Tests
{
    public class EssbaseMdxBraceTests
    {
        [Fact]
        public void RenderedBracesPassThroughCaseAndCoalesce()
        {
            var builder = new EssbaseMdxExpressionBuilder();

            // A null renders as "{}.ITEM(0)"; an always-true WHEN hands its result on alone.
            Assert.Equal("{}.ITEM(0)", builder.Translate(new SearchedCaseExpression(new List<WhenClause> { new WhenClause(new TruthValue(true), new Null()) }, null)));

            // A single-parameter COALESCE hands its parameter on alone.
            Assert.Equal("{}.ITEM(0)", builder.Translate(new CoalesceExpression(new List<Expression> { new Null() })));
        }
    }
}
