using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework.Scripting
{
    /// <summary>
    /// Expression value
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ScriptArgumentExpressionValue
    {
        /// <summary>
        /// The expression is kept together with the DataTable it refers to, and neither can change
        /// after construction.
        /// </summary>
        private readonly string expression;
        private readonly DataTable dataTable;

        /// <summary>
        /// Creates an instance of the ScriptArgumentExpressionValue class
        /// </summary>
        /// <param name="expression">Expression</param>
        /// <param name="dataTable">The context of the expression.</param>
        public ScriptArgumentExpressionValue(string expression, DataTable dataTable)
        {
            // Both values are stored as given, with no null checks.
            this.expression = expression;
            this.dataTable = dataTable;
        }

        /// <summary>
        /// Expression
        /// </summary>
        public string Expression
        {
            get { return expression; }
        }

        /// <summary>
        /// Data Table associated with the expression
        /// </summary>
        public DataTable DataTable
        {
            get { return dataTable; }
        }
    }
}
