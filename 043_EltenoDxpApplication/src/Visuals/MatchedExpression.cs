using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using System.Security.Permissions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents an expression, mapping multiple columns on one side to a single column on the other side.
    /// </summary>
    /// <remarks>
    /// <para>It also contains a guid which can be used for dictionary lookups.
    /// </para>
    /// 
    /// <para>Documents persisted before version 19 contain no transforms. When such documents are loaded,
    /// the transforms are set to the escaped <b>ValueColumnName</b>.
    /// </para>
    /// </remarks>
    [Serializable]
    [Immutable]
    [PersistenceVersion(51, 0)]
    [PersistenceCompatibilityFieldAdded(19, 0, nameof(MainTransform), typeof(string))]
    [PersistenceCompatibilityFieldAdded(19, 0, nameof(SecondaryTransform), typeof(string))]
    [PersistenceCompatibilityFieldAdded(51, 0, nameof(UseKeyOf), typeof(bool))]
    internal sealed class MatchedExpression : ISerializable
    {
        /// <summary>
        /// These strings are the persisted field names; renaming one makes saved documents
        /// unreadable.
        /// </summary>
        private static class PropertyNames
        {
            public const string MainTable = nameof(MainTable);
            public const string MainExpression = nameof(MainExpression);
            public const string MainTransform = nameof(MainTransform);
            public const string SecondaryTable = nameof(SecondaryTable);
            public const string SecondaryExpression = nameof(SecondaryExpression);
            public const string SecondaryTransform = nameof(SecondaryTransform);
            public const string UseKeyOf = nameof(UseKeyOf);
        }

        private readonly string mainExpression;
        private readonly string mainTransform;
        private readonly string secondaryExpression;
        private readonly string secondaryTransform;
        private readonly string mainTable;
        private readonly string secondaryTable;
        private readonly bool useKeyOf;
        private readonly Guid id;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public MatchedExpression(string mainTable, string mainExpression, string mainTransform, string secondaryTable,
                                 string secondaryExpression, string secondaryTransform, bool useKeyOf)
        {
            Robustness.ValidateArgumentNotNull(nameof(mainExpression), mainExpression);
            Robustness.ValidateArgumentNotNull(nameof(mainTransform), mainTransform);

            this.mainTable = mainTable;
            this.mainExpression = mainExpression;
            this.mainTransform = mainTransform;
            this.secondaryTable = secondaryTable;
            this.secondaryExpression = secondaryExpression;
            this.secondaryTransform = secondaryTransform;
            this.useKeyOf = useKeyOf;

            // The id is never persisted, so two instances built from the same strings still get
            // different ids.
            this.id = Guid.NewGuid();
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        public MatchedExpression(SerializationInfo info, StreamingContext context)
        {
            // The stored version decides which fields exist; reading a field the document lacks
            // would throw.
            PersistenceVersionAttribute version = context.GetPersistedVersion(info, typeof(MatchedExpression));

            this.mainTable = info.GetString(PropertyNames.MainTable);
            this.mainExpression = info.GetString(PropertyNames.MainExpression);
            this.secondaryTable = info.GetString(PropertyNames.SecondaryTable);
            this.secondaryExpression = info.GetString(PropertyNames.SecondaryExpression);
            // A new id is made on every load, so ids can key lookups only within one session.
            this.id = Guid.NewGuid();

            if (version.IsLessThan(19, 0)) // Upgrade path from 18.1-19.1
            {
                // Older documents held no transforms, so both sides fall back to the escaped value
                // column name.
                this.mainTransform = ColumnRelation.ValueColumnName.EscapeIdentifier();
                // With no secondary expression there is nothing to transform, so the secondary
                // transform stays null.
                if (this.secondaryExpression != null)
                {
                    this.secondaryTransform = ColumnRelation.ValueColumnName.EscapeIdentifier();
                }
            }
            else // 19.2+
            {
                this.mainTransform = info.GetString(PropertyNames.MainTransform);
                this.secondaryTransform = info.GetString(PropertyNames.SecondaryTransform);
            }

            if (version.IsLessThan(51, 0)) // Upgrade path from Elteno 12
            {
                // Documents older than version 51 never used the key, so false keeps how they
                // behaved.
                this.useKeyOf = false; // Always false, as that was the functionality previously
            }
            else // 12+
            {
                this.useKeyOf = info.GetBoolean(PropertyNames.UseKeyOf);
            }

        }

        /// <summary>
        /// Gets the main table name.
        /// </summary>
        public string MainTableName => this.mainTable;

        /// <summary>
        /// Gets the main expression.
        /// </summary>
        public string MainExpression => this.mainExpression;

        /// <summary>
        /// Gets the main transform.
        /// </summary>
        public string MainTransform => this.mainTransform;

        /// <summary>
        /// Gets the secondary table name.
        /// </summary>
        public string SecondaryTableName => this.secondaryTable;

        /// <summary>
        /// Gets the secondary expression.
        /// </summary>
        public string SecondaryExpression => this.secondaryExpression;

        /// <summary>
        /// Gets the secondary transform.
        /// </summary>
        public string SecondaryTransform => this.secondaryTransform;

        /// <summary>
        /// Gets the unique ID of this matched expression. Will be different each time the expression is loaded.
        /// </summary>
        public Guid Id => this.id;

        public bool UseKeyOf => this.useKeyOf;

        /// <summary>
        /// Performs a fast string comparison of two matched expression instances.
        /// </summary>
        /// <param name="first">The first instance.</param>
        /// <param name="second">The second instance.</param>
        /// <returns> Returns true if the exact string values for all properties (except Id) are the same, false otherwise.</returns>
        public static bool FastStringCompare(MatchedExpression first, MatchedExpression second)
        {
            if (first == null && second == null)
            {
                return true;
            }
            if (first == null || second == null)
            {
                return false;
            }

            // Both flags start false, so when exactly one side is null the pair counts as
            // different.
            bool sameSecondaryExpression = false;
            bool sameSecondaryTransform = false;
            if (first.SecondaryExpression != null && second.SecondaryExpression != null)
            {
                sameSecondaryExpression = first.SecondaryExpression.Equals(second.SecondaryExpression, StringComparison.Ordinal);
            }
            else if (first.SecondaryExpression == null && second.SecondaryExpression == null)
            {
                sameSecondaryExpression = true; // Both null--> no secondary expression
            }

            if (first.SecondaryTransform != null && second.SecondaryTransform != null)
            {
                sameSecondaryTransform = first.SecondaryTransform.Equals(second.SecondaryTransform, StringComparison.Ordinal);
            }
            else if (first.SecondaryTransform == null && second.SecondaryTransform == null)
            {
                sameSecondaryTransform = true; // Both null--> no secondary transform
            }

            // The main table name and main values are compared without null checks, so a null there
            // on the first instance throws.
            if (sameSecondaryExpression
                && sameSecondaryTransform
                && first.MainTableName.Equals(second.MainTableName, StringComparison.Ordinal)
                && string.Equals(first.SecondaryTableName, second.SecondaryTableName, StringComparison.Ordinal)
                && first.MainExpression.Equals(second.MainExpression, StringComparison.Ordinal)
                && first.MainTransform.Equals(second.MainTransform, StringComparison.Ordinal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fields are written only for the version being saved to, matching what the loading
        /// constructor reads for that version.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(PropertyNames.MainTable, this.mainTable);
            info.AddValue(PropertyNames.MainExpression, this.mainExpression);
            info.AddValue(PropertyNames.SecondaryTable, this.secondaryTable);
            info.AddValue(PropertyNames.SecondaryExpression, this.secondaryExpression);

            if (context.GetPersistingVersion().IsGreaterThanOrEqual(19, 0))
            {
                info.AddValue(PropertyNames.MainTransform, this.mainTransform);
                info.AddValue(PropertyNames.SecondaryTransform, this.secondaryTransform);
            }

            if (context.GetPersistingVersion().IsGreaterThanOrEqual(51, 0))
            {
                info.AddValue(PropertyNames.UseKeyOf, this.useKeyOf);
            }
        }

        /// <summary>
        /// Names in the expression are qualified with the table so they bind to the right table's
        /// columns.
        /// </summary>
        internal ColumnExpressionParsed GetMainExpression()
        {
            return ColumnExpressionParsed.Create(this.mainExpression).QualifyNames(this.mainTable);
        }

        internal ColumnExpressionParsed GetSecondaryExpression()
        {
            return ColumnExpressionParsed.Create(this.secondaryExpression).QualifyNames(this.secondaryTable);
        }
    }
}
