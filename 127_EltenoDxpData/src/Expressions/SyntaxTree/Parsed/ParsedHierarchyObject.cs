using System;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// Represents a hierarchy object.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal sealed class ParsedHierarchyObject : ParsedSelectItem
    {
        private readonly string hierarchyNamespace;
        private readonly QualifiedName name;
        /// <summary>
        /// Initializes a new instance of the <see cref="ParsedHierarchyObject"/> class.
        /// The hierarchy object represents a hierarchy item.
        /// </summary>
        /// <param name="hierarchyNamespace">Namespace of the hierarchy.</param>
        /// <param name="hierarchyName">The hierarchy name.</param>
        /// <param name="alias">Aliasing.</param>
        /// <param name="ast">The AST.</param>
        public ParsedHierarchyObject(string hierarchyNamespace, QualifiedName hierarchyName, ParsedAlias alias = null, ASTLayoutInformation ast = null)
            : base(alias, ast, 1)
        {
            // Only the name is checked; the namespace may be null, but IsAxisHierarchy, Equals and
            // GetHashCode dereference it, so a null namespace fails there.
            Robustness.ValidateArgumentNotNull("hierarchyName", hierarchyName);
            this.hierarchyNamespace = hierarchyNamespace;
            this.name = hierarchyName;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public QualifiedName Name { get { return this.name; } }

        /// <summary>
        /// The namespace of the hierarchy.
        /// </summary>
        public string Namespace { get { return this.hierarchyNamespace; } }

        /// <summary>
        /// Gets a value indicating whether this instance is an axis hierarchy.
        /// </summary>
        public bool IsAxisHierarchy { get { return this.hierarchyNamespace.Equals("axis", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>
        /// Gets a value indicating whether this SELECT item is composite 
        /// and should be surrounded by parenthesis if used as an argument.
        /// </summary>
        /// <value>Always false.</value>
        public override bool Composite { get { return false; } }

        /// <summary>
        /// Calls the visitor's Visit method corresponding to this item specific type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="visitor"></param>
        /// <returns></returns>
        public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Determines whether the specified <see cref="ParsedHierarchyObject" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="ParsedHierarchyObject" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="ParsedHierarchyObject" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var other = obj as ParsedHierarchyObject;
            if (other == null) return false;

            // The namespace is compared ordinally, while IsAxisHierarchy checks it
            // case-insensitively.
            if (!other.hierarchyNamespace.EqualsOrdinal(this.hierarchyNamespace)) return false;

            return this.name.Equals(other.Name);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Combines the name and namespace in the same way as the usual 23/37 scheme, covering
            // exactly the fields Equals compares.
            return ((23 * 37) + this.Name.GetHashCode()) * 37 + this.hierarchyNamespace.GetHashCodeOrdinal();
        }

        /// <summary>
        /// Prints this instance to the specified context.
        /// </summary>
        /// <param name="context">The context to print this instance to.</param>
        /// <param name="resultStringBuilder">ResultStringBuilder to append to.</param>
        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            AddLineBreaks(context, resultStringBuilder);
            // A table-qualified name prints as table.namespace.name, with the table written as its
            // own identifier.
            if (this.Name.HasTableName)
            {
                context.AppendIdentifier(resultStringBuilder, this.Name.TableName);
                resultStringBuilder.Append('.');
            }

            // The namespace and name are joined and passed as one identifier, so any quoting
            // covers both parts together.
            context.AppendIdentifier(resultStringBuilder, this.hierarchyNamespace + "." + this.Name.Name);
        }

        /// <summary>
        /// Calls the visitor's visit method corresponding to this item.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Calls the visitor's visit method corresponding to this item.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <typeparam name="T"></typeparam>
        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
