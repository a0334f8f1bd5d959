/*
 * Builds a qualified table reference from catalog, schema and table names in the layout a data
 * source expects. Create picks one of six nested formatters, based on whether schemas are used and
 * where the catalog goes: nowhere, before or after. Each formatter writes only the parts its
 * layout needs through the shared identifier formatter and ignores the rest. Schema and table are
 * always joined by a dot, while the catalog separator comes from the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal abstract class TableReferenceFormatter
    {
        #region Properties

        /// <summary>
        /// Every name part is written through this formatter rather than appended directly, so
        /// whatever rendering it applies reaches each part.
        /// </summary>
        protected IdentifierFormatter IdentifierFormatter { get; }

        #endregion

        #region Constructors

        protected TableReferenceFormatter(IdentifierFormatter identifierFormatter)
        {
            IdentifierFormatter = identifierFormatter;
        }

        #endregion

        #region Methods

        /// <summary>
        /// An unknown CatalogLocation throws ArgumentOutOfRangeException in either branch. For
        /// example, with catalog "sales", schema "dbo", table "orders" and separator ".", Before
        /// with schemas gives sales.dbo.orders and Before without schemas gives sales.orders,
        /// assuming the identifier formatter writes the names unchanged.
        /// </summary>
        internal static TableReferenceFormatter Create(CatalogLocation catalogLocation,
            string catalogNameSeparator, IdentifierFormatter idFormatter, bool useSchema)
        {
            if (useSchema)
            {
                switch (catalogLocation)
                {
                    case CatalogLocation.None:
                        return new SchemaTableImpl(idFormatter);
                    case CatalogLocation.Before:
                        return new CatalogSchemaTableImpl(idFormatter, catalogNameSeparator);
                    case CatalogLocation.After:
                        return new SchemaTableCatalogImpl(idFormatter, catalogNameSeparator);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(catalogLocation), catalogLocation, null);
                }
            }

            switch (catalogLocation)
            {
                case CatalogLocation.None:
                    return new TableImpl(idFormatter);
                case CatalogLocation.Before:
                    return new CatalogTableImpl(idFormatter, catalogNameSeparator);
                case CatalogLocation.After:
                    return new TableCatalogImpl(idFormatter, catalogNameSeparator);
                default:
                    throw new ArgumentOutOfRangeException(nameof(catalogLocation), catalogLocation, null);
            }
        }

        /// <summary>
        /// Implementations append to the builder without clearing it, so the reference can be
        /// written into a longer statement that is already being built.
        /// </summary>
        internal abstract void Format(StringBuilder builder, string catalog, string schema,
            string tableName);

        /// <summary>
        /// Returns the reference as a new string, using a fresh builder for each call.
        /// </summary>
        internal string Format(string catalog, string schema, string tableName)
        {
            StringBuilder builder = new StringBuilder();
            Format(builder, catalog, schema, tableName);
            return builder.ToString();
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Order is catalog, catalog separator, schema, dot, table, e.g. sales.dbo.orders when the
        /// separator is ".".
        /// </summary>
        private class CatalogSchemaTableImpl : TableReferenceFormatter
        {
            #region Properties

            private readonly string catalogNameSeparator;

            #endregion

            #region Constructors

            internal CatalogSchemaTableImpl(IdentifierFormatter identifierFormatter,
                string catalogNameSeparator) : base(identifierFormatter)
            {
                this.catalogNameSeparator = catalogNameSeparator;
            }

            #endregion

            #region Methods

            internal override void Format(StringBuilder builder, string catalog, string schema,
                string tableName)
            {
                IdentifierFormatter.Format(builder, catalog);
                builder.Append(catalogNameSeparator);
                IdentifierFormatter.Format(builder, schema);
                builder.Append(SchemaSeparator);
                IdentifierFormatter.Format(builder, tableName);
            }

            #endregion
        }

        /// <summary>
        /// Writes only the table name; catalog and schema are ignored even when they are set.
        /// </summary>
        private sealed class TableImpl : TableReferenceFormatter
        {
            #region Constructors

            internal TableImpl(IdentifierFormatter identifierFormatter) : base(identifierFormatter)
            {
            }

            #endregion

            #region Methods

            internal override void Format(StringBuilder builder, string catalog, string schema,
                string tableName)
            {
                IdentifierFormatter.Format(builder, tableName);
            }

            #endregion
        }

        /// <summary>
        /// Catalog, separator, then table, with no schema part.
        /// </summary>
        private class CatalogTableImpl : TableReferenceFormatter
        {
            #region Properties

            private readonly string catalogNameSeparator;

            #endregion

            #region Constructors

            internal CatalogTableImpl(IdentifierFormatter identifierFormatter,
                string catalogNameSeparator) : base(identifierFormatter)
            {
                this.catalogNameSeparator = catalogNameSeparator;
            }

            #endregion

            #region Methods

            internal override void Format(StringBuilder builder, string catalog, string schema,
                string tableName)
            {
                IdentifierFormatter.Format(builder, catalog);
                builder.Append(catalogNameSeparator);
                IdentifierFormatter.Format(builder, tableName);
            }

            #endregion
        }

        /// <summary>
        /// The catalog goes last: with separator "@" the example parts give dbo.orders@sales.
        /// </summary>
        private sealed class SchemaTableCatalogImpl : TableReferenceFormatter
        {
            #region Properties

            private readonly string catalogNameSeparator;

            #endregion

            #region Constructors

            public SchemaTableCatalogImpl(IdentifierFormatter identifierFormatter,
                string catalogNameSeparator) : base(identifierFormatter)
            {
                this.catalogNameSeparator = catalogNameSeparator;
            }

            #endregion

            #region Methods

            internal override void Format(StringBuilder builder, string catalog, string schema,
                string tableName)
            {
                IdentifierFormatter.Format(builder, schema);
                builder.Append(SchemaSeparator);
                IdentifierFormatter.Format(builder, tableName);
                builder.Append(catalogNameSeparator);
                IdentifierFormatter.Format(builder, catalog);
            }

            #endregion
        }

        /// <summary>
        /// Table, then separator, then catalog, e.g. orders@sales with separator "@"; the schema is
        /// ignored.
        /// </summary>
        private sealed class TableCatalogImpl : TableReferenceFormatter
        {
            #region Properties

            private readonly string catalogNameSeparator;

            #endregion

            #region Constructors

            public TableCatalogImpl(IdentifierFormatter identifierFormatter,
                string catalogNameSeparator) : base(identifierFormatter)
            {
                this.catalogNameSeparator = catalogNameSeparator;
            }

            #endregion

            #region Methods

            internal override void Format(StringBuilder builder, string catalog, string schema,
                string tableName)
            {
                IdentifierFormatter.Format(builder, tableName);
                builder.Append(catalogNameSeparator);
                IdentifierFormatter.Format(builder, catalog);
            }

            #endregion
        }

        /// <summary>
        /// Schema and table joined by a dot; the catalog is ignored.
        /// </summary>
        private sealed class SchemaTableImpl : TableReferenceFormatter
        {
            #region Methods

            public SchemaTableImpl(IdentifierFormatter identifierFormatter) : base(
                identifierFormatter)
            {
            }

            internal override void Format(StringBuilder builder, string catalog, string schema,
                string tableName)
            {
                IdentifierFormatter.Format(builder, schema);
                builder.Append(SchemaSeparator);
                IdentifierFormatter.Format(builder, tableName);
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Fixed separator used by every layout that writes a schema, unlike the catalog separator,
        /// which is supplied to Create.
        /// </summary>
        protected const char SchemaSeparator = '.';
    }
}
