using System;
using System.Text;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// Represents a hierarchy statement.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal sealed class ParsedHierarchyStatement : ParsedSqlAst
    {
        private readonly string name;
        private readonly NestingMode type;
        private readonly ImmutableList<ParsedSelectItem> levels;
        private readonly ParsedHierarchyObject baseHierarchy;

        /// <summary>
        /// The type text is parsed case-insensitively into a NestingMode; an unknown value throws
        /// from Enum.Parse.
        /// </summary>
        internal ParsedHierarchyStatement(string name, string type, ImmutableList<ParsedSelectItem> levels, ParsedHierarchyObject baseHierarchy)
            : this(name, (NestingMode)Enum.Parse(typeof(NestingMode), type, true), levels, baseHierarchy)
        {
        }

        internal ParsedHierarchyStatement(string name, NestingMode type, ImmutableList<ParsedSelectItem> levels, ParsedHierarchyObject baseHierarchy)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            // NestingMode is a value type, so this check never fails.
            Robustness.ValidateArgumentNotNull("type", type);
            this.name = name;
            this.type = type;
            this.levels = levels;
            this.baseHierarchy = baseHierarchy;
            // Levels and a base hierarchy are mutually exclusive; a null levels list throws here
            // rather than being treated as empty.
            if (this.levels.Count > 0 && baseHierarchy != null)
            {
                throw new ArgumentException("Only level statement or from statement is allowed, not both.");
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return this.name; } }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public NestingMode Type { get { return this.type; } }


        /// <summary>
        /// Gets the levels.
        /// </summary>
        /// <value>The levels.</value>
        public ImmutableList<ParsedSelectItem> Levels { get { return levels; } }

        /// <summary>
        /// Gets the base hierarchy.
        /// </summary>
        /// <value>The base hierarchy.</value>
        public ParsedHierarchyObject BaseHierarchy { get { return this.baseHierarchy; } }

        /// <summary>
        /// Returns the height of the syntax tree sub-tree initiated by this statement.
        /// </summary>
        public override int Height { get { return 1 + MaxHeight(this.levels); } }

        /// <summary>
        /// Gets a new parsed hierarchy containing 'levelsToInclude' levels.
        /// </summary>
        /// <param name="levelsToInclude">The number of levels to include.</param>
        /// <returns></returns>
        public ParsedHierarchyStatement PruneHierarchy(int levelsToInclude)
        {
            // Keeps the first levelsToInclude levels in order; a count above Levels.Count throws
            // from the indexer, and zero gives a statement with no levels.
            ImmutableListBuilder<ParsedSelectItem> newLevels = new ImmutableListBuilder<ParsedSelectItem>();

            for (int i = 0; i < levelsToInclude; i++)
            {
                newLevels.Add(this.levels[i]);
            }
            return new ParsedHierarchyStatement(this.name, type, newLevels.Build(), this.baseHierarchy);

        }

        /// <summary>
        /// Determines whether the specified <see cref="ParsedHierarchyStatement"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="ParsedHierarchyStatement"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="ParsedHierarchyStatement"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var other = obj as ParsedHierarchyStatement;
            if (other == null) { return false; }

            // The name is compared ordinally and case-sensitively.
            if (!string.Equals(other.name, this.name)) { return false; }
            if (!other.type.Equals(this.type)) { return false; }

            // Compare BaseHierarchy instances
            if (other.baseHierarchy == null)
            {
                if (baseHierarchy != null) { return false; }
            }
            else
            {
                if (!other.baseHierarchy.Equals(this.baseHierarchy)) { return false; }
            }

            if (other.levels.Count != this.levels.Count) { return false; }
            for (int i = 0; i < this.levels.Count; ++i)
            {
                if (!other.levels[i].Equals(this.levels[i])) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            int hash = 23;
            hash = (hash * 37) + this.name.GetHashCodeOrdinal();
            hash = (hash * 37) + this.type.GetHashCode();

            // A missing base hierarchy contributes nothing, matching Equals, which treats two null
            // bases as equal.
            if (this.baseHierarchy != null)
            {
                hash = (hash * 37) + this.baseHierarchy.GetHashCode();
            }

            for (int i = 0; i < levels.Count; ++i)
            {
                hash = (hash * 37) + levels[i].GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Prints this instance to the specified context.
        /// </summary>
        /// <param name="context">The context to print this instance to.</param>
        /// <param name="resultStringBuilder">ResultStringBuilder to append to.</param>
        public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            resultStringBuilder.Append("CREATE");
            resultStringBuilder.Append(' ');
            // The nesting mode prints by its enum name, which the string constructor can parse
            // back case-insensitively.
            resultStringBuilder.Append(this.type);
            resultStringBuilder.Append(' ');
            resultStringBuilder.Append("Hierarchy ");
            context.AppendIdentifier(resultStringBuilder, name);
            resultStringBuilder.Append(' ');
            bool first = true;
            foreach (ParsedSelectItem level in this.levels)
            {
                if (first) { first = false; }
                else
                {
                    resultStringBuilder.Append(',');
                }
                level.PrettyPrint(context, resultStringBuilder);
            }


            if (this.baseHierarchy != null)
            {
                // No space is written before "from"; with no levels the preceding space after the
                // name separates it.
                resultStringBuilder.Append("from");
                resultStringBuilder.Append(' ');
                this.baseHierarchy.PrettyPrint(context, resultStringBuilder);
            }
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
