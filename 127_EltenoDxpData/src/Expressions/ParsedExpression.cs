/*
 * Holds the result of parsing an expression: either a parsed syntax tree or the parse exception
 * that stopped parsing, never both, along with cached error messages and layout comments. Queries
 * about which column, table and document properties the expression refers to each run a visitor
 * over the syntax tree and read its collected results, together with the preprocessor variables
 * held by the base class. Custom serialization writes the tree as the Base64 text of a
 * BinaryFormatter stream, so the serialization constructor must read exactly the keys
 * GetObjectData writes. Subclasses supply the step that turns this parsed form into a typechecked
 * expression.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
namespace Elteno.Dxp.Data.Expressions
{
    /// <summary>
    /// Represents an expression which has been parsed, but not typechecked.
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal abstract class ParsedExpression : AbstractExpression2
    {
        #region Private fields

        /// <summary>
        /// Null when parsing failed, in which case parseException is set instead.
        /// </summary>
        private readonly ParsedSqlAst expression;
        private readonly ExpressionParseException parseException;
        private readonly string errorMessage;
        private readonly string errorDisplayMessage;
        /// <summary>
        /// Layout information collected during parsing, kept in an immutable list so callers of
        /// Comments cannot change it.
        /// </summary>
        private readonly ImmutableList<ASTLayoutInformation> comments;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for a parsed expression
        /// </summary>
        /// <param name="expression"> The abstract syntax tree for the expression</param>
        /// <param name="originalExpressionGenerator"></param>
        /// <param name="usedPreprocessorVariables"></param>
        /// <param name="parseException"> The parse exception if the expression failed to parse (might be null)</param>
        /// <param name="comments"></param>
        protected ParsedExpression(ParsedSqlAst expression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, ExpressionParseException parseException, IEnumerable<ASTLayoutInformation> comments)
            : base(originalExpressionGenerator, usedPreprocessorVariables)
        {
            // The xor means exactly one of the two is non-null: a successful parse passes a tree
            // and no exception, a failed parse the reverse; IsValid and the handling of the tree
            // in serialization both depend on this.
            Robustness.Validate(expression != null ^ parseException != null, "Expression xor parseexception should be null");

            this.expression = expression;
            this.parseException = parseException;
            // Both messages are computed once here and stored as plain strings, so serialization
            // writes and restores them directly instead of deriving them from the exception again.
            errorMessage = parseException == null ? null : ExceptionHelper.GetMeaningfulInnerException(parseException).Message;
            errorDisplayMessage = parseException == null ? null : ExceptionHelper.GetUserMessageOrMessage(parseException);
            // A null comments sequence becomes the empty list, so a newly constructed instance
            // never returns null from Comments.
            this.comments = comments != null ? new ImmutableList<ASTLayoutInformation>(comments) : ImmutableList<ASTLayoutInformation>.Empty;
        }

        /// <summary>
        /// Special constructor used in serialization
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        protected ParsedExpression(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the Base64 text GetObjectData wrote under "data"; zero bytes stand for a
            // failed parse with no tree, which is why the length is checked before deserializing.
            byte[] bytes = Convert.FromBase64String(info.GetString("data"));
            Stream stream = new MemoryStream(bytes);
            BinaryFormatter formatter = new BinaryFormatter();
            expression = bytes.Length == 0 ? null : (ParsedSqlAst)formatter.Deserialize(stream);
            parseException = (ExpressionParseException)info.GetValue("parseException", typeof(ExpressionParseException));
            errorMessage = info.GetString("errorMessage");
            errorDisplayMessage = info.GetString("errorDisplayMessage");
            comments = info.GetValue<ImmutableList<ASTLayoutInformation>>("comments");
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The parse exception
        /// </summary>
        internal ExpressionParseException ParseException
        {
            get { return parseException; }
        }

        /// <summary>
        /// Gets the error display message.
        /// </summary>
        internal string ErrorDisplayMessage
        {
            get { return errorDisplayMessage; }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        internal string ErrorMessage
        {
            get { return errorMessage; }
        }

        /// <summary>
        /// Get the list of comments in the expression.
        /// </summary>
        internal IList<ASTLayoutInformation> Comments
        {
            get { return comments; }
        }

        /// <summary>
        /// Wehter or not this expression is valid, that is tokenised and parsed.
        /// </summary>
        internal bool IsValid
        {
            // Given the xor rule enforced in the constructor, this is true exactly when
            // ParseException is null.
            get { return SyntaxTree != null; }
        }


		/// <summary>
        /// Returns the set of document properties that this expression uses.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Set<string> DocumentProperties
        {
            // Runs the full property search and keeps only the document set; like the other
            // property queries it visits SyntaxTree, which is null for an expression that failed
            // to parse.
            get
            {
                Set<string> da1Columns, dataTables;
                Set<string> documentColumns;
                GetReferencedProperties(out da1Columns, out dataTables, out documentColumns);
                return documentColumns;
            }
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Gets the abstract syntax tree built during parsing.
        /// </summary>
        protected ParsedSqlAst SyntaxTree
        {
            get { return expression; }
        }

        #endregion

        #region Public things

        /// <summary>
        /// Serialize this object
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            MemoryStream stream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            // With no tree nothing is written, leaving zero bytes to encode, which the
            // deserialization constructor reads back as a null tree.
            if (expression != null)
            {
                formatter.Serialize(stream, expression);
            }
            byte[] bytes = stream.ToArray();
            info.AddValue("data", Convert.ToBase64String(bytes));
            info.AddValue("parseException", parseException);
            info.AddValue("errorMessage", errorMessage);
            info.AddValue("errorDisplayMessage", errorDisplayMessage);
            info.AddValue("comments", comments);
        }
        #endregion

        /// <summary>
        /// Runs AllColumnPropertiesFinder over the tree with the method registry and preprocessor
        /// variables and returns the finder's map from each column property name to the qualified
        /// column names found for it.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Dictionary<string, HashSet<QualifiedName>> GetColumnPropertyToColumnsMappingIncludingPreProcessor(GlobalMethodRegistry methodRegistry)
        {
            var propertyFinder = new AllColumnPropertiesFinder(methodRegistry, UsedPreprocessorVariables);
            SyntaxTree.Accept(propertyFinder);
            return propertyFinder.PropertyNameToColumn;
        }

        #region Internal things

        [DoNotUseOutsideAssembly]
        internal Dictionary<string, HashSet<string>> GetDataTablePropertyToTablesMapping(DataTable defaultTable, GlobalMethodRegistry methodRegistry)
        {
            // A null table gives a null name through the null-conditional, which the string
            // overload treats the same as an empty name.
            return GetDataTablePropertyToTablesMapping(defaultTable?.Name, methodRegistry);
        }

        [DoNotUseOutsideAssembly]
        internal Dictionary<string, HashSet<string>> GetDataTablePropertyToTablesMapping(string defaultTableName, GlobalMethodRegistry methodRegistry)
        {
            // Without a default table name the tree is not visited at all; the result is a new
            // dictionary built from the table properties already recorded in the preprocessor
            // variables.
            if (string.IsNullOrEmpty(defaultTableName))
            {
                return new Dictionary<string, HashSet<string>>(UsedPreprocessorVariables.TablePropertiesAsMutableCopy);
            }
            else
            {
                // With a default name the finder walks the tree using that name and the registry,
                // and its map from table property names to table names is returned as is.
                var propertyFinder = new AllDataTablePropertiesFinder(UsedPreprocessorVariables, defaultTableName, methodRegistry);
                SyntaxTree.Accept(propertyFinder);
                return propertyFinder.PropertyNameToTable;
            }
        }

        internal void GetReferencedProperties(out Set<string> columnProperties, out Set<string> tableProperties, out Set<string> documentProperties)
        {
            // One visit of PropertyNamesFinder fills all three sets at once, which is why the
            // three results come back together through out parameters.
            var relationshipFinder = new PropertyNamesFinder(UsedPreprocessorVariables);
            SyntaxTree.Accept(relationshipFinder);
            columnProperties = relationshipFinder.ColumnProperties;
            tableProperties = relationshipFinder.DataTableProperties;
            documentProperties = relationshipFinder.DocumentProperties;
        }

        /// <summary>
        /// Reduces each set from GetReferencedProperties to whether it is non-empty; for example an
        /// expression that uses only one document property gives false, false and true.
        /// </summary>
        internal void IsReferencingPropertiesOfType(out bool columnProperties, out bool tableProperties, out bool documentProperties)
        {
            Set<string> da1Columns, dataTables;
            Set<string> documentColumns;
            GetReferencedProperties(out da1Columns, out dataTables, out documentColumns);

            columnProperties = da1Columns.Count > 0;
            tableProperties = dataTables.Count > 0;
            documentProperties = documentColumns.Count > 0;
        }

        #endregion

        /// <summary>
        /// Visit this expression with a visitor.
        /// </summary>
        /// <param name="parsedSqlAstVisitor"></param>
        protected sealed override void Accept(IParsedSqlAstVisitor parsedSqlAstVisitor)
        {
            // Sealed so that every visitor dispatched through the base class walks this parsed
            // tree; it also needs a non-null SyntaxTree.
            SyntaxTree.Accept(parsedSqlAstVisitor);
        }


        /// <summary>
        /// Typecheck this expression
        /// </summary>
        /// <param name="typecheckContext">The type check context to be used.</param>
        /// <param name="mainTableName">The main table name for this expression.</param>
        /// <returns></returns>
        public abstract TypeCheckedExpression CreateAbstractTypeCheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName);
    }
}
