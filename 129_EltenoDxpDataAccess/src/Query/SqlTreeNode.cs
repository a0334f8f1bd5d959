using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Base class for all SQL tree nodes.
    /// </summary>
    [DataAccessApi]
    public abstract class SqlTreeNode
    {
        #region Constructors

        /// <summary>
        /// Called by derived classes to initialize this node.
        /// </summary>
        protected SqlTreeNode()
        {

        }

        #endregion

        #region Visitor methods
        /// <summary>
        /// Visits the
        /// <paramref name="visitor"/>
        /// .
        /// </summary>
        protected abstract void AcceptCore(SqlQueryVisitor visitor);

        /// <summary>
        /// Visits the <paramref name="visitor"/> and then returns the result of
        /// said <paramref name="visitor"/>.
        /// </summary>
        /// <typeparam name="T">Type of the value returned by the visitor</typeparam>
        /// <param name="visitor">The visitor instance </param>
        protected abstract T AcceptCore<T>(SqlQueryVisitor<T> visitor);


        #endregion

        #region Helper methods
        /// <summary>
        /// Prints this query tree node to a human readable string
        /// </summary>
        public string PrettyPrint() => new SqlQueryFormatterVisitor(SqlQueryFormatter.IdentifierEscapeCharacterType.SquareBracket,
                SqlQueryFormatter.StringLiteralEscapeCharacterType.DoubleQuote,
                SqlQueryFormatter.Formatting.Indented,
                SqlQueryFormatter.PreparedStatementMode.None, (DataSchema)null,
                SqlQueryFactory.CreateParameterCollection()).Format(this);

        #endregion

        #region SerializationCompare helper methods
        /// <summary>
        /// Accepts the supplied visitor
        /// </summary>
        /// <param name="visitor">The visitor to accept</param>
        public void Accept(SqlQueryVisitor visitor) => this.AcceptCore(visitor);

        /// <summary>
        /// Accepts the supplied visitor
        /// </summary>
        /// <param name="visitor">The visitor to accept</param>
        /// <typeparam name="T">Return type of the provided <paramref name="visitor"/></typeparam>
        public T Accept<T>(SqlQueryVisitor<T> visitor) => this.AcceptCore(visitor);

        /// <summary>
        /// Compares the content of this node to the content of another node
        /// </summary>
        /// <param name="right">the node to compare to</param>
        /// <returns><c>-1</c>If this node is lower than the right node sorted by serialization-position (first byte-position "wins"), otherwise, <c>1</c></returns>
        public int StructuralCompareTo(SqlTreeNode right) => this.StructuralCompareToCore(right);

        /// <summary>
        /// Compare content
        /// </summary>
        /// <param name="right">Object to compare to</param>
        /// <returns>Serialization order: </returns>
        protected abstract int StructuralCompareToCore(SqlTreeNode right);

        /// <summary>
        /// Compares the types of the tree node
        /// </summary>
        /// <param name="right"></param>
        /// <returns>Order. Lexical (string) ordering.</returns>
        protected int LexicalCompareTypeWith(SqlTreeNode right)
            => string.CompareOrdinal(this.GetType().FullName, right.GetType().FullName);
        #endregion
    }
}
