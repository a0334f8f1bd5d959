using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using Elteno.Dxp.Data.Adapters.Internals.Tabular.Db;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Internals.Tests
{
    /// <summary>
    /// The metadata queries a database adapter runs to list columns: named parameters in the
    /// query text are filled in as string literals of the back end's SQL.
    /// </summary>
    public class MetadataQueryTests
    {
        private sealed class SingleQuoteFormatterFactory : IFormatterFactory
        {
            public SqlQueryFormatterVisitor CreateFormatterVisitor(AdapterDataSchema schema, SqlParameterCollection parameters)
                => new SqlQueryFormatterVisitor(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote,
                    SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote,
                    SqlQueryFormatter.Formatting.None,
                    SqlQueryFormatter.PreparedStatementMode.None,
                    null,
                    parameters ?? SqlQueryFactory.CreateParameterCollection());
        }

        [Fact]
        public void ParametersBecomeQuotedLiterals()
        {
            string sql = MetadataQuery.Raw("SELECT name FROM columns WHERE table_name = ?TableName AND schema_name = ?Schema")
                .Set("tablename", "O'Brien")
                .Format(new SingleQuoteFormatterFactory());

            // The quote inside the value is doubled, and a parameter with no value becomes NULL.
            Assert.Equal("SELECT name FROM columns WHERE table_name = 'O''Brien' AND schema_name = NULL", sql);
        }

        [Fact]
        public void ResourceQueryMustBeLoadedBeforeFormatting()
        {
            MetadataQuery query = "Columns.sql";
            Assert.ThrowsAny<Exception>(() => query.Format(new SingleQuoteFormatterFactory()));
        }
    }
}
